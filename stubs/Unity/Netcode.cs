// Stand-in for Unity Netcode for GameObjects: roles (IsServer, IsHost, IsClient, IsOwner…) are plain
// settable values; named messages sent through CustomMessagingManager are recorded and, when sent to
// this peer (or to everyone), delivered to the local handler at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Netcode
{
    public enum NetworkDelivery { Unreliable = 0, UnreliableSequenced = 1, Reliable = 2, ReliableSequenced = 3, ReliableFragmentedSequenced = 4 }
    public enum RpcDelivery { Reliable = 0, Unreliable = 1 }
    public enum RequireOwnership { }
    [AttributeUsage(AttributeTargets.Method)] public class RpcAttribute : Attribute { public RpcDelivery Delivery = RpcDelivery.Reliable; }
    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : RpcAttribute { public bool RequireOwnership = true; }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : RpcAttribute { }
    public struct ServerRpcSendParams { }
    public struct ServerRpcReceiveParams { public ulong SenderClientId; }
    public struct ServerRpcParams { public ServerRpcSendParams Send; public ServerRpcReceiveParams Receive; }
    public struct ClientRpcSendParams { public IReadOnlyList<ulong> TargetClientIds; }
    public struct ClientRpcReceiveParams { }
    public struct ClientRpcParams { public ClientRpcSendParams Send; public ClientRpcReceiveParams Receive; }

    public class NetworkObject : MonoBehaviour
    {
        static ulong s_NextId = 1;
        /// <summary>
        /// Taken from a process-wide counter when the object is constructed, whereas Unity assigns
        /// the id when the object is spawned.
        /// </summary>
        public ulong NetworkObjectId { get; set; } = s_NextId++;
        public ulong OwnerClientId { get; set; }
        public bool IsSpawned { get; set; }
        public bool IsOwner { get => OwnerClientId == (NetworkManager.Singleton?.LocalClientId ?? 0); }
        public bool IsLocalPlayer { get; set; }
        public bool IsPlayerObject { get; set; }
        public bool IsSceneObject { get; set; }
        public bool DontDestroyWithOwner { get; set; }
        public bool AutoObjectParentSync { get; set; } = true;
        public uint GlobalObjectIdHash { get; set; }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        /// <summary>
        /// The spawn methods only set flags and owner. They check for no server role, call no
        /// OnNetworkSpawn and replicate nothing, all of which Unity does. Despawn and
        /// ChangeOwnership likewise call no OnNetworkDespawn or ownership callbacks.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) { IsSpawned = true; }
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) { OwnerClientId = clientId; IsSpawned = true; }
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) { OwnerClientId = clientId; IsPlayerObject = true; IsSpawned = true; }
        public void Despawn(bool destroy = true) { IsSpawned = false; if (destroy) Destroy(gameObject); }
        public void ChangeOwnership(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;
        public void RemoveOwnership() => OwnerClientId = NetworkManager.ServerClientId;
        /// <summary>
        /// Always succeeds and reparents at once, whereas Unity's TrySetParent returns false when
        /// the object is not spawned, the caller lacks authority or the parent has no
        /// NetworkObject.
        /// </summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true) { transform.SetParent(parent, worldPositionStays); return true; }
        public bool TrySetParent(GameObject parent, bool worldPositionStays = true) => TrySetParent(parent != null ? parent.transform : null, worldPositionStays);
        public bool TrySetParent(NetworkObject parent, bool worldPositionStays = true) => TrySetParent(parent != null ? parent.transform : null, worldPositionStays);
        public bool TryRemoveParent(bool worldPositionStays = true) { transform.SetParent(null, worldPositionStays); return true; }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject m_Obj;
        bool? m_IsServer, m_IsHost, m_IsClient, m_IsOwner, m_IsOwnedByServer, m_IsSpawned;
        ulong? m_Owner;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject { get => m_Obj != null ? m_Obj : (m_Obj = GetComponentInParent<NetworkObject>()); set => m_Obj = value; }
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0UL;
        public ushort NetworkBehaviourId { get; set; }
        // Each role is the value set on this behaviour, else the NetworkManager's.
        public bool IsServer { get => m_IsServer ?? NetworkManager?.IsServer ?? false; set => m_IsServer = value; }
        public bool IsHost { get => m_IsHost ?? NetworkManager?.IsHost ?? false; set => m_IsHost = value; }
        public bool IsClient { get => m_IsClient ?? NetworkManager?.IsClient ?? false; set => m_IsClient = value; }
        public ulong OwnerClientId { get => m_Owner ?? NetworkObject?.OwnerClientId ?? 0UL; set => m_Owner = value; }
        public bool IsOwner { get => m_IsOwner ?? (OwnerClientId == (NetworkManager?.LocalClientId ?? 0UL)); set => m_IsOwner = value; }
        public bool IsOwnedByServer { get => m_IsOwnedByServer ?? OwnerClientId == NetworkManager.ServerClientId; set => m_IsOwnedByServer = value; }
        public bool IsSpawned { get => m_IsSpawned ?? NetworkObject?.IsSpawned ?? false; set => m_IsSpawned = value; }
        public bool IsLocalPlayer { get => NetworkObject != null && NetworkObject.IsLocalPlayer; }
        public bool HasNetworkObject => NetworkObject != null;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnGainedOwnership() { }
        public virtual void OnLostOwnership() { }
        public virtual void OnNetworkObjectParentChanged(NetworkObject parentNetworkObject) { }
        public virtual void OnDestroy() { }
        protected NetworkBehaviour() { }
        public NetworkObject GetNetworkObject(ulong networkId) => NetworkManager?.SpawnManager?.SpawnedObjects.TryGetValue(networkId, out var o) == true ? o : null;
    }

    public class NetworkClient { public ulong ClientId { get; set; } public NetworkObject PlayerObject { get; set; } public List<NetworkObject> OwnedObjects { get; } = new List<NetworkObject>(); }
    public class NetworkSpawnManager
    {
        /// <summary>
        /// Rebuilt on every read from all objects that Object.IsAlive accepts, so it includes
        /// NetworkObjects whose IsSpawned is false, and when several share an id the first is kept.
        /// Unity lists only spawned objects, and here writes to the returned dictionary are lost.
        /// </summary>
        public Dictionary<ulong, NetworkObject> SpawnedObjects
        {
            get
            {
                Object[] all; lock (Object.s_Live) all = Object.s_Live.ToArray();
                return all.OfType<NetworkObject>().Where(o => Object.IsAlive(o)).GroupBy(o => o.NetworkObjectId).ToDictionary(g => g.Key, g => g.First());
            }
        }
        public HashSet<NetworkObject> SpawnedObjectsList => new HashSet<NetworkObject>(SpawnedObjects.Values);
        public NetworkObject GetPlayerNetworkObject(ulong clientId) => SpawnedObjects.Values.FirstOrDefault(o => o.IsPlayerObject && o.OwnerClientId == clientId);
        public NetworkObject GetLocalPlayerObject() => SpawnedObjects.Values.FirstOrDefault(o => o.IsLocalPlayer);
    }
    public class NetworkConfig { public uint ProtocolVersion; public bool ConnectionApproval; public bool EnableSceneManagement = true; public int TickRate = 30; public List<GameObject> Prefabs { get; } = new List<GameObject>(); }
    public class NetworkSceneManager { }
    public class NetworkTimeSystem { }
    /// <summary>
    /// Tick always assumes 30 ticks per second of Time.time, whatever NetworkConfig.TickRate holds,
    /// while Unity uses the configured rate; LocalTime and ServerTime read the same clock.
    /// </summary>
    public struct NetworkTime { public double Time => UnityEngine.Time.timeAsDouble; public float TimeAsFloat => UnityEngine.Time.time; public int Tick => (int)(UnityEngine.Time.time * 30); }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        static NetworkManager s_Singleton;
        public static NetworkManager Singleton { get => s_Singleton != null ? s_Singleton : null; set => s_Singleton = value; }
        public NetworkManager() { if (s_Singleton == null) s_Singleton = this; }
        public bool IsServer { get; set; }
        public bool IsHost { get; set; }
        public bool IsClient { get; set; }
        public bool IsConnectedClient { get; set; }
        public bool IsListening { get; set; }
        public bool IsApproved { get; set; } = true;
        public bool ShutdownInProgress { get; set; }
        public ulong LocalClientId { get; set; }
        public NetworkClient LocalClient => ConnectedClients.TryGetValue(LocalClientId, out var c) ? c : new NetworkClient { ClientId = LocalClientId };
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        public IReadOnlyList<ulong> ConnectedClientsIds => ConnectedClients.Keys.ToList();
        public IReadOnlyList<NetworkClient> ConnectedClientsList => ConnectedClients.Values.ToList();
        public NetworkConfig NetworkConfig { get; set; } = new NetworkConfig();
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();
        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();
        public CustomMessagingManager CustomMessagingManager { get; } = new CustomMessagingManager();
        public NetworkTime LocalTime => new NetworkTime();
        public NetworkTime ServerTime => new NetworkTime();
        public bool RunInBackground { get; set; } = true;
        public GameObject PlayerPrefab { get; set; }
