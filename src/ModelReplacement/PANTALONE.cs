/*
 * Body replacement whose model is the asset named Pantalone, loaded from Assets.MainAssetBundle
 * for BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class PANTALONE : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
           
            string assetName = "Pantalone";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
