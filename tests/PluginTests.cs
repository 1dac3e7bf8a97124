/*
 * Runs both plug-ins in one process as xUnit facts. Loaded adds the plug-ins once and keeps what
 * they printed, and every PluginTests instance reads Loaded.Log so that the load happens before
 * any test body. Session builds a host and a client, spawns both players on both peers and fires
 * the round and menu hooks. Its Dispose destroys every object it made, which takes its peers out
 * of the connected list and clears the Singleton. Tests that change the static coat setting put it
 * back in finally, because setting it also rewrites the shared config file and later tests expect
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AR;
using GameNetcodeStuff;
using HarmonyLib;
using ModelReplacement;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in keeps static state and its Harmony patches once per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The plug-ins, added once as the loader adds them; Log is what they printed.</summary>
static class Loaded
{
    /// <summary>
    /// This must match the path BaseUnityPlugin builds from the plug-in's GUID,
    /// BepInEx/config/&lt;GUID&gt;.cfg under the working folder.
    /// </summary>
    public static readonly string ConfigPath = Path.Combine("BepInEx", "config", "FHSkins.Jallania.cfg");
    /// <summary>
    /// A static initializer runs the load once per process, the first time any test reads Log.
    /// </summary>
    public static readonly string Log = Load();

    static string Load()
    {
        // Deleting the file first makes Bind write the defaults, so the load test sees the coat
        // setting as true however an earlier run left the file.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // AddComponent runs Awake at once, so everything the plug-ins print in their Awake lands
        // in output.
        Console.SetOut(output);
        try
        {
            var loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<Plugin>();
            loader.AddComponent<CameraVisuals>();
        }
        finally
        {
            // Restored in finally so that a throwing Awake does not leave later console output
            // captured.
            Console.SetOut(console);
        }
        return output.ToString();
    }
}

/// <summary>A host and one client, both players spawned on both peers, the game's hooks fired, as the start command does.</summary>
sealed class Session : IDisposable
{
    public readonly NetworkManager[] peers = new NetworkManager[2];
    public readonly PlayerControllerB[,] players = new PlayerControllerB[2, 2];
    readonly List<GameObject> made = new List<GameObject>();

    public Session(bool clientHooks = true)
    {
        peers[0] = Make("Host").AddComponent<NetworkManager>();
        // The host must start first: StartClient returns false while no host is connected.
        peers[0].StartHost();
        peers[1] = Make("Client").AddComponent<NetworkManager>();
        peers[1].StartClient();
        // Each peer spawns both players under the shared ids 1 (the host's player) and 2 (the
        // client's player), each owned by its peer's LocalClientId. Adding them to made lets
        // Dispose remove them.
        for (int peer = 0; peer < 2; peer++)
            for (int owner = 0; owner < 2; owner++)
                made.Add((players[peer, owner] = StartOfRound.SpawnPlayer(peers[peer], (ulong)owner + 1, peers[owner].LocalClientId)).gameObject);
        // Each StartOfRound fires its Awake with that peer as Singleton. With clientHooks false,
        // only the host's round start runs here and the client's is left to the test.
        for (int peer = 0; peer < (clientHooks ? 2 : 1); peer++)
        {
            peers[peer].SetSingleton();
            Make("StartOfRound").AddComponent<StartOfRound>();
        }
        // The host is Singleton for the menu hook, and the host's own player is the local one.
        peers[0].SetSingleton();
        Make("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = players[0, 0];
        // A frame with no time runs Start on every MonoBehaviour not started yet,
        // GameNetworkManager.Start among them. It resumes only coroutines whose wait is already
        // zero or less.
        EngineLoop.Step(0f);
    }

    public GameObject Make(string name)
    {
        var go = new GameObject(name);
        made.Add(go);
        return go;
    }

    public void PutOn(int peer, int owner, string suit)
    {
        // The plug-in's code during the put-on runs as this peer. The assert fails on a suit name
        // that is not registered.
        peers[peer].SetSingleton();
        Assert.True(ModelReplacementAPI.PutOnSuit(players[peer, owner], suit));
    }

    /// <summary>Whether the Clothes child of the model and of its shadow is shown.</summary>
    public (bool, bool) Coat(int peer, int owner)
    {
        // This throws unless the player wears ILCAPITANO and both models have a Clothes child.
        var capitano = players[peer, owner].GetComponent<ILCAPITANO>();
        return (capitano.replacementModel.transform.Find("Clothes").gameObject.activeSelf,
                capitano.replacementModelShadow.transform.Find("Clothes").gameObject.activeSelf);
    }

    /// <summary>
    /// Destroying a GameObject also runs OnDestroy on its components, which takes each peer out of
    /// the connected list.
    /// </summary>
    public void Dispose() => made.ForEach(Object.Destroy);
}

public class PluginTests
{
    const string Capitano = "Il Capitano-The Captain";
    /// <summary>
    /// This is the value SpawnPlayer gives HUDHelmetPosition, which removing a suit must restore.
    /// </summary>
    static readonly Vector3 DefaultHelmet = new Vector3(0.01f, -0.048f, -0.063f);

    /// <summary>
    /// xUnit makes a new instance for each test, so this guarantees the plug-ins are loaded before
    /// the test runs.
    /// </summary>
    public PluginTests() => _ = Loaded.Log;

    static Vector3 Helmet(PlayerControllerB player) => player.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera/HUDHelmetPosition").localPosition;
    static Vector3 Camera(PlayerControllerB player) => player.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition;

    [Fact]
    public void SuitsPluginLoadsWithItsConfigAndBundle()
    {
        Assert.Contains("Plugin FHSkins.Jallania is loaded!", Loaded.Log);
        Assert.True(Plugin.capitanoCoat.Value);
        Assert.Contains("Il Capitano Coat = true", File.ReadAllText(Loaded.ConfigPath));
        Assert.True(Assets.MainAssetBundle);
    }

    [Fact]
    public void EachRegisteredSuitGivesItsClassAndPrefab_AnUnknownSuitNothing()
    {
        var suits = new Dictionary<string, (Type, string)>
        {
            ["Il Capitano-The Captain"] = (typeof(ILCAPITANO), "Il Capitano"),
            ["Il Dottore-The Doctor"] = (typeof(ILDOTTORE), "Il Dottore"),
            ["Arlecchino-The Knave"] = (typeof(ARLECCHINO), "Arlecchino"),
            ["Scaramouche-The Balladeer"] = (typeof(SCARAMOUCHE), "Scaramouche"),
            ["La Signora-The Fair Lady"] = (typeof(LASIGNORA), "La Signora"),
            ["Tartaglia-Childe"] = (typeof(TARTAGLIA), "Tartaglia"),
            ["Sandrone-Marionette"] = (typeof(SANDRONE), "SandroneNew"),
            ["Columbina-The Damselette"] = (typeof(COLUMBINA), "Columbina"),
            ["Pantalone-Regrator"] = (typeof(PANTALONE), "Pantalone"),
            ["Pierro-The Jester"] = (typeof(PIERRO), "Pierro"),
            ["Pulcinella-The Rooster"] = (typeof(PULCINELLA), "Pulcinella"),
        };
        using var session = new Session();
        PlayerControllerB player = session.players[0, 1];
        // Every suit goes on the same player in turn. SetPlayerModelReplacement destroys the
        // previous replacement first, so GetComponent finds only the new one.
        foreach (var (suit, (type, asset)) in suits)
        {
            session.PutOn(0, 1, suit);
            var body = player.GetComponent<BodyReplacementBase>();
            Assert.Equal(type, body.GetType());
            // The model keeps the prefab's name through Instantiate; for example,
            // Sandrone-Marionette loads SandroneNew.
            Assert.Equal(asset, body.replacementModel.name);
        }
        ModelReplacementAPI.RemovePlayerModelReplacement(player);
        // A name without its suffix is not registered: PutOnSuit returns false and adds nothing,
        // which the removal just before makes checkable.
        Assert.False(ModelReplacementAPI.PutOnSuit(player, "Il Capitano"));
        Assert.Null(player.GetComponent<BodyReplacementBase>());
    }

    [Fact]
    public void CameraPluginLoadsAndPatchesBothClasses()
    {
        Assert.Contains("CAMERA HEIGHTS LOADED", Loaded.Log);
        // The names are ordered, so the test does not depend on which plug-in patched first.
        var owners = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), "Awake")).Postfixes.Select(p => p.PatchMethod.DeclaringType.Name);
        Assert.Equal(new[] { "CameraVisuals", "CoatNetworkPatches" }, owners.OrderBy(name => name));
    }

    [Fact]
    public void CostumeSetsSizes_AMissingChildIsASilentNoOp()
    {
        using var session = new Session();
        session.PutOn(0, 1, "Pulcinella-The Rooster");
        PlayerControllerB player = session.players[0, 1];
        // Pulcinella scales the player to 0.7 and moves the helmet from (0.01, -0.048, -0.063) to
        // (0.01, -0.075, -0.093). Its view model is scaled to 1.7.
        Assert.Equal(new Vector3(0.7f, 0.7f, 0.7f), player.transform.localScale);
        Assert.Equal(new Vector3(0.01f, -0.075f, -0.093f), Helmet(player));
        Assert.Equal(new Vector3(1.7f, 1.7f, 1.7f), player.GetComponent<PULCINELLA>().replacementViewModel.transform.localScale);

        // This player has no child chain and is set up through SetPlayerModelReplacement,
        // bypassing the registry. It must not throw, and its scale stays at the default 1.
        PlayerControllerB bare = session.Make("Bare player").AddComponent<PlayerControllerB>();
        ModelReplacementAPI.SetPlayerModelReplacement(bare, typeof(PULCINELLA));
        Assert.Equal(new Vector3(1f, 1f, 1f), bare.transform.localScale);
    }

    [Fact]
    public void RemovingTheSuitResetsScaleAndHelmet()
    {
        using var session = new Session();
        session.PutOn(0, 1, "Scaramouche-The Balladeer");
        ModelReplacementAPI.RemovePlayerModelReplacement(session.players[0, 1]);
        // Removal brings back scale 1 and the helmet position SpawnPlayer set.
        Assert.Equal(new Vector3(1f, 1f, 1f), session.players[0, 1].transform.localScale);
        Assert.Equal(DefaultHelmet, Helmet(session.players[0, 1]));
    }

    [Fact]
    public void TerminalCameraFollowsTheScaleTable_AnUnlistedScaleLeavesIt()
    {
        using var session = new Session();
        // The host's own player is the local one, as Session set it, so the terminal moves its
        // camera.
        session.PutOn(0, 0, "Pulcinella-The Rooster");
        Terminal terminal = session.Make("Terminal").AddComponent<Terminal>();
        PlayerControllerB local = session.players[0, 0];
        terminal.BeginUsingTerminal();
        // At scale 0.7 the camera goes to (0, 0.85, 0), and quitting returns it to the origin.
        Assert.Equal(new Vector3(0f, 0.85f, 0f), Camera(local));
        terminal.QuitTerminal();
        Assert.Equal(new Vector3(0f, 0f, 0f), Camera(local));

        // Scale 2 is not in the table, so a hand-set camera position of (0, 1, 0) is left as it
        // is.
        local.transform.localScale = new Vector3(2f, 2f, 2f);
        local.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition = new Vector3(0f, 1f, 0f);
        terminal.BeginUsingTerminal();
        Assert.Equal(new Vector3(0f, 1f, 0f), Camera(local));
    }

    [Fact]
    public void EveryPlayerObjectGetsExactlyOneCoatController()
    {
        // Without client hooks, only the host's round start ran in the constructor; the
        // StartOfRound below fires it on the host a second time.
        using var session = new Session(clientHooks: false);
        GameObject inactive = session.Make("Inactive player prefab");
        // The object is inactive, as a prefab would be; FindObjectsOfTypeAll still returns it.
        inactive.SetActive(false);
        inactive.AddComponent<PlayerControllerB>();
        session.peers[0].SetSingleton();
        session.Make("StartOfRound").AddComponent<StartOfRound>();
        // Every object with a PlayerControllerB, the client's copies and the inactive one
        // included, must end with exactly one controller after two round starts.
        foreach (GameObject player in Resources.FindObjectsOfTypeAll<GameObject>().Where(go => go.GetComponent<PlayerControllerB>()))
            Assert.Single(player.GetComponents<CoatSyncController>());
    }

    [Fact]
    public void CoatChoiceOfTheOwnerIsSeenOnEveryPeer()
    {
        using var session = new Session();
        session.PutOn(0, 0, Capitano);
        session.PutOn(1, 0, Capitano);
        // With the default setting, coat and shadow show on both peers' copies of the host's
        // player.
        Assert.Equal((true, true), session.Coat(0, 0));
        Assert.Equal((true, true), session.Coat(1, 0));

        Plugin.capitanoCoat.Value = false;
        try
        {
            // The suit is put on again on both peers so that new models are made while the setting
            // is false.
            session.PutOn(0, 0, Capitano);
            session.PutOn(1, 0, Capitano);
            Assert.Equal((false, false), session.Coat(0, 0));
            Assert.Equal((false, false), session.Coat(1, 0));
        }
        finally
        {
            Plugin.capitanoCoat.Value = true;
        }
    }

    [Fact]
    public void HostAnswersFromItsOwnTable_AChoiceForAnUnspawnedIdChangesNothing()
    {
        using var session = new Session();
        // Id 99 exists on the host only, owned by the server. It is not in the session's made
        // list, hence the Destroy in finally.
        PlayerControllerB hostOnly = StartOfRound.SpawnPlayer(session.peers[0], 99, NetworkManager.ServerClientId);
        // The host is still Singleton from the Session constructor, so this round start runs on
        // the host after id 99 exists.
        session.Make("StartOfRound").AddComponent<StartOfRound>();
        Plugin.capitanoCoat.Value = false;
        try
        {
            // With the setting false, the client puts the suit on its own player first, then the
            // host puts it on its copy, which must hide both coats.
            session.PutOn(1, 1, Capitano);
            session.PutOn(0, 1, Capitano);
            Assert.Equal((false, false), session.Coat(0, 1));

            // Only the host has spawned id 99: its choice reaches the client and changes nothing there.
            Plugin.capitanoCoat.Value = true;
            session.peers[0].SetSingleton();
            ModelReplacementAPI.PutOnSuit(hostOnly, Capitano);
            Assert.Equal((false, false), session.Coat(1, 1));
        }
        finally
        {
            Plugin.capitanoCoat.Value = true;
            Object.Destroy(hostOnly.gameObject);
        }
    }

    [Fact]
    public void LateClientRegistersWhenItsManagerIsThereThenGetsEveryStoredChoice()
    {
        // This needs no peer left from earlier tests: each Session's Dispose destroys its peers,
        // and their OnDestroy clears the Singleton.
        Assert.Null(NetworkManager.Singleton);
        GameObject early = new GameObject("GameNetworkManager at the menu");
        early.AddComponent<GameNetworkManager>();
        // GameNetworkManager.Start runs here with no NetworkManager at all, as at the menu.
        EngineLoop.Step(0f);

        using var session = new Session(clientHooks: false);
        Plugin.capitanoCoat.Value = false;
        try
        {
            session.PutOn(0, 0, Capitano);
            session.PutOn(1, 0, Capitano);
            // Before the next frame, the client's copy still shows the coat.
            Assert.Equal((true, true), session.Coat(1, 0));
            // PutOn(1, 0) left the client as Singleton. A half-second frame resumes any routine
            // whose remaining wait is 0.5 or less, and after it the client's copy hides its coat.
            EngineLoop.Step(0.5f);
            Assert.Equal((false, false), session.Coat(1, 0));

            // A client whose manager is there at its round start asks for every stored choice at once.
            session.Dispose();
            // The using still disposes the first session again at the end. That is harmless
            // because Destroy skips objects already destroyed.
            using var joined = new Session(clientHooks: false);
            joined.PutOn(0, 0, Capitano);
            joined.PutOn(1, 0, Capitano);
            joined.peers[1].SetSingleton();
            // This client round start comes after both put-ons, and the coat must be hidden with
            // no further frame.
            joined.Make("StartOfRound").AddComponent<StartOfRound>();
            Assert.Equal((false, false), joined.Coat(1, 0));
        }
        finally
        {
            Plugin.capitanoCoat.Value = true;
            // The menu object was not made by a Session, so nothing else destroys it.
            Object.Destroy(early);
        }
    }
}
