// The start command: does the loader's part (adds both plug-ins) and the game's part (a host and
// one client, their players, the game's hooks, suits and the terminal), then prints after each step
// what the plug-in computed. Usage: dotnet run --project example -- "<host's suit>" "<client's suit>"
using System;
using AR;
using GameNetcodeStuff;
using ModelReplacement;
using Unity.Netcode;
using UnityEngine;

string[] suits = { args.Length > 0 ? args[0] : "Il Capitano-The Captain", args.Length > 1 ? args[1] : "Pulcinella-The Rooster" };

var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<Plugin>();
loader.AddComponent<CameraVisuals>();

// The menu: GameNetworkManager starts before any NetworkManager, so the coat messages wait for one.
GameNetworkManager game = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
EngineLoop.Step(0f);

NetworkManager host = new GameObject("Host").AddComponent<NetworkManager>();
host.StartHost();
NetworkManager client = new GameObject("Client").AddComponent<NetworkManager>();
client.StartClient();
NetworkManager[] peers = { host, client };
string[] peerNames = { "host", "client" };

// players[peer, owner]: each peer spawns both players under the ids that all peers share.
var players = new PlayerControllerB[2, 2];
for (int peer = 0; peer < 2; peer++)
    for (int owner = 0; owner < 2; owner++)
        players[peer, owner] = StartOfRound.SpawnPlayer(peers[peer], (ulong)owner + 1, peers[owner].LocalClientId);
game.localPlayerController = players[0, 0];

// The host loads the round; the client's next frame lets the waiting registration find its manager.
host.SetSingleton();
new GameObject("StartOfRound").AddComponent<StartOfRound>();
client.SetSingleton();
EngineLoop.Step(0.5f);
new GameObject("StartOfRound").AddComponent<StartOfRound>();
Print("players spawned, StartOfRound.Awake and GameNetworkManager.Start fired");

for (int owner = 0; owner < 2; owner++)
{
    for (int peer = 0; peer < 2; peer++)
    {
        peers[peer].SetSingleton();
        if (!ModelReplacementAPI.PutOnSuit(players[peer, owner], suits[owner]))
            Console.WriteLine($"\"{suits[owner]}\" is not a registered suit: no replacement for the {peerNames[owner]}'s player on the {peerNames[peer]}");
    }
}
Print($"the host's player put on \"{suits[0]}\", the client's \"{suits[1]}\"");

host.SetSingleton();
Terminal terminal = new GameObject("Terminal").AddComponent<Terminal>();
terminal.BeginUsingTerminal();
Print("the host's player opened the terminal");
terminal.QuitTerminal();
Print("the host's player quit the terminal");

for (int peer = 0; peer < 2; peer++)
{
    peers[peer].SetSingleton();
    ModelReplacementAPI.RemovePlayerModelReplacement(players[peer, 0]);
}
Print("the host's suit removed");

void Print(string step)
{
    Console.WriteLine($"== {step}");
    for (int peer = 0; peer < 2; peer++)
    {
        for (int owner = 0; owner < 2; owner++)
        {
            PlayerControllerB player = players[peer, owner];
            var body = player.GetComponent<BodyReplacementBase>();
            Console.WriteLine($"  on the {peerNames[peer]}, the {peerNames[owner]}'s player: suit {(body ? body.GetType().Name : "none")}, scale {player.transform.localScale}, " +
                $"HUDHelmetPosition {player.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera/HUDHelmetPosition").localPosition}, " +
                $"view model {(body && body.replacementViewModel ? body.replacementViewModel.transform.localScale.ToString() : "none")}, " +
                $"coat {Coat(body ? body.replacementModel : null)} (shadow {Coat(body ? body.replacementModelShadow : null)})");
        }
    }
    static string Coat(GameObject model)
    {
        Transform clothes = model ? model.transform.Find("Clothes") : null;
        return clothes ? (clothes.gameObject.activeSelf ? "shown" : "hidden") : "none";
    }
    Console.WriteLine($"  local MainCamera {game.localPlayerController.transform.Find("ScavengerModel/metarig/CameraContainer/MainCamera").localPosition}");
}
