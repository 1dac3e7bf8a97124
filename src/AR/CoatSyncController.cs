/*
 * Shows or hides the coat parts of an ILCAPITANO replacement on one player. SetLocalCoatState lets
 * the owner apply its own choice and send it through CoatNetworkPatches; incoming network states
 * arrive through ApplyCoatVisual.
 */
using UnityEngine;
using Unity.Netcode;
using ModelReplacement;

namespace AR
{
    public class CoatSyncController : MonoBehaviour
    {
        NetworkObject _netObj;
        bool _coatsEnabled;

        void Awake()
        {
            _netObj = GetComponent<NetworkObject>();
        }

        /// <summary>
        /// Called locally by CameraVisuals.
        /// </summary>
        public void SetLocalCoatState(bool enabled)
        {
            // Does nothing without a NetworkObject or on non-owners, so only the owner's choice
            // gets sent.
            if (_netObj == null || !_netObj.IsOwner) return;
            _coatsEnabled = enabled;
            ApplyCoatVisual(enabled);

            // send to server
            CoatNetworkPatches.SendLocalCoatConfig(_netObj.NetworkObjectId, enabled);
        }

        /// <summary>
        /// Toggles the visual GameObjects.  Safe for any player.
        /// </summary>
        public void ApplyCoatVisual(bool enabled)
        {
            _coatsEnabled = enabled;

            var capitano = GetComponent<ILCAPITANO>();
            if (capitano == null) return;

            // Toggles the child named Clothes on both the model and its shadow, skipping either
            // one if missing.
            Transform clothes = capitano.replacementModel?.transform.Find("Clothes");
            Transform clothesShadow = capitano.replacementModelShadow?.transform.Find("Clothes");

            if (clothes != null) clothes.gameObject.SetActive(enabled);
            if (clothesShadow != null) clothesShadow.gameObject.SetActive(enabled);
        }
    }
}
