// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and Unity.Collections, which can't be
// had here: peers in one process (a host and its clients), named messages carried as real bytes
// from FastBufferWriter to FastBufferReader, and per-peer spawned NetworkObjects with owners.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    /// <summary>One peer: a host (server and client, id ServerClientId) or a client.</summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        static readonly List<NetworkManager> connected = new List<NetworkManager>();
        static ulong nextClientId = 1;

        /// <summary>The peer whose code runs; null before any peer starts.</summary>
        public static NetworkManager Singleton { get; internal set; }
        public ulong LocalClientId { get; private set; }
        public bool IsServer { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        public NetworkSpawnManager SpawnManager { get; private set; }

        public void SetSingleton() => Singleton = this;

        public bool StartHost()
        {
            IsServer = true;
            LocalClientId = ServerClientId;
            return Connect();
        }

        /// <summary>Connects to the host running in this process; false when there is none.</summary>
        public bool StartClient()
        {
            // The connection is made at once within this process and fails when no host is
            // running; real Netcode connects through a transport after StartClient returns.
            if (!connected.Any(peer => peer.IsServer)) return false;
            LocalClientId = nextClientId++;
            return Connect();
        }

        bool Connect()
        {
            CustomMessagingManager = new CustomMessagingManager(this);
            SpawnManager = new NetworkSpawnManager(this);
            connected.Add(this);
            SetSingleton();
            return true;
        }

        void OnDestroy()
        {
            connected.Remove(this);
            CustomMessagingManager = null;
            if (Singleton == this) Singleton = null;
        }

        internal static IEnumerable<NetworkManager> Peers(Func<NetworkManager, bool> match) => connected.Where(match).ToList();
    }

    public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

    public class CustomMessagingManager
    {
        readonly NetworkManager peer;
        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        internal CustomMessagingManager(NetworkManager peer) => this.peer = peer;

        /// <summary>A second registration under one name replaces the first.</summary>
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

        /// <summary>
        /// Delivery is synchronous, so the handler has run by the time this returns, whereas real
        /// Netcode sends through the transport later.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream) =>
            Deliver(messageName, messageStream, target => target.LocalClientId == clientId);

        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream) =>
            Deliver(messageName, messageStream, target => true);

        void Deliver(string messageName, FastBufferWriter messageStream, Func<NetworkManager, bool> match)
        {
            byte[] payload = messageStream.ToArray();
            foreach (NetworkManager target in NetworkManager.Peers(match))
                target.CustomMessagingManager.Receive(peer.LocalClientId, messageName, payload);
        }

        /// <summary>Runs the handler as the receiving peer; a message with no handler is dropped.</summary>
        void Receive(ulong senderClientId, string messageName, byte[] payload)
        {
            if (!handlers.TryGetValue(messageName, out HandleNamedMessageDelegate handler)) return;
            NetworkManager previous = NetworkManager.Singleton;
            // The stub switches Singleton to the receiving peer while the handler runs; real
            // Netcode has one Singleton per process and never switches it.
            NetworkManager.Singleton = peer;
            try
            {
                handler(senderClientId, new FastBufferReader(payload));
            }
            finally
            {
                NetworkManager.Singleton = previous;
            }
        }
    }

    public class FastBufferWriter : IDisposable
    {
        readonly byte[] buffer;
        int position;

        /// <summary>Holds at most size bytes; a write past them fails.</summary>
        public FastBufferWriter(int size, Allocator allocator) => buffer = new byte[size];

        public void WriteValueSafe(ulong value)
        {
            BinaryPrimitives.WriteUInt64LittleEndian(Reserve(sizeof(ulong)), value);
        }

        public void WriteValueSafe(bool value) => Reserve(sizeof(bool))[0] = value ? (byte)1 : (byte)0;

        Span<byte> Reserve(int count)
        {
            if (position + count > buffer.Length) throw new OverflowException("Writing past the end of the buffer");
            position += count;
            return buffer.AsSpan(position - count, count);
        }

        public byte[] ToArray() => buffer.AsSpan(0, position).ToArray();
        /// <summary>
        /// This frees nothing, unlike Netcode, whose writer holds native memory that Dispose
        /// releases.
        /// </summary>
        public void Dispose() { }
    }

    public class FastBufferReader
    {
        readonly byte[] payload;
        int position;

        internal FastBufferReader(byte[] payload) => this.payload = payload;

        public void ReadValueSafe(out ulong value) => value = BinaryPrimitives.ReadUInt64LittleEndian(Take(sizeof(ulong)));
        public void ReadValueSafe(out bool value) => value = Take(sizeof(bool))[0] != 0;

        ReadOnlySpan<byte> Take(int count)
        {
            if (position + count > payload.Length) throw new OverflowException("Reading past the end of the buffer");
            position += count;
            return payload.AsSpan(position - count, count);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public NetworkManager NetworkManager { get; internal set; }
        public bool IsOwner => NetworkManager != null && NetworkManager.LocalClientId == OwnerClientId;
    }

    public class NetworkSpawnManager
    {
        readonly NetworkManager peer;
        internal NetworkSpawnManager(NetworkManager peer) => this.peer = peer;

        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();

        /// <summary>Spawns the object on this peer under the id that every peer shares for it.</summary>
        public void Spawn(NetworkObject networkObject, ulong networkObjectId, ulong ownerClientId)
        {
            // Here the caller picks the id and each peer spawns its own copy, whereas real Netcode
            // assigns ids on the server and replicates spawns to clients.
            networkObject.NetworkManager = peer;
            networkObject.NetworkObjectId = networkObjectId;
            networkObject.OwnerClientId = ownerClientId;
            SpawnedObjects[networkObjectId] = networkObject;
        }
    }
}
