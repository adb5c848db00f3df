// Stand-in for the game's network objects (Valheim): the peers (ZNet, ZDOMan), synced objects
// (ZDO: typed values by key hash, an owner peer), net views with RPCs by name, the net scene that
// places prefabs with a new ZDO, the stable string hash and the key and button input (ZInput).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a over the characters: the same number for the same text on every run and machine.
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_creatorName = "creatorName".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
}

public class ZNet
{
    public static ZNet instance;
    // The plugins the server runs, by GUID.
    public readonly HashSet<string> m_serverPlugins = new HashSet<string>();
}

public static class ZDOMan
{
    // This peer; another peer is any other number.
    public const long LocalPeer = 1L;
    public static long GetSessionID() => LocalPeer;
}

public class ZDO
{
    private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> _longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> _strings = new Dictionary<int, string>();
    private readonly Dictionary<int, Vector3> _vectors = new Dictionary<int, Vector3>();
    private long _owner;

    public ZDO(long owner)
    {
        _owner = owner;
    }

    public long GetOwner() => _owner;
    public void SetOwner(long owner) => _owner = owner;
    public bool IsOwner() => _owner == ZDOMan.GetSessionID();
    public void Set(int name, float value) => _floats[name] = value;
    public void Set(int name, int value) => _ints[name] = value;
    public void Set(int name, bool value) => _ints[name] = value ? 1 : 0;
    public void Set(int name, long value) => _longs[name] = value;
    public void Set(int name, string value) => _strings[name] = value ?? "";
    public void Set(int name, Vector3 value) => _vectors[name] = value;
    public float GetFloat(int name, float defaultValue = 0f) => _floats.TryGetValue(name, out float v) ? v : defaultValue;
    public int GetInt(int name, int defaultValue = 0) => _ints.TryGetValue(name, out int v) ? v : defaultValue;
    public bool GetBool(int name, bool defaultValue = false) => _ints.TryGetValue(name, out int v) ? v != 0 : defaultValue;
    public long GetLong(int name, long defaultValue = 0L) => _longs.TryGetValue(name, out long v) ? v : defaultValue;
    public string GetString(int name, string defaultValue = "") => _strings.TryGetValue(name, out string v) ? v : defaultValue;
    public Vector3 GetVec3(int name, Vector3 defaultValue) => _vectors.TryGetValue(name, out Vector3 v) ? v : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    public static readonly long Everybody = 0L;
    // Set while a placement ghost is made: its view gets no ZDO, so its parts stay idle.
    public static bool m_forceDisableInit;
    private readonly Dictionary<string, Delegate> _functions = new Dictionary<string, Delegate>();
    private ZDO _zdo;

    private void Awake()
    {
        if (m_forceDisableInit || ZNetScene.instance == null) return;
        _zdo = new ZDO(ZDOMan.GetSessionID());
        ZNetScene.instance.m_instances[_zdo] = this;
    }

    private void OnDestroy()
    {
        if (_zdo != null) ZNetScene.instance?.m_instances.Remove(_zdo);
    }

    public ZDO GetZDO() => _zdo;
    public bool IsValid() => _zdo != null;
    public bool IsOwner() => _zdo != null && _zdo.IsOwner();
    public void Register(string name, Action<long> function) => _functions[name] = function;
    public void Register<T>(string name, Action<long, T> function) => _functions[name] = function;
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(_zdo.GetOwner(), method, parameters);

    // Delivered at once when this peer is the target (the owner, or everybody); a call to
    // another peer leaves this machine.
    public void InvokeRPC(long targetPeerID, string method, params object[] parameters)
    {
        if (targetPeerID != Everybody && targetPeerID != ZDOMan.GetSessionID())
        {
            System.Console.WriteLine("(rpc " + method + " sent to peer " + targetPeerID + ")");
            return;
        }
        if (!_functions.TryGetValue(method, out Delegate function)) return;
        var arguments = new object[parameters.Length + 1];
        arguments[0] = ZDOMan.GetSessionID();
        parameters.CopyTo(arguments, 1);
        function.DynamicInvoke(arguments);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    internal readonly Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p != null && p.name == name);

    public IEnumerable<ZNetView> Instances => m_instances.Values;

    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

// The game's input: held buttons and keys pressed this frame, set by the host.
public static class ZInput
{
    private static readonly HashSet<string> Held = new HashSet<string>();
    private static readonly HashSet<string> Pressed = new HashSet<string>();
    private static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

    public static void SetButton(string name, bool held)
    {
        if (held) Held.Add(name);
        else Held.Remove(name);
    }

    public static void PressButton(string name) => Pressed.Add(name);
    public static void PressKey(KeyCode key) => KeysDown.Add(key);
    public static bool GetButton(string name) => Held.Contains(name) || Pressed.Contains(name);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => KeysDown.Contains(key);

    internal static void EndFrame()
    {
        Pressed.Clear();
        KeysDown.Clear();
    }
}
