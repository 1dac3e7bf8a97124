/*
 * Body replacement whose model is the asset named Pulcinella, loaded from Assets.MainAssetBundle
 * for BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class PULCINELLA : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {

            string assetName = "Pulcinella";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
