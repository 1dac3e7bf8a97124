/*
 * Adjusts body scale, HUD helmet offset and first-person camera for each replacement suit, and
 * starts coat syncing for one suit. When a model replacement is set, DetectCamera picks a root
 * scale, helmet offset and view-model scale by which suit component the player carries. Removing
 * the replacement restores scale 1 and the default offset. Opening the terminal reads the local
 * player's root scale back and uses it as the key for a camera offset, and quitting zeroes that
 * offset, so the scale values in both methods must stay in step. Game-start postfixes add
 * CoatSyncController to player objects, and Awake applies all these patches.
 */
using AR;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using ModelReplacement;
using Unity.Netcode;
using UnityEngine;
using static ModelReplacement.Plugin;

namespace AR
{
    /// <summary>
    /// The coat message prefix in CoatNetworkPatches is built from the same string as this
    /// attribute's second argument, not its first.
    /// </summary>
    [BepInPlugin("ModelReplacementCameraVisualsFatuiHarbingerSuits",
                 "Jallania.FatuiHarbingerSuits",
                 "2.0.0")]
    public class CameraVisuals : BaseUnityPlugin
    {
        /// <summary>
        /// Holds the first instance whose Awake ran; later instances leave it unchanged.
        /// </summary>
        private static CameraVisuals Instance;
        /// <summary>
        /// The local player's root scale as read when the terminal was last opened; it is used only
        /// as the lookup key in the parameterless DetectCamera.
        /// </summary>
        public static Vector3 baseSize;
       