#pragma warning disable CS0067
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action OnServerStarted;
        public event Action<bool> OnServerStopped;
        public event Action<bool> OnClientStopped;
#pragma warning restore CS0067
        public bool StartHost() { IsServer = IsHost = IsClient = IsListening = IsConnectedClient = true; LocalClientId = ServerClientId; ConnectedClients[LocalClientId] = new NetworkClient { ClientId = LocalClientId }; OnServerStarted?.Invoke(); OnClientConnectedCallback?.Invoke(LocalClientId); return true; }
        public bool StartServer() { IsServer = IsListening = true; OnServerStarted?.Invoke(); return true; }
        /// <summary>
        /// Raises no OnClientConnectedCallback, unlike a Unity client once it connects.
        /// </summary>
        public bool StartClient() { IsClient = IsListening = IsConnectedClient = true; return true; }
        /// <summary>
        /// Clears roles and clients at once, without raising OnServerStopped or OnClientStopped,
        /// which Unity raises when shutdown completes.
        /// </summary>
        public void Shutdown(bool discardMessageQueue = false) { IsServer = IsHost = IsClient = IsListening = IsConnectedClient = false; ConnectedClients.Clear(); }
        public void DisconnectClient(ulong clientId) { if (ConnectedClients.Remove(clientId)) OnClientDisconnectCallback?.Invoke(clientId); }
        /// <summary>Stand-in: adds a connected client and raises OnClientConnectedCallback.</summary>
        public void AddClient(ulong clientId) { ConnectedClients[clientId] = new NetworkClient { ClientId = clientId }; OnClientConnectedCallback?.Invoke(clientId); }
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
        public delegate void UnnamedMessageDelegate(ulong clientId, FastBufferReader reader);
        readonly Dictionary<string, HandleNamedMessageDelegate> m_Handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        /// <summary>Stand-in: every named message sent, oldest first (name, target, payload).</summary>
        public readonly List<(string name, ulong target, byte[] payload, NetworkDelivery delivery)> Sent = new List<(string, ulong, byte[], NetworkDelivery)>();
        public const ulong AllClients = ulong.MaxValue;
