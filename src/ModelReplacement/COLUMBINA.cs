/*
 * Body replacement whose model is the asset named Columbina, loaded from Assets.MainAssetBundle
 * and returned to BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;
using static ModelReplacement.Plugin;

namespace ModelReplacement
{
    public class COLUMBINA : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {

            string assetName = "Columbina";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
