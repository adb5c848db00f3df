// Stand-in for the game's world and interface (Valheim): weather and wind (EnvMan), the sea level
// (ZoneSystem, Floating), biomes (WorldGenerator, Heightmap), the mist and its demister checks
// (ParticleMist), shader values (MaterialMan), the ship HUD (Hud), localization with $tokens and
// $KEY_ names, the windows that take the keys, the name filter and prefab names.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    // Clear, Cold, Freezing or Wet.
    public string m_currentEnv = "Clear";
    public Vector3 m_windDir = Vector3.forward;
    public float m_windIntensity;

    private void Awake() => instance = this;

    public Vector3 GetWindDir() => m_windDir;
    public float GetWindIntensity() => m_windIntensity;
    public void SetForceEnvironment(string env) => m_currentEnv = env;

    public void SetWind(Vector3 direction, float intensity)
    {
        m_windDir = direction.normalized;
        m_windIntensity = Mathf.Clamp01(intensity);
    }

    public static bool IsFreezing() => instance != null && instance.m_currentEnv == "Freezing";
    public static bool IsCold() => instance != null && (instance.m_currentEnv == "Cold" || instance.m_currentEnv == "Freezing");
    public static bool IsWet() => instance != null && instance.m_currentEnv == "Wet";
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;

    private void Awake() => instance = this;
}

public class WaterVolume : MonoBehaviour { }

public static class Floating
{
    // A flat sea everywhere.
    public static float GetWaterLevel(Vector3 p, ref WaterVolume previousAndOut) =>
        ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;
}

public static class Heightmap
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    // The Ashlands lie beyond z 1000, the Meadows everywhere else.
    public Heightmap.Biome GetBiome(Vector3 point) => point.z > 1000f ? Heightmap.Biome.AshLands : Heightmap.Biome.Meadows;
}

// The mist: particles that fade where a demister stands.
public class ParticleMist : MonoBehaviour
{
    public static ParticleMist instance;
    public List<Transform> m_demisters = new List<Transform>();
    public float m_demisterRadius = 6f;
    private ParticleSystem m_ps;

    private void Awake()
    {
        instance = this;
        m_ps = GetComponentInChildren<ParticleSystem>(true);
    }

    // Spreads mist around a point, leaving out what a demister already clears.
    public void Spawn(Vector3 center, float radius, int count)
    {
        var particles = new ParticleSystem.Particle[m_ps.particleCount + count];
        int alive = m_ps.GetParticles(particles);
        var random = new System.Random(count);
        for (int i = 0; i < count; i++)
        {
            var p = center + new Vector3((float)(random.NextDouble() * 2 - 1) * radius, (float)(random.NextDouble() * 2 - 1) * 4f, (float)(random.NextDouble() * 2 - 1) * radius);
            if (IsInsideOtherDemister(p, 0f)) continue;
            particles[alive++] = new ParticleSystem.Particle { position = p, remainingLifetime = 60f };
        }
        m_ps.SetParticles(particles, alive);
    }

    public int CountNear(Vector3 center, float radius)
    {
        var particles = new ParticleSystem.Particle[m_ps.particleCount];
        int count = m_ps.GetParticles(particles), near = 0;
        for (int i = 0; i < count; i++)
            if ((particles[i].position - center).sqrMagnitude < radius * radius) near++;
        return near;
    }

    private void Update()
    {
        var particles = new ParticleSystem.Particle[m_ps.particleCount];
        int count = m_ps.GetParticles(particles), kept = 0;
        for (int i = 0; i < count; i++)
            if (!InsideDemister(particles[i].position)) particles[kept++] = particles[i];
        if (kept < count) m_ps.SetParticles(particles, kept);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsInsideOtherDemister(Vector3 p, float radius) =>
        m_demisters.Exists(d => d != null && (d.position - p).magnitude < m_demisterRadius + radius);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool InsideDemister(Vector3 p) => IsInsideOtherDemister(p, 0f);
}

public class MaterialMan : MonoBehaviour
{
    public static MaterialMan instance;
    private readonly Dictionary<(GameObject, int), float> _values = new Dictionary<(GameObject, int), float>();

