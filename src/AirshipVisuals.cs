/*
 * Each frame turns the airship's synced state into flame, propeller, rudder and sound on every
 * client. The owner reads burner power straight from AirshipPhysics, while other clients read it
 * from the ZDO under BurnerKey. That power drives the flame size, flame light and burner loop.
 * Propeller spin follows the ship's speed setting and fuel level, the engine sound follows
 * propeller spin, and wind follows horizontal speed. Update then runs the tank warning,
 * searchlight, cargo hold and Ashlands steps; the Ashlands step runs once a second and also swaps
 * the envelope material for paint and glaze.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace VikingBalloon;

// Refreshes visual state from synced data.
internal class AirshipVisuals : MonoBehaviour
{
    private ZNetView _view;
    private Ship _ship;
    private Rigidbody _body;
    /// <summary>
    /// ZDO keys are hashed once from fixed strings; Update reads burner power under BurnerKey only
    /// when this client isn't the owner.
    /// </summary>
    internal static readonly int BurnerKey = "vb_burner".GetStableHashCode();
    internal static readonly int LightKey = "vb_light_mode".GetStableHashCode();
    /// <summary>
    /// Searchlight treats any mode at or above LightOn as lit, and LightFog also registers the ship
    /// with FogBreaker.
    /// </summary>
    internal const int LightOff = 0, LightOn = 1, LightFog = 2;
    internal static readonly int LogoLightKey = "vb_logo_light".GetStableHashCode();
    private AirshipPhysics _physics;
    private bool _flameOn;
    /// <summary>
    /// Starts well in the past so the first lighting after spawn passes the "off for more than one
    /// second" check and plays the ignition bang.
    /// </summary>
    private float _offSince = -10f;
    private Light _flameLight;
    /// <summary>
    /// _flameSizes[i] holds the authored start size of _flameParts[i], so AdjustFlame always scales
    /// from the original and never compounds.
    /// </summary>
    private ParticleSystem[] _flameParts = new ParticleSystem[0];
    private float[] _flameSizes = new float[0];
    /// <summary>
    /// Starts outside the 0–1 range so AdjustFlame's 0.03 change check passes on the first frame.
    /// </summary>
    private float _shownPower = -1f;
    private const float PropellerMaxDegrees = 900f;
    private const float BurnerLoopFrom = 0.35f;  // where the loop starts, 0–1 of the sound
    private float _lightStrength;
    private float _propellerSpeed;
    private const float RudderMaxDegrees = 30f;
    public GameObject m_flame;
    public Transform m_propeller;
    public Transform m_rudder;
    public AudioSource m_burnerSound;
    public AudioClip m_ignitionSound;
    public AudioSource m_engineSound;
    public AudioClip m_engineMotor;
    public AudioClip m_engineHum;
    public AudioSource m_ventSound;
    public AudioSource m_windSound;
    public AudioSource m_hornSound;
    public GameObject m_searchlight;
    public GameObject m_logoLights;
    private bool _clearingFog;
    private bool _wasEmpty = true;
    /// <summary>
    /// Smoothing state owned by VentSound.Loudness, passed by ref each frame.
    /// </summary>
    private float _ventSeen;
    private float _ventPuff;
    /// <summary>
    /// Time before which Horn ignores further presses.
    /// </summary>
    private float _hornBusy;

    /// <summary>
    /// Shared by all airships: one glazed copy per source material, so ships with the same paint
    /// reuse one material.
    /// </summary>
    private static readonly Dictionary<Material, Material> Glazed = new Dictionary<Material, Material>();
    private static readonly int AshGlowId = Shader.PropertyToID("_TakingAshlandsDamage");
    private bool _burning;
    private bool _ceramicShown;
    private string _liveryShown = "";
    private float _nextAshCheck;
    private Material _plainCloth;
    /// <summary>
    /// Direct access to Inventory's private size fields, so CargoHold can enlarge an inventory that
    /// already exists.
    /// </summary>
    private static readonly AccessTools.FieldRef<Inventory, int> InventoryWidth =
        AccessTools.FieldRefAccess<Inventory, int>("m_width");
    private static readonly AccessTools.FieldRef<Inventory, int> InventoryHeight =
        AccessTools.FieldRefAccess<Inventory, int>("m_height");
    internal const int ChestWidth = 2, ChestHeight = 2;
    private const int HoldWidth = 6, HoldHeight = 3;  // the cargo hold upgrade
    private Container _chest;

    private void Awake()
    {
        _view = GetComponent<ZNetView>();
        _ship = GetComponent<Ship>();
        _body = GetComponent<Rigidbody>();
        _physics = GetComponent<AirshipPhysics>();
        // Without a ZDO the component switches itself off before registering the horn RPC, so
        // Update never runs.
        if (_view.GetZDO() == null) { enabled = false; return; }
        _view.Register("VB_Horn", RPC_Horn);

        if (m_flame)
        {
            // Inactive children are included because Update switches m_flame on and off with
            // SetActive.
            _flameParts = m_flame.GetComponentsInChildren<ParticleSystem>(true);
            _flameSizes = new float[_flameParts.Length];
            for (int i = 0; i < _flameParts.Length; i++)
                _flameSizes[i] = _flameParts[i].main.startSizeMultiplier;
            _flameLight = m_flame.GetComponentInChildren<Light>(true);
            if (_flameLight) _lightStrength = _flameLight.intensity;
        }
    }

    /// <summary>
    /// Drops the fog-clearing registration so it doesn't outlive the ship.
    /// </summary>
    private void OnDestroy() => FogBreaker.Remove(transform);

    private void Update()
    {
        if (!_view.IsValid()) return;
        float dt = Time.deltaTime;
        // The owner uses its live value; other clients use the synced one, defaulting to 0 (off)
        // when nothing is stored.
        float power = _physics.IsOwner ? _physics.BurnerPower : _view.GetZDO().GetFloat(BurnerKey, 0f);
        bool burnerOn = power > 0.01f;
        if (burnerOn != _flameOn)
        {
            _flameOn = burnerOn;
            if (m_flame) m_flame.SetActive(burnerOn);
            // Ignition bang only when lit from cold — not every time the engine starts
            if (burnerOn && Time.time - _offSince > 1f && m_ignitionSound && m_burnerSound)
                m_burnerSound.PlayOneShot(m_ignitionSound, 0.6f * BurnerVolume);
            // Example: if the burner goes off at 10.0 s and is relit at 10.5 s, the gap is 0.5 s
            // and no bang plays.
            if (!burnerOn) _offSince = Time.time;
        }

        // Burner volume share: 0.25 at the lowest power and 1 at full; power 0.5 gives 0.625.
        float fade = burnerOn ? 0.25f + 0.75f * power : 0f;
        // Flame scale runs from 0.35 at no power to 1 at full power, and is 0 when off.
        AdjustFlame(burnerOn ? 0.35f + 0.65f * power : 0f);
        Fade(m_burnerSound, 0.7f * fade * BurnerVolume, 3f, dt);
        if (m_burnerSound) m_burnerSound.pitch = 0.85f + 0.15f * power;
        // The start of the sound is an ignition bang, so let the loop start after it
        if (m_burnerSound && m_burnerSound.isPlaying && m_burnerSound.clip &&
            m_burnerSound.time >= m_burnerSound.clip.length - 0.1f)
            m_burnerSound.time = m_burnerSound.clip.length * BurnerLoopFrom;
        Vent(dt);

        // Out of tank, drifts on speed zero like a dead engine
        float propellerTarget = FuelTank.Level(_view) <= 0.001f ? 0f : SpeedShare(_ship.GetSpeedSetting());
        // In stage 4 the spin is scaled by the same ratio as the thrust limit.
        if (FuelTank.Level(_view) > 0.001f && _physics.Stage4)
            propellerTarget *= Rules.Stage4Thrust / Rules.MaxThrust;
        // Spin speed changes by at most 450 degrees per second each second, so going from stop to
        // full (900) takes 2 s; Back gives −300, which spins it in reverse.
        _propellerSpeed = Mathf.MoveTowards(_propellerSpeed, propellerTarget * PropellerMaxDegrees, 450f * dt);
        if (m_propeller)
            m_propeller.Rotate(0f, 0f, _propellerSpeed * dt, Space.Self);

        // Reverse spin counts as engine load too, hence the absolute value.
        if (m_engineSound) Engine(Mathf.Abs(_propellerSpeed) / PropellerMaxDegrees, dt);

        if (m_rudder)
            m_rudder.localRotation = Quaternion.Euler(0f, -_ship.GetRudderValue() * RudderMaxDegrees, 0f);

        Vector3 velocity = _body.linearVelocity;
        float flat = new Vector2(velocity.x, velocity.z).magnitude;
        // Wind is silent up to 2 of horizontal speed and reaches its 0.5 ceiling at 16; at 9 it
        // targets 0.25.
        Fade(m_windSound, Mathf.Clamp01((flat - 2f) / 14f) * 0.5f, 0.5f, dt);
        TankWarning();
        Searchlight();
        CargoHold();
        Ashlands();
    }

    // The ceramic upgrade keeps the fire off the hull
    private void Ashlands()
    {
        // Runs once a second, so the 1% damage below works out to 1% a second.
        if (Time.time < _nextAshCheck) return;
        _nextAshCheck = Time.time + 1f;
        bool ceramic = _physics.Has(Upgrades.Ceramic);
        WearNTear wear = GetComponent<WearNTear>();
        string livery = _physics.Livery;
        // The material is reassigned only when the upgrade or the paint changes, not on every
        // check.
        if (ceramic != _ceramicShown || livery != _liveryShown)
        {
            _ceramicShown = ceramic;
            _liveryShown = livery;
            if (wear != null) wear.m_burnable = !ceramic;
            // The glaze is a layer over the cloth: a painted cloth can be glazed too
            Renderer cloth = transform.Find("Envelope")?.GetComponent<Renderer>();
            if (cloth != null)
            {
                // Captured once, before any painted or glazed material replaces it, so later
                // changes always start from the unpainted cloth.
                if (_plainCloth == null) _plainCloth = cloth.sharedMaterial;
                // Headless servers skip painting and keep the plain cloth.
                Material painted = GUIManager.IsHeadless() ? _plainCloth : Liveries.Cloth(livery, _plainCloth);
                cloth.sharedMaterial = ceramic ? Glaze(painted) : painted;
            }
        }

        // Burning needs no ceramic upgrade, a damage rule above zero and a position in the
        // AshLands biome.
        bool burning = !ceramic && Rules.Damage > 0f && WorldGenerator.instance != null
            && WorldGenerator.instance.GetBiome(transform.position) == Heightmap.Biome.AshLands;
        // Only the owner applies the damage, so it isn't applied once per client; each check takes
        // 1% of m_health.
        if (burning && wear != null && _physics.IsOwner)
            wear.ApplyDamage(wear.m_health * 0.01f, null);  // a percentage a second
        // Effects, glow and the message change only on a change of state, so the message shows
        // once per entry.
        if (burning == _burning) return;
        _burning = burning;
        if (_ship.m_ashdamageEffects != null) _ship.m_ashdamageEffects.SetActive(burning);
        if (MaterialMan.instance != null)
            MaterialMan.instance.SetValue(gameObject, AshGlowId, burning ? 5f : 0f, false);
        Player player = Player.m_localPlayer;
        if (burning && player != null && _ship.IsPlayerInBoat(player))
            player.Message(MessageHud.MessageType.Center, "$vb_burning");
    }

    private static Material Glaze(Material cloth)
    {
        // A cached copy is rebuilt if Unity has destroyed it.
        if (!Glazed.TryGetValue(cloth, out Material glazed) || glazed == null)
        {
            glazed = new Material(cloth) { name = cloth.name + "_Glazed", color = new Color(0.75f, 0.75f, 0.75f) };
            glazed.SetFloat("_Glossiness", 0.5f);
            Glazed[cloth] = glazed;
        }
        return glazed;
    }

    private void CargoHold()
    {
        if (!_physics.Has(Upgrades.Cargo)) return;
        if (_physics.IsOwner && (_physics.UpgradeBits & Upgrades.Cargo) == 0)
            _physics.Install(Upgrades.Cargo);  // old- and creative-built airships

        if (_chest == null) _chest = GetComponentInChildren<Container>();
        Inventory inv = _chest ? _chest.GetInventory() : null;
        // The hold only grows: it returns once the inventory is at least 6×3, and Max keeps any
        // larger size.
        if (inv == null || (inv.GetWidth() >= HoldWidth && inv.GetHeight() >= HoldHeight)) return;
        _chest.m_width = Mathf.Max(_chest.m_width, HoldWidth);
        _chest.m_height = Mathf.Max(_chest.m_height, HoldHeight);
        // The container's fields and the live inventory's fields are set to the same size so they
        // agree.
        InventoryWidth(inv) = _chest.m_width;
        InventoryHeight(inv) = _chest.m_height;
    }

    // Light only when the flame is changing — 60 frames a second adds nothing
    private void AdjustFlame(float factor)
    {
        // Changes under 0.03 are skipped; _shownPower stays at the last applied factor, so slow
        // drift still applies once it adds up.
        if (Mathf.Abs(factor - _shownPower) < 0.03f) return;
        _shownPower = factor;
        for (int i = 0; i < _flameParts.Length; i++)
        {
            ParticleSystem.MainModule main = _flameParts[i].main;
            main.startSizeMultiplier = _flameSizes[i] * factor;
        }
        if (_flameLight) _flameLight.intensity = _lightStrength * factor;
    }

    private void Searchlight()
    {
        // Logo lights simply follow the synced flag, touched only when it differs.
        if (m_logoLights != null && m_logoLights.activeSelf != _physics.LogoLight)
            m_logoLights.SetActive(_physics.LogoLight);
        if (m_searchlight == null) return;
        int mode = _physics.LightMode;
        bool on = mode >= LightOn;
        if (m_searchlight.activeSelf != on) m_searchlight.SetActive(on);

        bool clearing = mode == LightFog;
        // FogBreaker gets one Add when fog mode starts and one Remove when it ends, not one per
        // frame.
        if (clearing != _clearingFog)
        {
            _clearingFog = clearing;
            if (clearing) FogBreaker.Add(transform);
            else FogBreaker.Remove(transform);
        }
        if (!on) return;
        // Mist is faded every frame while fog mode is on.
        if (clearing) FogBreaker.FadeMist();
    }

    // One warning a refuel — not every time the engine coughs
    private void TankWarning()
    {
        bool empty = FuelTank.Level(_view) <= 0.001f;
        Player player = Player.m_localPlayer;
        // Fires only on the change from fuel to empty; _wasEmpty starts true, so a ship spawned
        // with an empty tank doesn't warn.
        if (empty && !_wasEmpty && player != null && _ship.IsPlayerInBoat(player))
            player.Message(MessageHud.MessageType.Center, "$vb_tank_empty");
        _wasEmpty = empty;
    }

    /// <summary>
    /// Maps a speed setting to a signed share of full propeller spin; Stop and any other value give
    /// 0.
    /// </summary>
    private static float SpeedShare(Ship.Speed speed)
    {
        switch (speed)
        {
            case Ship.Speed.Back: return -1f / 3f;
            case Ship.Speed.Slow: return 1f / 3f;
            case Ship.Speed.Half: return 2f / 3f;
            case Ship.Speed.Full: return 1f;
            default: return 0f;
        }
    }

    internal void Horn()
    {
        // A 1.5 s local cooldown; the RPC goes to everybody, this client included.
        if (Time.time < _hornBusy) return;
        _hornBusy = Time.time + 1.5f;
        _view.InvokeRPC(ZNetView.Everybody, "VB_Horn");
    }

    private void RPC_Horn(long sender)
    {
        // Each receiver applies its own rule and volume; a horn already playing isn't restarted,
        // and a volume of 0 plays nothing.
        if (!Rules.Horn || m_hornSound == null || m_hornSound.clip == null || m_hornSound.isPlaying) return;
        m_hornSound.volume = Settings.HornVolume.Value / 100f;
        if (m_hornSound.volume > 0f) m_hornSound.Play();
    }

    // Vent hiss as it rises — only with overheating
    private void Vent(float dt)
    {
        if (!m_ventSound) return;
        // Temperature relative to hover temperature, with 1.4 times hover counting as full;
        // temperature equal to hover gives about 0.71. The Max guards against a hover value below
        // 1.
        float heat = Mathf.Clamp01(_physics.TemperatureSynced / Mathf.Max(1f, _physics.HoverSynced) / 1.4f);
        float gas = _physics.VentSynced;
        // Release is zero when venting under 0.01 or heat under 0.04.
        float release = gas < 0.01f || heat < 0.04f ? 0f : heat * gas;
        float loudness = VentSound.Loudness(ref _ventSeen, ref _ventPuff, release, dt);
        Fade(m_ventSound, Settings.VentSound.Value ? 0.9f * loudness * BurnerVolume : 0f, 25f, dt);
        // Pitch rises from 0.8 to 1.15 with loudness.
        m_ventSound.pitch = 0.8f + 0.35f * Mathf.Clamp01(loudness);
    }

    /// <summary>
    /// Moves volume toward target at rate per second, starting playback above 0.001 and stopping at
    /// or below it; sources without a clip are ignored.
    /// </summary>
    private static void Fade(AudioSource sound, float target, float rate, float dt)
    {
        if (sound == null || sound.clip == null) return;
        sound.volume = Mathf.MoveTowards(sound.volume, target, rate * dt);
        if (sound.volume > 0.001f && !sound.isPlaying) sound.Play();
        else if (sound.volume <= 0.001f && sound.isPlaying) sound.Stop();
    }

    /// <summary>
    /// The setting is a percentage.
    /// </summary>
    private static float BurnerVolume => Settings.BurnerVolume.Value / 100f;

    private void Engine(float share, float dt)
    {
        EngineSounds kind = Settings.EngineSound.Value;
        AudioClip want = kind == EngineSounds.Hum ? m_engineHum : m_engineMotor;
        // Switching clips stops playback; Fade starts it again once the volume is above 0.001.
        if (m_engineSound.clip != want) { m_engineSound.Stop(); m_engineSound.clip = want; }
        // Off = no sound at all; no fade-in from the side
        float fade = share < 0.02f || kind == EngineSounds.Off ? 0f
            : kind == EngineSounds.Hum ? 0.5f + 0.5f * Mathf.Min(1f, share)
            : 0.3f + 0.18f * Mathf.Min(1f, share);
        // Example: at share 0.5, Hum targets 0.75 and the motor 0.39, before the volume setting is
        // applied.
        Fade(m_engineSound, fade * Settings.EngineVolume.Value / 100f, 1f, dt);
        m_engineSound.pitch = kind == EngineSounds.Hum ? 0.6f + 0.35f * share : 0.65f + 0.4f * share;
    }
}