#pragma warning disable CS0067
        public event UnnamedMessageDelegate OnUnnamedMessage;
#pragma warning restore CS0067
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => m_Handlers[name] = callback;
        public void UnregisterNamedMessageHandler(string name) => m_Handlers.Remove(name);
        public bool HasHandler(string name) => m_Handlers.ContainsKey(name);
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            var bytes = messageStream.ToArray();
            Sent.Add((messageName, clientId, bytes, networkDelivery));
            var local = NetworkManager.Singleton?.LocalClientId ?? 0UL;
            if (clientId == local) Deliver(messageName, local, bytes);
        }
        public void SendNamedMessage(string messageName, IReadOnlyList<ulong> clientIds, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        { foreach (var id in clientIds) SendNamedMessage(messageName, id, messageStream, networkDelivery); }
        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            var bytes = messageStream.ToArray();
            Sent.Add((messageName, AllClients, bytes, networkDelivery));
            Deliver(messageName, NetworkManager.Singleton?.LocalClientId ?? 0UL, bytes);
        }
        /// <summary>
        /// Does nothing, and OnUnnamedMessage is never raised, so unnamed messages are neither
        /// recorded in Sent nor delivered.
        /// </summary>
        public void SendUnnamedMessage(ulong clientId, FastBufferWriter messageBuffer, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced) { }
        /// <summary>Stand-in: hands a payload to the handler registered under <paramref name="name"/>, as if it arrived from <paramref name="sender"/>.</summary>
        public bool Deliver(string name, ulong sender, byte[] payload)
        {
            if (!m_Handlers.TryGetValue(name, out var h)) return false;
            using var r = new FastBufferReader(payload, Collections.Allocator.Temp);
            h(sender, r);
            return true;
        }
    }

    public interface INetworkSerializable { void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter; }
    public interface INetworkSerializeByMemcpy { }
    public interface IReaderWriter { bool IsReader { get; } bool IsWriter { get; } }
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        /// <summary>
        /// Fixed to writer mode, with no serialize methods, whereas Unity's reflects whether the
        /// wrapped reader or writer is in use.
        /// </summary>
        public bool IsReader => false;
        public bool IsWriter => true;
    }
    public struct ForceNetworkSerializeByMemcpy { }

    /// <summary>A growable byte buffer with Unity's Write/Read API shape (little-endian, strings UTF-8 or UTF-16).</summary>
    public struct FastBufferWriter : IDisposable
    {
        sealed class Buf { public byte[] data; public int pos, length, max; }
        Buf m_B;
        public FastBufferWriter(int size, Collections.Allocator allocator, int maxSize = -1) { m_B = new Buf { data = new byte[Math.Max(16, size)], max = maxSize < 0 ? Math.Max(size, 0) : maxSize }; m_B.max = maxSize < 0 ? size : maxSize; }
        public bool IsInitialized => m_B != null;
        public int Position => m_B.pos;
        public int Length => m_B.length;
        public int Capacity => m_B.data.Length;
        public int MaxCapacity => m_B.max;
        public void Seek(int position) { m_B.pos = position; if (m_B.pos > m_B.length) m_B.length = m_B.pos; }
        public void Truncate(int position = -1) { m_B.length = position < 0 ? m_B.pos : position; if (m_B.pos > m_B.length) m_B.pos = m_B.length; }
        public bool TryBeginWrite(int bytes) => m_B.pos + bytes <= Math.Max(m_B.max, m_B.data.Length);
        public bool TryBeginWriteValue<T>(in T value) where T : unmanaged => TryBeginWrite(System.Runtime.InteropServices.Marshal.SizeOf<T>());
        void Ensure(int bytes)
        {
            int need = m_B.pos + bytes;
            if (m_B.max > 0 && need > Math.Max(m_B.max, m_B.data.Length)) throw new OverflowException("Writing past the end of the buffer");
            if (need > m_B.data.Length) Array.Resize(ref m_B.data, Math.Max(need, m_B.data.Length * 2));
        }
        public void WriteBytes(byte[] value, int size = -1, int offset = 0) { if (size < 0) size = value.Length - offset; Ensure(size); Array.Copy(value, offset, m_B.data, m_B.pos, size); m_B.pos += size; if (m_B.pos > m_B.length) m_B.length = m_B.pos; }
        public void WriteBytesSafe(byte[] value, int size = -1, int offset = 0) => WriteBytes(value, size, offset);
        public void WriteByte(byte value) => WriteBytes(new[] { value });
        public void WriteByteSafe(byte value) => WriteByte(value);
        unsafe void WriteRaw<T>(T value) where T : unmanaged { var b = new byte[sizeof(T)]; fixed (byte* p = b) *(T*)p = value; WriteBytes(b); }
        /// <summary>
        /// Plain and Safe variants run the same bounds check here, whereas Unity's unchecked
        /// WriteValue expects TryBeginWrite beforehand and only the Safe ones check.
        /// </summary>
        public void WriteValue<T>(in T value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged => WriteRaw(value);
        public void WriteValueSafe<T>(in T value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged => WriteRaw(value);
        public void WriteValue<T>(T[] value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged { WriteRaw(value.Length); foreach (var v in value) WriteRaw(v); }
        public void WriteValueSafe<T>(T[] value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged => WriteValue(value);
        public void WriteValue(string s, bool oneByteChars = false) { WriteRaw((uint)(s?.Length ?? 0)); foreach (var c in s ?? "") { if (oneByteChars) WriteByte((byte)c); else WriteRaw(c); } }
        public void WriteValueSafe(string s, bool oneByteChars = false) => WriteValue(s, oneByteChars);
        public void WriteValue(in Vector3 v) { WriteRaw(v.x); WriteRaw(v.y); WriteRaw(v.z); }
        public void WriteValueSafe(in Vector3 v) => WriteValue(v);
        public void WriteValue(in Vector2 v) { WriteRaw(v.x); WriteRaw(v.y); }
        public void WriteValueSafe(in Vector2 v) => WriteValue(v);
        public void WriteValue(in Quaternion v) { WriteRaw(v.x); WriteRaw(v.y); WriteRaw(v.z); WriteRaw(v.w); }
        public void WriteValueSafe(in Quaternion v) => WriteValue(v);
        public void WriteValue(in Color v) { WriteRaw(v.r); WriteRaw(v.g); WriteRaw(v.b); WriteRaw(v.a); }
        public void WriteValueSafe(in Color v) => WriteValue(v);
        /// <summary>
        /// Writes nothing and never calls NetworkSerialize, while Unity serializes the value into
        /// the buffer.
        /// </summary>
        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable { }
        public byte[] ToArray() { var r = new byte[m_B.length]; Array.Copy(m_B.data, r, m_B.length); return r; }
        public void Dispose() { }
        public static int GetWriteSize(string s, bool oneByteChars = false) => 4 + (s?.Length ?? 0) * (oneByteChars ? 1 : 2);
        public static int GetWriteSize<T>() where T : unmanaged => System.Runtime.InteropServices.Marshal.SizeOf<T>();
    }

    public struct FastBufferReader : IDisposable
    {
        sealed class Buf { public byte[] data; public int pos; }
        Buf m_B;
        public FastBufferReader(byte[] buffer, Collections.Allocator allocator, int length = -1, int offset = 0)
        { var d = new byte[length < 0 ? buffer.Length - offset : length]; Array.Copy(buffer, offset, d, 0, d.Length); m_B = new Buf { data = d }; }
        public FastBufferReader(FastBufferWriter writer, Collections.Allocator allocator, int length = -1, int offset = 0) : this(writer.ToArray(), allocator, length, offset) { }
        public bool IsInitialized => m_B != null;
        public int Position => m_B.pos;
        public int Length => m_B.data.Length;
        public void Seek(int position) => m_B.pos = Math.Min(position, m_B.data.Length);
        public bool TryBeginRead(int bytes) => m_B.pos + bytes <= m_B.data.Length;
        public bool TryBeginReadValue<T>(in T value) where T : unmanaged => TryBeginRead(System.Runtime.InteropServices.Marshal.SizeOf<T>());
        void Need(int n) { if (m_B.pos + n > m_B.data.Length) throw new OverflowException("Reading past the end of the buffer"); }
        unsafe T ReadRaw<T>() where T : unmanaged { Need(sizeof(T)); T v; fixed (byte* p = &m_B.data[m_B.pos]) v = *(T*)p; m_B.pos += sizeof(T); return v; }
        public void ReadBytes(ref byte[] value, int size, int offset = 0) { Need(size); if (value == null || value.Length < offset + size) Array.Resize(ref value, offset + size); Array.Copy(m_B.data, m_B.pos, value, offset, size); m_B.pos += size; }
        public void ReadBytesSafe(ref byte[] value, int size, int offset = 0) => ReadBytes(ref value, size, offset);
        public void ReadByte(out byte value) { value = ReadRaw<byte>(); }
        public void ReadByteSafe(out byte value) => ReadByte(out value);
        public void ReadValue<T>(out T value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged { value = ReadRaw<T>(); }
        public void ReadValueSafe<T>(out T value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged { value = ReadRaw<T>(); }
        public void ReadValue<T>(out T[] value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged { int n = ReadRaw<int>(); value = new T[n]; for (int i = 0; i < n; i++) value[i] = ReadRaw<T>(); }
        public void ReadValueSafe<T>(out T[] value, ForceNetworkSerializeByMemcpy unused = default) where T : unmanaged => ReadValue(out value);
        public void ReadValue(out string s, bool oneByteChars = false) { uint n = ReadRaw<uint>(); var sb = new StringBuilder((int)Math.Min(n, 1 << 20)); for (uint i = 0; i < n; i++) sb.Append(oneByteChars ? (char)ReadRaw<byte>() : ReadRaw<char>()); s = sb.ToString(); }
        public void ReadValueSafe(out string s, bool oneByteChars = false) => ReadValue(out s, oneByteChars);
        public void ReadValue(out Vector3 v) { v = new Vector3(ReadRaw<float>(), ReadRaw<float>(), ReadRaw<float>()); }
        public void ReadValueSafe(out Vector3 v) => ReadValue(out v);
        public void ReadValue(out Vector2 v) { v = new Vector2(ReadRaw<float>(), ReadRaw<float>()); }
        public void ReadValueSafe(out Vector2 v) => ReadValue(out v);
        public void ReadValue(out Quaternion v) { v = new Quaternion(ReadRaw<float>(), ReadRaw<float>(), ReadRaw<float>(), ReadRaw<float>()); }
        public void ReadValueSafe(out Quaternion v) => ReadValue(out v);
        public void ReadValue(out Color v) { v = new Color(ReadRaw<float>(), ReadRaw<float>(), ReadRaw<float>(), ReadRaw<float>()); }
        public void ReadValueSafe(out Color v) => ReadValue(out v);
        public byte[] ToArray() => (byte[])m_B.data.Clone();
        public void Dispose() { }
    }

    public enum NetworkVariableReadPermission { Everyone = 0, Owner = 1 }
    public enum NetworkVariableWritePermission { Server = 0, Owner = 1 }
    /// <summary>
    /// IsDirty always gives false and SetDirty is ignored, whereas Unity uses them to mark
    /// variables for sending.
    /// </summary>
    public abstract class NetworkVariableBase : IDisposable { public string Name { get; internal set; } public virtual void Dispose() { } public bool IsDirty() => false; public void SetDirty(bool d) { } }
    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T m_Value;
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) { m_Value = value; }
        /// <summary>
        /// Any caller may set Value: no write permission is checked and nothing goes to other
        /// peers, while Unity rejects writes without permission and replicates changes.
        /// </summary>
        public virtual T Value { get => m_Value; set { if (EqualityComparer<T>.Default.Equals(m_Value, value)) return; var old = m_Value; m_Value = value; OnValueChanged?.Invoke(old, value); } }
    }
    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId { get; set; }
        /// <summary>
        /// A null object gives id 0 here, while Unity's constructor throws for a null or unspawned
        /// object.
        /// </summary>
        public NetworkObjectReference(NetworkObject o) { NetworkObjectId = o != null ? o.NetworkObjectId : 0; }
        public NetworkObjectReference(GameObject g) : this(g != null ? g.GetComponent<NetworkObject>() : null) { }
        public bool TryGet(out NetworkObject o, NetworkManager nm = null) { var id = NetworkObjectId; o = (nm ?? NetworkManager.Singleton)?.SpawnManager.SpawnedObjects.TryGetValue(id, out var x) == true ? x : null; return o != null; }
        public static implicit operator NetworkObjectReference(NetworkObject o) => new NetworkObjectReference(o);
        public static implicit operator NetworkObjectReference(GameObject g) => new NetworkObjectReference(g);
        public static implicit operator NetworkObject(NetworkObjectReference r) { r.TryGet(out var o); return o; }
        public static implicit operator GameObject(NetworkObjectReference r) { r.TryGet(out var o); return o != null ? o.gameObject : null; }
    }
    public class NetworkTransform : NetworkBehaviour { public bool InLocalSpace { get; set; } public void Teleport(Vector3 p, Quaternion r, Vector3 s) { transform.position = p; transform.rotation = r; transform.localScale = s; } }
    public class NetworkAnimator : NetworkBehaviour { }
    public class NetworkRigidbody : NetworkBehaviour { }
    public class NetworkLog { public static void LogInfo(string m) => Debug.Log(m); public static void LogWarning(string m) => Debug.LogWarning(m); public static void LogError(string m) => Debug.LogError(m); }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4, AudioKernel = 5 }
}
