/*
 * Body replacement whose model is the asset named Pierro, loaded from Assets.MainAssetBundle for
 * BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class PIERRO : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
           
            string assetName = "Pierro";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
