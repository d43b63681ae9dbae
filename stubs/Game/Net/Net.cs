// Stand-in for the game's networking: ZDO key/value objects, ZDOMan, ZNetView, ZNet (a single-player server), routed RPCs, ZPackage.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Every networked object lives in memory on one peer with a fixed session id. Each ZDO made here
/// is therefore owned by this peer, and a routed RPC to this peer or to everybody runs its handler
/// at once, with the arguments passed directly.
/// </summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID { get; }
    public uint ID { get; }
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool IsNone() => UserID == 0L && ID == 0u;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID o && Equals(o);
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>A networked object's data: values by key, owner, prefab hash and position.</summary>
public class ZDO
{
    public ZDOID m_uid;
    internal ZNetView m_view;
    internal bool m_valid = true;
    readonly Dictionary<string, object> m_data = new Dictionary<string, object>();
    Vector3 m_position;
    int m_prefab;
    long m_owner;

    public ZDO(ZDOID uid, Vector3 position) { m_uid = uid; m_position = position; m_owner = ZDOMan.GetSessionID(); }

    public bool IsValid() => m_valid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    // The live object's position while its view exists (the game syncs it), else the last one known.
    public Vector3 GetPosition() { if (m_view != null) m_position = m_view.transform.position; return m_position; }
    public void SetPosition(Vector3 pos) => m_position = pos;

    T Get<T>(string name, T defaultValue) => m_data.TryGetValue(name, out var v) && v is T t ? t : defaultValue;
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetInt(name, defaultValue ? 1 : 0) != 0;
    public Vector3 GetVec3(string name, Vector3 defaultValue) => Get(name, defaultValue);

    public void Set(string name, int value, bool okForNotOwner = false) => m_data[name] = value;
    public void Set(string name, float value) => m_data[name] = value;
    public void Set(string name, long value) => m_data[name] = value;
    public void Set(string name, string value) => m_data[name] = value;
    public void Set(string name, bool value) => m_data[name] = value ? 1 : 0;
    public void Set(string name, Vector3 value) => m_data[name] = value;
}

public class ZDOMan
{
    public static ZDOMan instance;
    /// <summary>
    /// Fixed at 1 for every run, where the game generates a new session id each session; ownership
    /// checks compare against this value.
    /// </summary>
    static long s_sessionID = 1L;
    readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    uint m_nextUid = 1;

    public ZDOMan() => instance = this;
    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(s_sessionID, m_nextUid++), position);
        zdo.SetPrefab(prefabHash);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => !id.IsNone() && m_objectsByID.TryGetValue(id, out var z) ? z : null;

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null) return;
        zdo.m_valid = false;
        m_objectsByID.Remove(zdo.m_uid);
    }

    /// <summary>Adds every ZDO of that prefab; one pass covers the whole (single-player) world, so it is done at once.</summary>
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        if (index == 0)
        {
            int hash = prefab.GetStableHashCode();
            foreach (var z in m_objectsByID.Values) if (z.GetPrefab() == hash) zdos.Add(z);
        }
        index = 1;
        return true;
    }
}

/// <summary>Gives its object a ZDO in Awake (unless m_forceDisableInit) and registers it with the ZNetScene.</summary>
public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    internal ZDO m_zdo;

    void Awake()
    {
        m_zdo = null;
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        m_zdo.m_view = this;
        if (ZNetScene.instance != null) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
}

public class ZNetPeer
{
    public long m_uid;
    public ZDOID m_characterID;
    public Vector3 m_refPos;
    public string m_playerName = "";
}

/// <summary>A single-player world: this peer is the server and has no remote peers.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    /// <summary>
    /// A fixed id on every run, where the game takes it from the world it loads.
    /// </summary>
    public long m_worldUID = 20240601L;
    readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    void Awake() => instance = this;
    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public long GetWorldUID() => m_worldUID;
    /// <summary>
    /// Counts from zero with this process's frame time, where the game's network time carries on
    /// from the world save.
    /// </summary>
    public double GetTimeSeconds() => Time.timeAsDouble;
    public List<ZNetPeer> GetPeers() => m_peers;
}

/// <summary>RPCs by name. A call to everybody or to this peer runs the handler here, sender = this peer.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;
    readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    public ZRoutedRpc(bool server) => instance = this;
    public long GetServerPeerID() => ZDOMan.GetSessionID();

    // A package travels as bytes, so the receiver reads a copy from its start.
    static T Arg<T>(object[] a, int i) => a[i] is ZPackage p ? (T)(object)new ZPackage(p.GetArray()) : (T)a[i];
    public void Register(string name, Action<long> f) => m_functions[name] = (s, a) => f(s);
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (s, a) => f(s, Arg<T>(a, 0));
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = (s, a) => f(s, Arg<T>(a, 0), Arg<U>(a, 1));
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = (s, a) => f(s, Arg<T>(a, 0), Arg<U>(a, 1), Arg<V>(a, 2));

    /// <summary>To the server, which is this peer.</summary>
    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(GetServerPeerID(), methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        long me = ZDOMan.GetSessionID();
        if (targetPeerID != Everybody && targetPeerID != me) return; // no such peer in a single-player world
        if (m_functions.TryGetValue(methodName, out var f)) f(me, parameters ?? new object[0]);
    }
}

public class ZPackage
{
    readonly MemoryStream m_stream = new MemoryStream();
    readonly BinaryWriter m_writer;
    readonly BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(byte[] data) : this() { m_writer.Write(data); m_writer.Flush(); m_stream.Position = 0; }

    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadFloat() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());

    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
}

namespace Splatform
{
    public readonly struct PlatformUserID
    {
        public readonly string m_userID;
        public PlatformUserID(string userID) => m_userID = userID;
        public override string ToString() => m_userID ?? "";
    }
}
