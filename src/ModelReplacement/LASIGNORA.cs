/*
 * Body replacement whose model is the La Signora asset, loaded from Assets.MainAssetBundle for
 * BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class LASIGNORA : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
            
            string assetName = "La Signora";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
