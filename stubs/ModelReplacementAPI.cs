// Stand-in for ModelReplacementAPI, which can't be had here: the suit registry, putting a registered
// suit's replacement on a player and taking it off, and BodyReplacementBase with its three models.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ModelReplacement
{
    public static class ModelReplacementAPI
    {
        static readonly Dictionary<string, Type> suits = new Dictionary<string, Type>();

        /// <summary>Keeps the replacement under the suit's exact in-game name.</summary>
        public static void RegisterSuitModelReplacement(string suitNameToReplace, Type bodyReplacementType) =>
            suits[suitNameToReplace] = bodyReplacementType;

        /// <summary>A player puts on a suit by name; false, and nothing done, for a name not registered.</summary>
        public static bool PutOnSuit(PlayerControllerB player, string suitName)
        {
            if (!suits.TryGetValue(suitName, out Type type)) return false;
            SetPlayerModelReplacement(player, type);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPlayerModelReplacement(PlayerControllerB player, Type type)
        {
            Object.Destroy(player.GetComponent<BodyReplacementBase>());
            player.gameObject.AddComponent(type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemovePlayerModelReplacement(PlayerControllerB player) =>
            Object.Destroy(player.GetComponent<BodyReplacementBase>());
    }

    public abstract class BodyReplacementBase : MonoBehaviour
    {
        public GameObject replacementModel;
        public GameObject replacementModelShadow;
        public GameObject replacementViewModel;

        protected abstract GameObject LoadAssetsAndReturnModel();

        /// <summary>Each model is its own instance of the loaded prefab; none when the prefab is missing.</summary>
        private void Awake()
        {
            GameObject model = LoadAssetsAndReturnModel();
            if (model == null) return;
            replacementModel = Object.Instantiate(model);
            replacementModelShadow = Object.Instantiate(model);
            replacementViewModel = Object.Instantiate(model);
        }

        private void OnDestroy()
        {
            Object.Destroy(replacementModel);
            Object.Destroy(replacementModelShadow);
            Object.Destroy(replacementViewModel);
        }
    }
}
