/*
 * Body replacement whose model is the Il Dottore asset, loaded from Assets.MainAssetBundle for
 * BodyReplacementBase.
 */
using ModelReplacement;
using UnityEngine;

namespace ModelReplacement
{
    public class ILDOTTORE : BodyReplacementBase
    {
        protected override GameObject LoadAssetsAndReturnModel()
        {

            string assetName = "Il Dottore";
            return Assets.MainAssetBundle.LoadAsset<GameObject>(assetName);
        }
    }
}
