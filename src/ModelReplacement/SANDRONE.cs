/*
 * Body replacement whose model is the asset named SandroneNew, loaded from Assets.MainAssetBundle
 * for BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class SANDRONE : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
           
            string assetName = "SandroneNew";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
