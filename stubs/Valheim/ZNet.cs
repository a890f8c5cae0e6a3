// Stand-in for the game's network layer on a single machine that owns everything: ZDO values,
// ZNetView with its RPCs, ZNet's game clock, and ZNetScene and ObjectDB holding the prefabs.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps ZDO values in one dictionary, read back only as the type they were stored with, else the
/// default. ZNetView always owns its object. InvokeRPC calls a registered handler locally with
/// sender 1 and drops the parameters, where the game routes RPCs through the network.
/// </summary>
public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public float GetFloat(string name, float defaultValue = 0f) { return Get(name, defaultValue); }
    public long GetLong(string name, long defaultValue = 0L) { return Get(name, defaultValue); }
    public bool GetBool(string name, bool defaultValue = false) { return Get(name, defaultValue); }
    public string GetString(string name, string defaultValue = "") { return Get(name, defaultValue); }
    public byte[] GetByteArray(string name, byte[] defaultValue = null) { return Get(name, defaultValue); }

    public void Set<T>(string name, T value)
    {
        m_values[name] = value;
    }

    private T Get<T>(string name, T defaultValue)
    {
        return m_values.TryGetValue(name, out object v) && v is T t ? t : defaultValue;
    }
}

public class ZNetView : MonoBehaviour
{
    private readonly Dictionary<string, Action<long>> m_rpcs = new Dictionary<string, Action<long>>();
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
    }

    public ZDO GetZDO() { return m_zdo; }
    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return true; }

    public void Register(string name, Action<long> f)
    {
        m_rpcs[name] = f;
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_rpcs.TryGetValue(method, out Action<long> f))
            f(ZNet.instance.GetUID());
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public double m_netTime;

    private void Awake() { instance = this; }
    private void Update() { m_netTime += Time.deltaTime; }

    public DateTime GetTime() { return new DateTime(2026, 1, 1).AddSeconds(m_netTime); }
    public long GetUID() { return 1L; }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetPrefab(string name) { return m_prefabs.Find(p => p.name == name); }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) { return m_items.Find(p => p.name == name); }
}
