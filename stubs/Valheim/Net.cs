// Stand-in for the game's network: this process is the one peer, a server or a client as the
// stand-in's setting says, and owns every object it creates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// The stand-in's setting: true plays a server, false a client.
    public bool m_isServer = true;

    private void Awake()
    {
        instance = this;
    }

    public bool IsServer() => m_isServer;

    /// This process plays with a player and graphics, never as a dedicated server.
    public bool IsDedicated() => false;
}

public struct ZDOID
{
    public uint id;
}

/// An object's networked data: values by the stable hash of their names.
public class ZDO
{
    public ZDOID m_uid;
    public ZDOMan m_zdoMan;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public bool GetBool(int hash, bool defaultValue = false) => m_values.TryGetValue(hash, out object value) ? (bool)value : defaultValue;

    public float GetFloat(int hash, float defaultValue = 0f) => m_values.TryGetValue(hash, out object value) ? (float)value : defaultValue;

    public void Set(int hash, bool value) => m_values[hash] = value;

    public void Set(int hash, float value) => m_values[hash] = value;
}

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();

    private uint m_nextID;

    public ZDO CreateNewZDO() => new ZDO { m_uid = new ZDOID { id = ++m_nextID }, m_zdoMan = this };

    /// Sends the object's data to a peer at once. This process is the only peer, and it
    /// already holds the data.
    public void ForceSendZDO(long peerID, ZDOID id)
    {
    }
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    /// The saved data that the next object to wake loads; a new object gets new data.
    public static ZDO m_initZDO;

    public ZDO m_zdo;
    private Dictionary<string, Delegate> m_functions;

    private void Awake()
    {
        m_zdo = m_initZDO ?? ZDOMan.instance.CreateNewZDO();
        m_initZDO = null;
        m_functions = new Dictionary<string, Delegate>();
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null;

    /// This peer owns what it creates.
    public bool IsOwner() => IsValid();

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    /// A call to the owner, which is this peer.
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    /// A call to a peer or to everybody runs the handler here, if one is registered.
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Delegate f))
        {
            f.DynamicInvoke(new object[] { 0L }.Concat(parameters).ToArray());
        }
    }
}

/// Calls by name between peers. A call to the owner or to everybody runs the handler here.
public class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Action<long>> m_functions = new Dictionary<string, Action<long>>();

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void InvokeRoutedRPC(long targetPeerID, string methodName) => m_functions[methodName](0L);
}

/// The prefabs by name, kept under an inactive holder so that only their copies wake.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}
