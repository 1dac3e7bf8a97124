// Stand-in for the game's classes that the plug-in patches or reads, which can't be had here:
// PlayerControllerB, Terminal, StartOfRound and GameNetworkManager, and the one place that builds a
// player as the game does. Every patched method is kept from inlining so that its postfix runs.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour { }
}

public class Terminal : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginUsingTerminal() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QuitTerminal() { }
}

public class StartOfRound : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    /// <summary>
    /// Builds a player on one peer as the game does: PlayerControllerB, a NetworkObject spawned
    /// under the id all peers share, and the child chain down to HUDHelmetPosition.
    /// </summary>
    public static PlayerControllerB SpawnPlayer(NetworkManager peer, ulong networkObjectId, ulong ownerClientId)
    {
        var player = new GameObject("Player " + networkObjectId);
        peer.SpawnManager.Spawn(player.AddComponent<NetworkObject>(), networkObjectId, ownerClientId);
        Transform parent = player.transform;
        foreach (string name in new[] { "ScavengerModel", "metarig", "CameraContainer", "MainCamera", "HUDHelmetPosition" })
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent);
            parent = child;
        }
        parent.localPosition = new Vector3(0.01f, -0.048f, -0.063f);
        return player.AddComponent<PlayerControllerB>();
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}
