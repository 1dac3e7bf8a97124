/*
 * Keeps each player's coat on/off choice in step across the network using Netcode named messages.
 * The owning client sends its choice to the server, which stores it by network object id and
 * broadcasts it. Every receiver then applies the state to the matching player's
 * CoatSyncController. Clients ask for all stored states once registration succeeds, and for one
 * player's state when that player's suit is applied. Handlers are registered once per
 * CustomMessagingManager instance, and a polling runner retries every half second until a manager
 * exists.
 */
using AR;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using ModelReplacement;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace AR
{
    // Harmony patches that ensure coat-state messages are registered
    // and that every player prefab has CoatSyncController.
    internal static class CoatNetworkPatches
    {
        /// <summary>
        /// Server-side map from a player's network object id to whether the coat is on. Only the
        /// set handler writes it, and a later set for the same id overwrites the earlier one. It is
        /// read to answer requests and cleared when a server registers with a new messaging
        /// manager.
        /// </summary>
        static readonly Dictionary<ulong, bool> _coatStates = new Dictionary<ulong, bool>();
        public const string PluginGuid = "Jallania.FatuiHarbingerSuits";

        /// <summary>
        /// Names are rebuilt from the prefix on each access, and peers must use the same prefix for
        /// messages to reach their handlers. Set and broadcast carry a ulong id followed by a bool.
        /// Request-one carries only the id, and request-all carries nothing.
        /// </summary>
        public static string MsgCoatSet { get => $"{PluginGuid}_EC_CoatSet"; }        // client → server
        public static string MsgCoatBroadcast { get => $"{PluginGuid}_EC_CoatBroadcast"; } // server → all
        public static string MsgCoatRequestAll { get => $"{PluginGuid}_EC_CoatRequestAll"; } // client → server (on join)
        public static string MsgCoatRequestOne { get => $"{PluginGuid}_EC_CoatRequestOne"; } // client → server (single player)
        /// <summary>
        /// True while a registration runner exists, so repeated calls do not start a second one.
        /// </summary>
        static bool _registrationCoroutineStarted = false;

        // Injection – add component to the player prefab (found via Resources)
        [HarmonyPatch(typeof(StartOfRound), "Awake")]
        [HarmonyPostfix]
        static void StartOfRound_Awake_Postfix()
        {
            AddCoatControllerToPrefabs("StartOfRound.Awake");

            RegisterCoatMessagesIfNeeded();
        }

        [HarmonyPatch(typeof(GameNetworkManager), "Start")]
        [HarmonyPostfix]
        static void GameNetworkManager_Start_Postfix()
        {
            AddCoatControllerToPrefabs("GameNetworkManager.Start");

            RegisterCoatMessagesIfNeeded();
        }

        private static void AddCoatControllerToPrefabs(string callerName)
        {
            try
            {
                GameObject[] allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
                foreach (GameObject obj in allObjects)
                {
                    if (obj.GetComponent<PlayerControllerB>() == null)
                        continue;

                    if (obj.GetComponent<CoatSyncController>() != null)
                        continue;

                    obj.AddComponent<CoatSyncController>();
                }
            }
            catch (System.Exception)
            {
            }
        }

        // Retry registration until CustomMessagingManager is available
        internal static void RegisterCoatMessagesIfNeeded()
        {
            // TryRegisterOnce also returns true when handlers already exist for the current
            // manager, so each call from the two postfixes sends a fresh request-all.
            if (TryRegisterOnce())
            {
                // A client that joins with its manager already there asks for the stored choices now.
                RequestAllCoatStates();
                return;
            }

            if (_registrationCoroutineStarted)
                return;

            _registrationCoroutineStarted = true;

            // The runner's object survives scene loads, so polling continues across them.
            CoatRegistrationRunner runner = new GameObject("EC_CoatRegistrationRunner").AddComponent<CoatRegistrationRunner>();
            Object.DontDestroyOnLoad(runner.gameObject);
            runner.StartCoroutine(runner.PollAndRegister());
        }

        // Called by runner when coroutine finishes so switching managers later can re-run coroutine
        internal static void ResetRegistrationCoroutineFlag()
        {
            _registrationCoroutineStarted = false;
        }

        // Register handlers once per NetworkManager instance
        private static CustomMessagingManager _registeredMessagingManager = null;

        /// <summary>
        /// Returns false only while NetworkManager or its messaging manager is missing. The
        /// reference comparison means a new manager instance gets fresh handlers, while the same
        /// instance returns true without registering again. Each handler captures this nm, so its
        /// IsServer checks use the manager it was registered with.
        /// </summary>
        internal static bool TryRegisterOnce()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null) return false;

            var cm = nm.CustomMessagingManager;
            if (ReferenceEquals(_registeredMessagingManager, cm)) return true; // already registered for this manager
            // A new server session starts with no stored choices from an earlier one.
            if (nm.IsServer) _coatStates.Clear();

            // client → server
            cm.RegisterNamedMessageHandler(MsgCoatSet, (senderClientId, reader) =>
            {
                // Reads the fields in the order SendLocalCoatConfig wrote them (id, then flag),
                // stores them, then broadcasts.
                if (!nm.IsServer) return;
                reader.ReadValueSafe(out ulong netId);
                reader.ReadValueSafe(out bool enabled);
                _coatStates[netId] = enabled;
                BroadcastCoatState(netId, enabled);
            });

            // server → all
            cm.RegisterNamedMessageHandler(MsgCoatBroadcast, (senderClientId, reader) =>
            {
                // Runs on every receiver, including for replies from SendCoatStateTo, which reuse
                // this message name.
                reader.ReadValueSafe(out ulong netId);
                reader.ReadValueSafe(out bool enabled);
                ApplyCoatState(netId, enabled);
            });

            // server → client bulk sync
            cm.RegisterNamedMessageHandler(MsgCoatRequestAll, (senderClientId, reader) =>
            {
                if (!nm.IsServer) return;
                // Sends one message per stored entry, to the asking client only; with an empty map
                // nothing is sent.
                foreach (var kvp in _coatStates)
                {
                    SendCoatStateTo(senderClientId, kvp.Key, kvp.Value);
                }
            });

            // client → server (single)
            cm.RegisterNamedMessageHandler(MsgCoatRequestOne, (senderClientId, reader) =>
            {
                if (!nm.IsServer) return;
                reader.ReadValueSafe(out ulong netId);
                // An id with no stored choice gets no reply, so the asking client keeps its
                // current visual.
                if (_coatStates.TryGetValue(netId, out bool state))
                {
                    SendCoatStateTo(senderClientId, netId, state);
                }
            });

            // Late registration for the actual host of a co-op lobby
            cm.RegisterNamedMessageHandler(MsgCoatSet, (senderClientId, reader) =>
            {
                if (!nm.IsServer) return;
                reader.ReadValueSafe(out ulong netId);
                reader.ReadValueSafe(out bool enabled);
                _coatStates[netId] = enabled;
                BroadcastCoatState(netId, enabled);
            });

            // Recorded only after all handlers have been added.
            _registeredMessagingManager = cm;
            return true;
        }

        // Client-side helpers
        internal static void SendLocalCoatConfig(ulong localNetId, bool enabled)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null)
            {
                return;
            }

            // Capacity is 8 bytes for the id plus 1 for the flag, and the write order must match
            // the set handler's reads.
            using (FastBufferWriter writer = new FastBufferWriter(sizeof(ulong) + sizeof(bool), Allocator.Temp))
            {
                writer.WriteValueSafe(localNetId);
                writer.WriteValueSafe(enabled);
                nm.CustomMessagingManager.SendNamedMessage(MsgCoatSet, NetworkManager.ServerClientId, writer);
            }
        }

        internal static void RequestAllCoatStates()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null) return;

            // An empty payload: the message name alone tells the server to reply with every stored
            // state.
            using (FastBufferWriter writer = new FastBufferWriter(0, Allocator.Temp))
            {
                nm.CustomMessagingManager.SendNamedMessage(MsgCoatRequestAll, NetworkManager.ServerClientId, writer);
            }
        }

        internal static void RequestCoatStateFor(ulong netId)
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || nm.CustomMessagingManager == null) return;
            // The map is local on the server, so a stored state is applied with no message; if
            // there is no entry, nothing changes.
            if (nm.IsServer)
            {
                if (_coatStates.TryGetValue(netId, out bool state))
                {
                    ApplyCoatState(netId, state);
                }
                return;
            }

            using (FastBufferWriter writer = new FastBufferWriter(sizeof(ulong), Allocator.Temp))
            {
                writer.WriteValueSafe(netId);
                nm.CustomMessagingManager.SendNamedMessage(MsgCoatRequestOne, NetworkManager.ServerClientId, writer);
            }
        }

        // Server-side broadcast / apply helpers
        static void BroadcastCoatState(ulong netId, bool enabled)
        {
            var nm = NetworkManager.Singleton;
            // The server applies the state to its own copy of the player before sending it out.
            ApplyCoatState(netId, enabled);
            using (FastBufferWriter writer = new FastBufferWriter(sizeof(ulong) + sizeof(bool), Allocator.Temp))
            {
                writer.WriteValueSafe(netId);
                writer.WriteValueSafe(enabled);
                nm.CustomMessagingManager.SendNamedMessageToAll(MsgCoatBroadcast, writer);
            }
        }

        static void SendCoatStateTo(ulong clientId, ulong netId, bool enabled)
        {
            var nm = NetworkManager.Singleton;
            // Same name and payload as a broadcast but sent to one client, so that client's
            // broadcast handler applies it.
            using (FastBufferWriter writer = new FastBufferWriter(sizeof(ulong) + sizeof(bool), Allocator.Temp))
            {
                writer.WriteValueSafe(netId);
                writer.WriteValueSafe(enabled);
                nm.CustomMessagingManager.SendNamedMessage(MsgCoatBroadcast, clientId, writer);
            }
        }

        static void ApplyCoatState(ulong netId, bool enabled)
        {
            // States for ids not currently spawned on this peer, or for objects without
            // CoatSyncController, are dropped rather than queued.
            if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(netId, out NetworkObject netObj)) return;
            CoatSyncController controller = netObj.GetComponent<CoatSyncController>();
            if (controller == null)
            {
                return;
            }
            controller.ApplyCoatVisual(enabled);
        }
    }

    // Runner coroutine for late NetworkManager creation
    internal class CoatRegistrationRunner : MonoBehaviour
    {

        /// <summary>
        /// Polls every 0.5 seconds, with no limit, until registration succeeds. It then requests
        /// all stored states and clears the started flag, so a later call can start a new runner,
        /// and finally destroys its own GameObject.
        /// </summary>
        internal IEnumerator PollAndRegister()
        {
            while (!CoatNetworkPatches.TryRegisterOnce())
            {
                yield return new WaitForSeconds(0.5f);
            }
            CoatNetworkPatches.RequestAllCoatStates();
            // Allow future cycles (co-op host, server join).
            CoatNetworkPatches.ResetRegistrationCoroutineFlag();
            Destroy(gameObject);
        }
    }
}
