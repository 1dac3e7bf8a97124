/*
 * Body replacement whose model is the asset named Scaramouche, loaded from Assets.MainAssetBundle
 * for BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class SCARAMOUCHE : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {

            string assetName = "Scaramouche";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
