/*
 * Body replacement whose model is the asset named Arlecchino, loaded from Assets.MainAssetBundle
 * and returned to BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;
using static ModelReplacement.Plugin;

namespace ModelReplacement
{
    public class ARLECCHINO : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
            string assetName = "Arlecchino";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
