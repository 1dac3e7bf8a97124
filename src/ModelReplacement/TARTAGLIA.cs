/*
 * Body replacement whose model is the asset named Tartaglia, loaded from Assets.MainAssetBundle
 * and handed back to BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;
using static ModelReplacement.Plugin;

namespace ModelReplacement
{
    public class TARTAGLIA : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
           
            string assetName = "Tartaglia";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
