/*
 * Body replacement that loads the Il Capitano asset from Assets.MainAssetBundle;
 * CoatSyncController toggles its Clothes child.
 */
using ModelReplacement;
using UnityEngine;
using static ModelReplacement.Plugin;

namespace ModelReplacement
{
    public class ILCAPITANO : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {
            string assetName = "Il Capitano";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