        /// <summary>
        /// Shared logger, assigned in Awake; the static methods that log depend on Awake having run
        /// first.
        /// </summary>
        public static ManualLogSource mls;
        private void Awake()
        {
            if (Instance == null)
            Instance = this;

            mls = Logger;
            // Patching this type applies every HarmonyPatch method in it, including both overloads
            // of DetectCamera and ResetCamera, which target different game methods. The field
            // initialiser for harmony has already run by the time Awake is called.
            harmony.PatchAll(typeof(CameraVisuals));
            harmony.PatchAll(typeof(CoatNetworkPatches));                    
            mls.LogInfo("CAMERA HEIGHTS LOADED");
        }

        
        /// <summary>
        /// Runs after the replacement API attaches a body replacement. If ScavengerModel or metarig
        /// is missing, the next Find call throws and the catch below ends the method quietly. The
        /// suit checks are separate ifs, not else-ifs, so a player carrying two suit components
        /// ends up with the values of the later block.
        /// </summary>
        [HarmonyPatch(typeof(ModelReplacement.ModelReplacementAPI), nameof(ModelReplacement.ModelReplacementAPI.SetPlayerModelReplacement)), HarmonyPostfix]
        public static void DetectCamera(PlayerControllerB player)
        {
                    try
                    {

                        if (player == null) return; 
        GameObject playerGameObject = player.gameObject;
        Transform actorModel = playerGameObject.transform.Find("ScavengerModel");
        Transform metarigTransform = actorModel.Find("metarig");
        Transform cameraContainerTransform = metarigTransform.Find("CameraContainer");

        if (cameraContainerTransform != null)
        {
            if (playerGameObject.GetComponent<SCARAMOUCHE>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.058f, -0.063f);
                // The root scale also acts as the suit's identity at the terminal: 0.925 here is
                // matched by the 0.925 case in the parameterless DetectCamera.
                playerGameObject.transform.localScale = new Vector3(0.925f, 0.925f, 0.925f);
                // Every suit block sets the same 1.7 view-model scale.
                playerGameObject.GetComponent<SCARAMOUCHE>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<ARLECCHINO>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                // Scale 1 is also what ResetCamera restores, so at the terminal this suit gets the
                // same camera offset as a player with no replacement.
                playerGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
                playerGameObject.GetComponent<ARLECCHINO>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<LASIGNORA>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(1.025f, 1.025f, 1.025f);
                playerGameObject.GetComponent<LASIGNORA>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<TARTAGLIA>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                playerGameObject.GetComponent<TARTAGLIA>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<PULCINELLA>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.075f, -0.093f);
                // This is the smallest scale of any suit; at the terminal, 0.7 gives the camera
                // offset (0, 0.85, 0).
                playerGameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                playerGameObject.GetComponent<PULCINELLA>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<ILDOTTORE>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);
                playerGameObject.GetComponent<ILDOTTORE>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<PANTALONE>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(1.085f, 1.085f, 1.085f);
                playerGameObject.GetComponent<PANTALONE>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<SANDRONE>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.058f, -0.063f);
                // SANDRONE and COLUMBINA share 0.885, so they also share one terminal camera
                // offset.
                playerGameObject.transform.localScale = new Vector3(0.885f, 0.885f, 0.885f);
                playerGameObject.GetComponent<SANDRONE>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<COLUMBINA>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.058f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(0.885f, 0.885f, 0.885f);
                playerGameObject.GetComponent<COLUMBINA>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<PIERRO>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                playerGameObject.transform.localScale = new Vector3(1.125f, 1.125f, 1.125f);
                playerGameObject.GetComponent<PIERRO>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);
            }
            if (playerGameObject.GetComponent<ILCAPITANO>())
            {
                playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
                // PIERRO also uses 1.125, so both suits get the (0, -0.2, -0.2) terminal offset.
                playerGameObject.transform.localScale = new Vector3(1.125f, 1.125f, 1.125f);
                playerGameObject.GetComponent<ILCAPITANO>().replacementViewModel.transform.localScale = new Vector3(1.7f, 1.7f, 1.7f);

                // On the owning client, the coat state comes from that client's own config value
                // and is sent on to the server. Every other client asks for the state the server
                // stored under this player's network object id. The null-conditional call skips
                // players without a controller.
                NetworkObject netObj = playerGameObject.GetComponent<NetworkObject>();
                if (netObj.IsOwner)
                {
                    var controller = playerGameObject.GetComponent<CoatSyncController>();
                    controller?.SetLocalCoatState(ModelReplacement.Plugin.capitanoCoat.Value);
                }
                else
                {
                    // On the server this applies the stored state directly. On a client it sends a
                    // request, and the reply arrives later as a broadcast message.
                    CoatNetworkPatches.RequestCoatStateFor(netObj.NetworkObjectId);
                }
            }
        }
        else
        {
            // Reached when metarig exists but has no CameraContainer child.
            mls.LogInfo("Child GameObject not found.");
        }
            }
            catch (System.NullReferenceException)
                    {
                    }
        }

        /// <summary>
        /// Runs after a replacement is removed. It puts the root scale back to 1 and the helmet
        /// offset back to the value most suits use, so the next terminal visit takes the scale-1
        /// camera offset.
        /// </summary>
        [HarmonyPatch(typeof(ModelReplacement.ModelReplacementAPI), nameof(ModelReplacement.ModelReplacementAPI.RemovePlayerModelReplacement)), HarmonyPostfix]
        public static void ResetCamera(PlayerControllerB player)
        {
            GameObject playerGameObject = player.gameObject;
            playerGameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            playerGameObject.transform.Find("ScavengerModel").Find("metarig").Find("CameraContainer").Find("MainCamera").Find("HUDHelmetPosition").localPosition = new Vector3(0.01f, -0.048f, -0.063f);
        }

        /// <summary>
        /// Runs when the terminal opens: moves MainCamera by the offset paired with the local
        /// player's root scale. Unity's Vector3 == compares within a small tolerance, so the float
        /// literals still match. A scale that matches no case leaves the camera where it is. For
        /// example, a player at scale 0.7 gets (0, 0.85, 0), and one at scale 1 gets (0, -0.05,
        /// -0.2).
        /// </summary>
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.BeginUsingTerminal)), HarmonyPostfix]
        public static void DetectCamera()
        {
            var player = GameNetworkManager.Instance.localPlayerController;
            baseSize = player.gameObject.transform.localScale;

            if (baseSize == new Vector3(1f, 1f, 1f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, -0.05f, -0.2f);
            }
            if (baseSize == new Vector3(0.925f, 0.925f, 0.925f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, 0.15f, -0.1f);
            }
            if (baseSize == new Vector3(1.05f, 1.05f, 1.05f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, -0.1f, -0.2f);
            }
            if (baseSize == new Vector3(1.025f, 1.025f, 1.025f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, -0.075f, -0.2f);
            }
            if (baseSize == new Vector3(1.125f, 1.125f, 1.125f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, -0.2f, -0.2f);
            }
            // Scales 1.085 and 1.125 map to the same offset.
            if (baseSize == new Vector3(1.085f, 1.085f, 1.085f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, -0.2f, -0.2f);
            }
            if (baseSize == new Vector3(0.885f, 0.885f, 0.885f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, 0.25f, -0.1f);
            }
            if (baseSize == new Vector3(0.7f, 0.7f, 0.7f))
            {
                player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, 0.85f, 0f);
            }
        }
        /// <summary>
        /// Both this postfix and the one of the same name in CoatNetworkPatches add
        /// CoatSyncController; whichever runs second finds the component present and skips each
        /// object.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Awake"), HarmonyPostfix]
        private static void StartOfRound_Awake_Postfix()
        {
            AddCoatControllerToPrefabs("StartOfRound.Awake");
        }

        [HarmonyPatch(typeof(GameNetworkManager), "Start"), HarmonyPostfix]
        private static void GameNetworkManager_Start_Postfix()
        {
            AddCoatControllerToPrefabs("GameNetworkManager.Start");
        }

        /// <summary>
        /// Scans every loaded GameObject, including inactive ones and prefab assets held in memory.
        /// It adds CoatSyncController to any object carrying PlayerControllerB that lacks one, so
        /// players later instantiated from the prefab carry it too. An exception during the scan is
        /// dropped, and the remaining objects go unprocessed.
        /// </summary>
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

        /// <summary>
        /// Finds a component by the short name of its type, without a compile-time reference to
        /// that type. Null entries, which GetComponents returns for missing scripts, are skipped.
        /// When expectedAssemblyName is given, the assembly's simple name must match as well.
        /// Returns the first match in component order, or null if there is none.
        /// </summary>
        internal static Component FindComponentByTypeName(GameObject go, string typeName, string expectedAssemblyName = null)
        {
            var comps = go.GetComponents<Component>();
            foreach (var c in comps)
            {
                if (c == null) continue;
                var t = c.GetType();
                if (t.Name != typeName) continue;
                if (expectedAssemblyName != null && t.Assembly.GetName().Name != expectedAssemblyName) continue;
                return c;
            }
            return null;
        }

        /// <summary>
        /// Runs when the terminal closes: returns MainCamera to its local origin, undoing whatever
        /// offset was set on opening, whatever the suit.
        /// </summary>
        [HarmonyPatch(typeof(Terminal), nameof(Terminal.QuitTerminal)), HarmonyPostfix]
        public static void ResetCamera()
        {
            var player = GameNetworkManager.Instance.localPlayerController;
            player.gameObject.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, 0f, 0f);
        }

        readonly Harmony harmony = new Harmony("CameraVisualsFatuiHarbingerSuits");
    }
}