    private void Awake() => instance = this;

    /// <summary>
    /// This stub only stores the value in a dictionary for GetValue and ignores
    /// updateOnlyIfChanged. In Valheim, MaterialMan applies the value to the object's renderers for
    /// their shaders.
    /// </summary>
    public void SetValue(GameObject go, int nameID, float value, bool updateOnlyIfChanged = false) => _values[(go, nameID)] = value;
    public float GetValue(GameObject go, int nameID) => _values.TryGetValue((go, nameID), out float v) ? v : 0f;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_shipHudRoot;
    public GameObject m_rudderBackward;
    public GameObject m_rudderStop;
    public GameObject m_rudderSlow;
    public GameObject m_rudderForward;
    public GameObject m_rudderFastForward;
    public bool m_userHidden;

    private void Awake() => instance = this;

    public static bool IsUserHidden() => instance != null && instance.m_userHidden;

    private void Update() => UpdateShipHud(Player.m_localPlayer, Time.deltaTime);

    // The marker of the speed setting shows while the player steers a ship.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateShipHud(Player player, float dt)
    {
        // Only the root and the five speed markers are switched here. The game's ship HUD also
        // updates its wind and rudder indicators, which this stub leaves out.
        Ship ship = player != null ? player.GetControlledShip() : null;
        m_shipHudRoot.SetActive(ship != null);
        if (ship == null) return;
        Ship.Speed speed = ship.GetSpeedSetting();
        m_rudderBackward.SetActive(speed == Ship.Speed.Back);
        m_rudderStop.SetActive(speed == Ship.Speed.Stop);
        m_rudderSlow.SetActive(speed == Ship.Speed.Slow);
        m_rudderForward.SetActive(speed == Ship.Speed.Half);
        m_rudderFastForward.SetActive(speed == Ship.Speed.Full);
    }
}

public class Localization
{
    private static Localization _instance;
    private static readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();
    private static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
    {
        ["Use"] = "E", ["AltPlace"] = "Shift", ["Jump"] = "Space", ["Crouch"] = "Ctrl",
        ["Forward"] = "W", ["Backward"] = "S", ["Left"] = "A", ["Right"] = "D"
    };
    private static readonly Regex Token = new Regex(@"\$(\w+)");

    public static Localization instance => _instance ??= new Localization();

    public string m_language = "English";

    private Localization()
    {
        AddWords("English", new Dictionary<string, string>
        {
            ["piece_toofar"] = "Too far", ["piece_use"] = "Use", ["piece_shipcontrols"] = "Helm"
        });
    }


    public void AddWords(string language, Dictionary<string, string> words)
    {
        if (!Languages.TryGetValue(language, out var table)) Languages[language] = table = new Dictionary<string, string>();
        foreach (var pair in words) table[pair.Key] = pair.Value;
    }

    // Each $token becomes its text in the chosen language; $KEY_ names become the bound keys.
    public string Localize(string text) => Token.Replace(text ?? "", match =>
    {
        string word = match.Groups[1].Value;
        if (word.StartsWith("KEY_")) return Keys.TryGetValue(word.Substring(4), out string key) ? key : word.Substring(4);
        return Languages.TryGetValue(m_language, out var table) && table.TryGetValue(word, out string found) ? found : match.Value;
    });
}

public static class Console
{
    internal static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public static class Menu
{
    internal static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public static class InventoryGui
{
    internal static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    internal bool m_focus;
    public bool HasFocus() => m_focus;
}

public enum UGCType { CharacterName, Text }

public static class CensorShittyWords
{
    // Words the server bans are starred out; none are banned here.
    public static readonly HashSet<string> m_bannedWords = new HashSet<string>();

    public static string FilterUGC(string text, UGCType type, long playerId)
    {
        foreach (string word in m_bannedWords) text = text.Replace(word, new string('*', word.Length));
        return text;
    }
}

public static class Utils
{
    // The prefab's name without "(Clone)".
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }
}
