/*
 * Simulates a hot-air airship on its rigidbody. Each physics step, only the owning copy turns the
 * altitude command, load, weather and anchor state into a burner power and vent opening. It then
 * integrates the gas temperature into lift, adds water buoyancy, a righting torque and wind or
 * propeller drive, and charges fuel. Other copies read burner power, vent, temperature and hover
 * temperature back from the shared ZDO through the *Synced properties. Player actions go out as
 * RPCs, and every handler except the altitude one writes only on the owning copy. A copy that
 * becomes owner reloads the saved state in TakeOver before it simulates.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn;
using UnityEngine;

namespace VikingBalloon
{
    // Attached to the ship root. The owner's copy of AirshipPhysics computes and publishes
    // the burner power and fuel level, so everyone sees the same state.
    internal class AirshipPhysics : MonoBehaviour
    {
        // only send a power change when it is visible.
        private const float PowerStep = 0.04f;
        /// <summary>
        /// the vent's send threshold; FixedUpdate also sends whenever the vent crosses between shut
        /// and open, so 0.05 after 0 still goes out although it is below this step.
        /// </summary>
        private const float VentStep = 0.12f;

        // how fast the water line and the waves follow time.
        private const float WaveSmoothing = 0.15f;
        // the most the waves tilt the hull, in degrees.
        private const float MaxWaveTilt = 10f;

        // how fast the submerged share of the hull follows the water.
        private const float ImmersionSmoothing = 0.1f;
        // resistance against the ascent speed while the hull is wet.
        private const float WaterDamping = 5f;
        // submerged share of the hull from which it counts as on the water.
        private const float AtWater = 0.5f;
        // wind seen on the water surface, beside the wind pushing the basket itself.
        private const float WindOnWater = 0.05f;
        // how hard the water turns the hull to follow the waves.
        private const float KeelDamping = 3f;
        /// <summary>
        /// the height over ground or water, in metres, across which Drive raises the wind from
        /// WindAtSurface to full strength; at 2 m it is halfway, giving 0.75 of the wind.
        /// </summary>
        private const float SurfaceLayer = 4f;
        // wind seen at the surface; in the air only the strip a couple of metres up feels it.
        private const float WindAtSurface = 0.5f;
        // how often a held key re-sends while it is held.
        private const float CommandRepeat = 0.5f;
        // how long a command keeps the burner on without being re-sent.
        private const float CommandExpires = 1.5f;

        /// <summary>
        /// ground distance below which HoldHeight stops controlling the height and only vents.
        /// </summary>
        private const float ParkBelow = 2f;
        // the fastest sink a descent is ever given.
        private const float DescendMax = 4.5f;

        // the deceleration a descent plans to brake with before the ground.
        private const float DescendBraking = 0.3f;

        // the time the throttled burner takes to close the gap to the highest temperature.
        private const float ThrottleTime = 0.4f;
        /// <summary>
        /// the slowest sink Descend asks for, so the last metres are still flown down at this speed
        /// and not braked to a halt.
        /// </summary>
        private const float TouchDownWith = 1.5f;

        /// <summary>
        /// one water volume slot per sample point in Swim, handed by ref to Water.Level so each
        /// corner keeps its own.
        /// </summary>
        private readonly WaterVolume[] _waterVolumes = new WaterVolume[4];
        /// <summary>
        /// smoothed water heights under bow, stern, starboard and port; -10000 means no reading, so
        /// the next real level is taken as it is instead of being blended from the marker.
        /// </summary>
        private readonly float[] _waves = { -10000f, -10000f, -10000f, -10000f };
        /// <summary>
        /// the direction Right turns the hull towards on the water; Swim only changes it while the
        /// hull touches water.
        /// </summary>
        private Vector3 _waveNormal = Vector3.up;
        /// <summary>
        /// start in the past so OnGround and OnWater read false until a real contact.
        /// </summary>
        private float _lastGroundContact = -1f;
        private float _lastWaterContact = -1f;
        /// <summary>
        /// far enough back that no command counts as current at first, so DetermineAltitude starts
        /// with Hold.
        /// </summary>
        private float _altitudeCommandAt = -10f;

        /// <summary>
        /// every enabled instance, kept by OnEnable and OnDisable and searched by Nearest.
        /// </summary>
        private static readonly List<AirshipPhysics> All = new List<AirshipPhysics>();
        /// <summary>
        /// reads the Ship's m_players list through Harmony so ComputeLoad can count passengers.
        /// </summary>
        private static readonly AccessTools.FieldRef<Ship, List<Player>> Passengers = AccessTools.FieldRefAccess<Ship, List<Player>>("m_players");

        /// <summary>
        /// ZDO keys of the shared state; the stable hash gives the same int on every client.
        /// </summary>
        internal static readonly int AnchorOnKey = "vb_anchor_on".GetStableHashCode();
        private static readonly int AnchorKey = "vb_anchor".GetStableHashCode();
        private static readonly int AnchorDownKey = "vb_anchor_down".GetStableHashCode();
        private static readonly int AnchorFixedKey = "vb_anchor_fixed".GetStableHashCode();
        private static readonly int VentKey = "vb_vent_open".GetStableHashCode();
        private static readonly int TemperatureKey = "vb_temperature".GetStableHashCode();
        private static readonly int TargetHeightKey = "vb_target_height".GetStableHashCode();
        private static readonly int HoverKey = "vb_hover".GetStableHashCode();
        private static readonly int LiftedKey = "vb_lifted".GetStableHashCode();
        private static readonly int Stage4Key = "vb_stage4".GetStableHashCode();

        internal bool IsOwner => _view.IsValid() && _view.IsOwner();
        // the impact speed of the last hard landing.
        internal float LastHardLanding { get; private set; }
        // the power currently shown and set: on the owner's copy it is the computed value,
        // elsewhere the value sent by the owner.
        internal float BurnerPowerSynced => IsOwner ? BurnerPower : _view.GetZDO().GetFloat(AirshipVisuals.BurnerKey);

        /// <summary>
        /// the other synced values follow the same rule; HoverSynced reads 100 when nothing has
        /// been written yet.
        /// </summary>
        internal float FuelSynced => IsOwner ? Fuel : FuelTank.Level(_view);
        internal float TemperatureSynced => IsOwner ? Temperature : _view.GetZDO().GetFloat(TemperatureKey);
        internal float HoverSynced => IsOwner ? HoverTemperature : _view.GetZDO().GetFloat(HoverKey, 100f);
        internal float VentSynced => IsOwner ? VentOpening : _view.GetZDO().GetFloat(VentKey);
        // the command this client last sent.
        internal int OwnAltitudeCommand => _sentCommand;

        private ZNetView _view;
        private Rigidbody _body;
        private Ship _ship;
        private Container _chest;
        private Transform _envelope;
        private WearNTear _health;
        private Collider[] _hull;
        private BoxCollider _floater;
        /// <summary>
        /// fuel burned since the last ZDO write; FixedUpdate subtracts it so Fuel drops every step,
        /// not once a second.
        /// </summary>
        private float _unwrittenUse;
        private float _nextWrite;
        /// <summary>
        /// cleared on every step this copy does not own the ship, so the first owned step runs
        /// TakeOver.
        /// </summary>
        private bool _wasOwner;
        // how much of the hull is under the surface, and how far its bottom sits below the root.
        private float _waterShare;
        /// <summary>
        /// zero until Swim first measures root-to-bottom, then kept; it sets how deep the hull
        /// counts as fully floating.
        /// </summary>
        private float _draft;
        /// <summary>
        /// the last step's contact, so Splashdown runs only on the step the hull enters the water.
        /// </summary>
        private bool _touchingWater;
        // How far a ship in free fall has dropped since it last had water or ground under it.
        private float _fallHeight;
        // the share of its weight the lift carries, 1 when it can hover.
        private float _carried;
        /// <summary>
        /// next times for the once-a-second weather check and for crash damage.
        /// </summary>
        private float _nextWeatherCheck;
        private float _nextCrash;
        /// <summary>
        /// the height hold and anchor aim for, written to the ZDO so a new owner keeps it.
        /// </summary>
        private float _targetHeight;
        /// <summary>
        /// the last values written to the ZDO, compared against so small changes are not sent.
        /// </summary>
        private float _sentPower;
        private float _sentVent;
        /// <summary>
        /// re-measured only every quarter second and read in between.
        /// </summary>
        private float _groundDistance;
        private float _nextGroundCheck;
        /// <summary>
        /// the mode of the last step; HoldHeight takes the current height as target when Hold
        /// begins.
        /// </summary>
        private Altitude _previousAltitude;
        private float _createdAt;
        private float _settleUntil;
        private WaterVolume _groundWater;
        /// <summary>
        /// the last received command: positive for burner, negative for vent, zero for hold.
        /// </summary>
        private int _altitudeCommand;
        /// <summary>
        /// what this client last sent and when it may repeat it, used by Steer.
        /// </summary>
        private int _sentCommand;
        private float _nextSend;

        internal float Temperature { get; private set; }
        internal Altitude CurrentAltitude { get; private set; }
        internal float BurnerPower { get; private set; }
        internal float VentOpening { get; private set; }
        /// <summary>
        /// the signed propeller speed, negative in reverse, ramped towards the speed setting in
        /// Drive.
        /// </summary>
        internal float Thrust { get; private set; }
        internal bool NearWater { get; private set; }

        // the height of the hull's lowest point, taken from its colliders rather than the root.
        internal float HullBottom
        {
            get
            {
                var bottom = float.MaxValue;
                foreach (var collider in _hull)
                    bottom = Mathf.Min(bottom, collider.bounds.min.y);
                // with no hull colliders the root height is returned.
                return bottom == float.MaxValue ? transform.position.y : bottom;
            }
        }

        /// <summary>
        /// the layers the ground ray in MeasureGroundDistance can hit.
        /// </summary>
        private static readonly int GroundMask = LayerMask.GetMask("terrain", "static_solid", "Default", "Default_small", "piece");

        // the fuel left, less what is used but not yet written.
        internal float Fuel { get; private set; }
        /// <summary>
        /// a small margin, so a residue of rounding from fuel use does not count as fuel.
        /// </summary>
        internal bool HasFuel => Fuel > 0.001f;

        // the hull's remaining health, as a fraction.
        internal float Health => _health ? _health.GetHealthPercentage() : 1f;

        // contact with the ground, keel or basket, recent enough to count for now.
        internal bool OnGround => Time.time - _lastGroundContact < 0.2f;
        // the same for the water.
        internal bool OnWater => Time.time - _lastWaterContact < 0.2f;
        internal bool Landed => OnGround || OnWater;
        // how much deeper a loaded hull sits in the water.
        private float Depth => 1f + Tuning.LoadDepth * (Inertia - 1f);

        // the gas temperature at which the balloon's lift carries it: not a property of
        // the balloon, of where it is and what it holds.
        internal float HoverTemperature { get; private set; }
        // the fuel the burner and the propeller use per minute.
        internal float FuelPerMinute { get; private set; }
        // the height the hold is trying to keep.
        internal float TargetHeight => _targetHeight;

        // the weight of the passengers and the cargo.
        internal float Load { get; private set; }
        // 1 for an empty basket, up to 2 for a full one.
        internal float Inertia { get; private set; } = 1f;
        /// <summary>
        /// multiplies HoverTemperature: frost and cold lower it, wet and Ashlands raise it; Weather
        /// lists the conditions behind it.
        /// </summary>
        internal float WeatherFactor { get; private set; } = 1f;
        internal string Weather { get; private set; } = "";
        /// <summary>
        /// the horizontal velocity Drive steers for; zero while anchored, parked or on the ground.
        /// </summary>
        internal Vector3 TargetVelocity { get; private set; }
        internal Vector3 Velocity => _body.linearVelocity;
        // the wind the balloon drifts with.
        internal Vector3 WindVelocity { get; private set; }

        /// <summary>
        /// Gathers the components, registers the RPC handlers and maps the Ship to this component
        /// in Patches.Airships, which OnDestroy undoes.
        /// </summary>
        private void Awake()
        {
            _view = GetComponent<ZNetView>();
            _body = GetComponent<Rigidbody>();
            _ship = GetComponent<Ship>();
            _chest = GetComponentInChildren<Container>();
            _envelope = transform.Find("Envelope");
            _health = GetComponent<WearNTear>();

            var collider = transform.Find("ship/smallboat_colliders");
            _hull = collider ? collider.GetComponentsInChildren<Collider>() : Array.Empty<Collider>();
            _floater = _ship ? _ship.m_floatCollider : null;
            _createdAt = Time.time;
            _body.centerOfMass = new Vector3(0f, 0.6f, 0f);

            // a view without a ZDO stops here, before any handler is registered or the ship is
            // mapped.
            if (_view.GetZDO() == null) { enabled = false; return; }

            _view.Register<int>("VB_Altitude", RPC_Altitude);

            _view.Register("VB_Light", RPC_Light);

            _view.Register("VB_LogoLight", RPC_LogoLight);

            _view.Register("VB_Anchor", RPC_Anchor);

            _view.Register<int>("VB_Upgrade", RPC_Upgrade);

            _view.Register<string>("VB_Paint", RPC_Paint);
            if (_ship) Patches.Airships[_ship] = this;
        }

        /// <summary>
        /// Runs its body once per ship ever: the LiftedKey flag stops later loads or new owners
        /// from doing it again.
        /// </summary>
        private void Start()
        {
            if (!_view.IsValid() || !_view.IsOwner())
                return;
            if (_view.GetZDO().GetBool(LiftedKey))
                return;
            _view.GetZDO().Set(LiftedKey, value: true);
            // the settling window starts even when the ship turns out to be on water.
            _settleUntil = Time.time + 3f;
            // built on land: lift it clear of the ground.
            WaterVolume volume = null;
            // when the water there reaches higher than half a metre below the body, the ship is
            // left where it is.
            if (Water.Level(_body.position, ref volume) > _body.position.y - 0.5f) return;
            // the transform is moved too, so body and transform agree before the next physics
            // step.
            _body.position += Vector3.up * 1.2f;
            transform.position = _body.position;
        }

        private void OnDestroy()
        {
            if (_ship) Patches.Airships.Remove(_ship);
        }
        private void OnEnable()
        {
            All.Add(this);
        }

        private void OnDisable()
        {
            All.Remove(this);
        }

        /// <summary>
        /// true only when no console, menu, inventory or focused chat is taking the keyboard.
        /// </summary>
        internal static bool InputFree() => !(Console.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible() || (Chat.instance && Chat.instance.HasFocus()));
        /// <summary>
        /// A changed command goes out at once, while the same one is repeated only every
        /// CommandRepeat seconds; since a receiver drops it after CommandExpires, a held key is
        /// resent every 0.5 s and stays alive.
        /// </summary>
        internal void Steer(int command)
        {
            if (command == _sentCommand && Time.time < _nextSend)
                return;
            _sentCommand = command;
            _nextSend = Time.time + CommandRepeat;
            _view.InvokeRPC("VB_Altitude", command);
        }

        /// <summary>
        /// Stores the command and its arrival time on whichever copy gets it; DetermineAltitude
        /// reads both.
        /// </summary>
        private void RPC_Altitude(long sender, int command)
        {
            _altitudeCommand = command;
            _altitudeCommandAt = Time.time;
        }

        internal void ToggleLight() => _view.InvokeRPC("VB_Light");
        /// <summary>
        /// The stored mode counts up and wraps at the number of modes, three with the fog breaker
        /// and two without, so without it (1 + 1) % 2 gives 0.
        /// </summary>
        private void RPC_Light(long sender)
        {
            if (!_view.IsOwner() || !HasLight) return;
            var modes = HasFogBreaker ? 3 : 2;
            _view.GetZDO().Set(AirshipVisuals.LightKey, (LightMode + 1) % modes);
        }

        // the rule is checked as well: it can be switched off while a light is on, and the ZDO still holds it.
        internal bool LogoLight => Rules.LogoLight && _view.IsValid() && _view.GetZDO().GetBool(AirshipVisuals.LogoLightKey);
        internal void ToggleLogoLight() => _view.InvokeRPC("VB_LogoLight");

        private void RPC_LogoLight(long sender)
        {
            // flips the stored value only while the rule allows logo lights.
            if (_view.IsOwner() && Rules.LogoLight) _view.GetZDO().Set(AirshipVisuals.LogoLightKey, !LogoLight);
        }

        internal bool HasLight => Rules.Searchlight;
        internal bool HasFogBreaker => Has(Upgrades.FogBreaker);
        // the stored bits: zero until anyone builds with the kit.
        internal int UpgradeBits => _view.IsValid() ? _view.GetZDO().GetInt(Upgrades.Key) : 0;
        /// <summary>
        /// tests the bit in Upgrades.Effective of the stored bits, not in the raw value.
        /// </summary>
        internal bool Has(int bit) => (Upgrades.Effective(UpgradeBits) & bit) != 0;

        internal void Install(int bit) => _view.InvokeRPC("VB_Upgrade", bit);
        private void RPC_Upgrade(long sender, int bit)
        {
            // one write that adds the kit to whatever was already there: two at once would let the second remove the first.
            if (_view.IsOwner()) _view.GetZDO().Set(Upgrades.Key, UpgradeBits | bit);
        }

        // who built it: the name stored at build time, or the builder's own name while the builder is around,
        // which the builder's client then stores.
        internal string BuilderName
        {
            get
            {
                if (!_view.IsValid()) return "";
                var name = _view.GetZDO().GetString(ZDOVars.s_creatorName);
                var creator = _view.GetZDO().GetLong(ZDOVars.s_creator);
                // only when no name is stored but a creator id is does it look up the live player.
                if (name.Length == 0 && creator != 0L)
                {
                    var builder = Player.GetPlayer(creator);
                    name = builder ? builder.GetPlayerName() : "";
                    if (builder && builder == Player.m_localPlayer) StoreBuilder(creator);
                }
                // the name is filtered as a character name under the creator's id before it is
                // shown.
                return name.Length > 0 ? CensorShittyWords.FilterUGC(name, UGCType.CharacterName, creator) : "";
            }
        }

        /// <summary>
        /// Writes the name only on a copy that is both the builder's own client and the owner of
        /// the ship.
        /// </summary>
        internal void StoreBuilder(long builder)
        {
            var player = Player.m_localPlayer;
            if (player != null && player.GetPlayerID() == builder && _view.IsValid() && _view.IsOwner())
                _view.GetZDO().Set(ZDOVars.s_creatorName, player.GetPlayerName());
        }

        // the paint they chose for it.
        internal string Livery => _view.IsValid() ? _view.GetZDO().GetString(Liveries.Key) : "";
        internal void Paint(string livery) => _view.InvokeRPC("VB_Paint", livery);
        private void RPC_Paint(long sender, string livery)
        {
            if (_view.IsOwner()) _view.GetZDO().Set(Liveries.Key, livery);
        }
        internal bool CanStage4 => Has(Upgrades.Engine);
        internal int LightMode
        {
            // A stored fog mode reads as plain on once the fog breaker is gone, and any mode reads
            // as off while searchlights are disabled.
            get
            {
                if (!HasLight) return AirshipVisuals.LightOff;
                var mode = _view.GetZDO().GetInt(AirshipVisuals.LightKey);
                return mode == AirshipVisuals.LightFog && !HasFogBreaker ? AirshipVisuals.LightOn : mode;
            }
        }

        // dropping the anchor is refused too high above the ground.
        internal void ToggleAnchor()
        {
            // the height check applies only to dropping, so a set anchor can always be raised.
            if (!AnchorOn && MeasureGroundDistance() > Rules.AnchorMax)
            {
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
                    Localization.instance.Localize("$vb_anchor_too_high").Replace("{0}", Rules.RopeLadderLength.ToString("0")));
                return;
            }
            _view.InvokeRPC("VB_Anchor");
        }

        /// <summary>
        /// Toggles the anchor on the owner. On dropping it records the spot unfixed, so HoldAnchor
        /// first brakes and then fixes it. It marks the anchor down when the ship is landed or near
        /// water, so AnchorHeight only vents, and otherwise it keeps the current height.
        /// </summary>
        private void RPC_Anchor(long sender)
        {
            if (!_view.IsOwner() || !Rules.HasAnchor)
                return;
            var zdo = _view.GetZDO();
            var on = !zdo.GetBool(AnchorOnKey);
            zdo.Set(AnchorOnKey, on);
            if (!on) return;
            zdo.Set(AnchorKey, _body.position);
            zdo.Set(AnchorFixedKey, false);
            // down means resting on ground or water; up means hovering at the recorded height.
            zdo.Set(AnchorDownKey, Landed || NearWater);
            _targetHeight = _body.position.y;
            // any speed setting weighs the anchor again, so the ship starts from a stop.
            if (_ship) Patches.SpeedSetting(_ship) = Ship.Speed.Stop;
        }

        internal bool AnchorOn => Rules.HasAnchor && _view.GetZDO().GetBool(AnchorOnKey);
        internal bool AnchorDown => _view.GetZDO().GetBool(AnchorDownKey);

        // a speed setting, the burner or the vent weigh the anchor.
        private bool AnchorWeighed() =>
            (_ship && Patches.SpeedSetting(_ship) != Ship.Speed.Stop)
            || CurrentAltitude == Altitude.Burner || CurrentAltitude == Altitude.Vent;

        /// <summary>
        /// The owner's per-step pipeline. It settles the mode, load, fuel and ground distance, then
        /// picks power and cooling, then sends visible changes. It applies lift, water, righting
        /// and horizontal forces in that order, and charges fuel last. Copies that do not own the
        /// ship do nothing here.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_view.IsValid() || !_view.IsOwner())
            {
                _wasOwner = false;
                return;
            }
            if (!_wasOwner)
            {
                _wasOwner = true;
                TakeOver();
            }

            // the mode and the load come first, because the controllers below read CurrentAltitude
            // and HoverTemperature.
            var dt = Time.fixedDeltaTime;
            CurrentAltitude = DetermineAltitude();
            ComputeLoad();
            Fuel = FuelTank.Level(_view) - _unwrittenUse;
            if (Time.time >= _nextGroundCheck)
            {
                _nextGroundCheck = Time.time + 0.25f;
                _groundDistance = MeasureGroundDistance();
            }

            // without fuel the burner stays off in every mode and only venting remains.
            var empty = !HasFuel;
            var power = 0f;
            var extraCooling = 0f;
            // a rule switched off while an anchor is set clears the stored flag.
            if (!Rules.HasAnchor && _view.GetZDO().GetBool(AnchorOnKey))
                _view.GetZDO().Set(AnchorOnKey, false);
            var anchored = AnchorOn;
            // any burner, vent or speed input lifts the anchor on this same step.
            if (anchored && AnchorWeighed())
            {
                _view.GetZDO().Set(AnchorOnKey, false);
                anchored = false;
            }

            // an anchored ship without fuel only vents while landed or near water, and is
            // otherwise left to cool.
            if (anchored && !empty)
                AnchorHeight(ref power, ref extraCooling);
            else if (anchored)
            {
                if (Landed || NearWater) extraCooling = Tuning.Vent;
            }
            else
            {
                switch (CurrentAltitude)
                {
                    case Altitude.Burner:
                        if (!empty) power = Has(Upgrades.Burner) ? Throttled() : 1f;
                        break;
                    case Altitude.Vent:
                        extraCooling = Tuning.Vent;
                        break;
                    case Altitude.Hold:
                        if (!empty) HoldHeight(ref power, ref extraCooling);
                        break;
                    case Altitude.Off:
                        if (!empty) Descend(ref power, ref extraCooling);
                        else if (Landed || NearWater) extraCooling = Tuning.Vent;
                        break;
                }
            }
            _previousAltitude = CurrentAltitude;

            // the power is sent on switching on or off, or on a change larger than PowerStep.
            if ((power > 0.01f) != (_sentPower > 0.01f) || Mathf.Abs(power - _sentPower) > PowerStep)
            {
                _view.GetZDO().Set(AirshipVisuals.BurnerKey, power);
                _sentPower = power;
            }
            BurnerPower = power;
            // the vent opening is the extra cooling as a share of full venting, so Tuning.Vent
            // reads as 1.
            VentOpening = Mathf.Clamp01(extraCooling / Tuning.Vent);
            if ((VentOpening > 0.01f) != (_sentVent > 0.01f) || Mathf.Abs(VentOpening - _sentVent) > VentStep)
            {
                _view.GetZDO().Set(VentKey, VentOpening);
                _sentVent = VentOpening;
            }

            Lift(dt, power, extraCooling);
            Swim(dt);
            Right();
            // a fresh build settles gently instead of dropping.
            if (Time.time < _settleUntil && _body.linearVelocity.y < -1f)
                _body.AddForce(Vector3.up * ((-1f - _body.linearVelocity.y) * 10f), ForceMode.Acceleration);

            if (anchored)
                HoldAnchor();
            else if (CurrentAltitude == Altitude.Off)
                HoldStill();
            else
                Drive();

            // pitch per minute from the pitch time; with 120 s that is 0.5, which the burner
            // upgrade cuts to 0.375.
            var perMinute = Rules.NeedsPitch ? 60f / Rules.PitchSeconds : 0f;
            if (Has(Upgrades.Burner)) perMinute *= 0.75f;
            // the burner charges its power share of BurnerUse; the propeller adds ThrustFuelShare
            // in proportion to its share of MaxThrust.
            FuelPerMinute = power * perMinute * Rules.BurnerUse + Mathf.Abs(Thrust) / Rules.MaxThrust * perMinute * Tuning.ThrustFuelShare;
            UseFuel(dt);
        }

        // the use is gathered and written once a second, together with the state a new owner takes over.
        private void UseFuel(float dt)
        {
            // Adds this step's use to the unwritten total; once a second it subtracts that from
            // the stored level, clamped at 0, and saves the state a new owner needs.
            _unwrittenUse += FuelPerMinute / 60f * dt;
            if (Time.time < _nextWrite) return;
            _nextWrite = Time.time + 1f;
            var zdo = _view.GetZDO();
            if (_unwrittenUse > 0f)
            {
                zdo.Set(FuelTank.FuelKey, Mathf.Max(0f, FuelTank.Level(_view) - _unwrittenUse));
                _unwrittenUse = 0f;
            }
            zdo.Set(TemperatureKey, Temperature);
            zdo.Set(TargetHeightKey, _targetHeight);
            zdo.Set(HoverKey, HoverTemperature);
        }

        /// <summary>
        /// Reloads what the last owner saved once a second. Setting the previous mode to Hold keeps
        /// HoldHeight from replacing the loaded target height, and the thrust starts at its setting
        /// without a ramp.
        /// </summary>
        private void TakeOver()
        {
            var zdo = _view.GetZDO();
            Temperature = zdo.GetFloat(TemperatureKey, Temperature);
            _targetHeight = zdo.GetFloat(TargetHeightKey, _body.position.y);
            _previousAltitude = Altitude.Hold;
            _sentPower = zdo.GetFloat(AirshipVisuals.BurnerKey);
            _sentVent = zdo.GetFloat(VentKey);
            _unwrittenUse = 0f;
            Fuel = FuelTank.Level(_view);
            Thrust = ThrustFromSpeed();
        }

        /// <summary>
        /// The load fills Inertia from 1 to 2: at half of FullLoad, Inertia is 1.5 and the hover
        /// temperature is halfway between HoverEmpty and HoverFull. That value is kept at least 1
        /// and at most 4 below MaxTemperature, so the burner can always climb.
        /// </summary>
        private void ComputeLoad()
        {
            var passengers = _ship ? Passengers(_ship).Count : 0;
            var cargo = _chest && _chest.GetInventory() != null ? _chest.GetInventory().GetTotalWeight() : 0f;
            Load = Rules.LoadEffect ? passengers * Tuning.PassengerWeight + cargo : 0f;
            var full = Mathf.Clamp01(Load / Tuning.FullLoad);
            Inertia = 1f + full;
            if (Time.time >= _nextWeatherCheck)
            {
                _nextWeatherCheck = Time.time + 1f;
                CheckWeather();
            }
            HoverTemperature = Mathf.Max(1f, Mathf.Lerp(Tuning.HoverEmpty, Tuning.HoverFull, full)) * WeatherFactor;
            HoverTemperature = Mathf.Min(HoverTemperature, Rules.MaxTemperature - 4f);
        }

        /// <summary>
        /// Freezing replaces cold, and the rest add up: freezing, wet and in the Ashlands gives 1 -
        /// 0.15 + 0.05 + 0.15 = 1.05 and "frost, wet, Ashlands".
        /// </summary>
        private void CheckWeather()
        {
            var factor = 1f;
            var weather = "";
            if (!Rules.WeatherEffect)
            {
                WeatherFactor = factor;
                Weather = weather;
                return;
            }
            if (EnvMan.IsFreezing())
            {
                factor -= 0.15f;
                weather = "frost";
            }
            else if (EnvMan.IsCold())
            {
                factor -= 0.07f;
                weather = "cold";
            }
            if (EnvMan.IsWet())
            {
                factor += 0.05f;
                weather += weather.Length > 0 ? ", wet" : "wet";
            }
            if (WorldGenerator.instance != null && WorldGenerator.instance.GetBiome(_body.position) == Heightmap.Biome.AshLands)
            {
                factor += 0.15f;
                weather += weather.Length > 0 ? ", Ashlands" : "Ashlands";
            }
            WeatherFactor = factor;
            Weather = weather;
        }

        private void HoldHeight(ref float power, ref float extraCooling)
        {
            var height = _body.position.y;
            var low = Landed || NearWater || _groundDistance < ParkBelow;
            // the target follows the ship while it is low, so lifting off later holds the height
            // it left at.
            if (_previousAltitude != Altitude.Hold || low)
                _targetHeight = height;
            if (low)
            {
                extraCooling = Tuning.Vent;
                return;
            }
            ControlHeight(ref power, ref extraCooling);
        }

        /// <summary>
        /// Flies down at the speed from which the planned braking just stops at the ground. With
        /// braking 0.3 and 30 m to go, sqrt(18) gives about 4.2 m/s. At 2 m, sqrt(1.2) is below the
        /// floor and 1.5 m/s is used. Weaker burners, heavier loads and leaks plan gentler braking.
        /// </summary>
        private void Descend(ref float power, ref float extraCooling)
        {
            if (Landed || NearWater)
            {
                extraCooling = Tuning.Vent;
                return;
            }
            var braking = DescendBraking * Mathf.Min(1f, Rules.BurnerUse) * Mathf.Min(1f, Tuning.HoverEmpty / HoverTemperature) / (1f + Leak);
            var speed = -Mathf.Min(DescendMax, Mathf.Max(TouchDownWith, Mathf.Sqrt(2f * braking * _groundDistance)));
            ControlTemperature(speed, true, ref power, ref extraCooling);
        }

        /// <summary>
        /// Keeps the anchored ship at the height it was anchored at; an anchor resting on ground or
        /// water only vents while landed there.
        /// </summary>
        private void AnchorHeight(ref float power, ref float extraCooling)
        {
            var zdo = _view.GetZDO();
            if (zdo.GetBool(AnchorDownKey))
            {
                if (Landed || NearWater) extraCooling = Tuning.Vent;
                return;
            }
            _targetHeight = zdo.GetVec3(AnchorKey, _body.position).y;
            ControlHeight(ref power, ref extraCooling);
        }

        /// <summary>
        /// Asks for 0.3 m/s per metre off target, up to 1.5: 10 m below gives 1.5 up. The vent may
        /// only help more than 3 m above target or when climbing faster than 1 m/s.
        /// </summary>
        private void ControlHeight(ref float power, ref float extraCooling)
        {
            var height = _body.position.y;
            var speed = Mathf.Clamp(0.3f * (_targetHeight - height), -1.5f, 1.5f);
            ControlTemperature(speed, height - _targetHeight > 3f || _body.linearVelocity.y > 1f, ref power, ref extraCooling);
        }

        // the burner power and vent opening that bring the climb to the target speed.
        private void ControlTemperature(float targetSpeed, bool ventAllowed, ref float power, ref float extraCooling)
        {
            // hover divided by air density is the temperature at which Lift exactly carries the
            // weight at this height.
            var climb = _body.linearVelocity.y;
            var hover = HoverTemperature / AirDensity(HullBottom);
            // the signed square of the target speed mirrors the quadratic drag in Lift, and the
            // last term pushes against the gap between target and actual climb.
            var wanted = hover * (1f + targetSpeed * Mathf.Abs(targetSpeed) / (Tuning.MaxSinkRate * Tuning.MaxSinkRate)) + 0.3f * hover * (targetSpeed - climb);
            // enough heat to make up this step's cooling, plus 0.8 of the gap to the wanted
            // temperature per second.
            var heating = Tuning.Cooling * Temperature + 0.8f * (wanted - Temperature);
            // a negative need becomes venting, as the extra cooling rate that takes that heat away
            // at the current temperature.
            if (heating < 0f && Temperature > 1f && ventAllowed)
                extraCooling = Mathf.Min(Tuning.Vent, -heating / Temperature);
            power = Mathf.Clamp01(heating / Mathf.Max(0.1f, Rules.HeatRate));
        }

        // the air thins with height above the sea.
        private static float AirDensity(float height)
        {
            // The density is 1 up to 500 m above the sea and falls linearly to its 0.05 floor near
            // 528.5 m, so at 515 m it is 0.5; without a ZoneSystem the sea is taken at 30.
            var sea = ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
            return Mathf.Clamp((530f - (height - sea)) / 30f, 0.05f, 1f);
        }

        /// <summary>
        /// Casts 2000 m down from just under the hull and takes the higher of the hit and the
        /// water. When both stay below -1000, or the gap is under half a metre, it returns 0.
        /// </summary>
        internal float MeasureGroundDistance()
        {
            var bottom = HullBottom;
            var position = transform.position;
            var ground = -10000f;
            if (Physics.Raycast(new Vector3(position.x, bottom - 0.05f, position.z), Vector3.down, out var hit, 2000f, GroundMask))
                ground = hit.point.y;
            ground = Mathf.Max(ground, Water.Level(position, ref _groundWater));
            var distance = ground < -1000f ? 0f : bottom - ground;
            return distance < 0.5f ? 0f : distance;
        }

        /// <summary>
        /// Without a player aboard the ship turns Off and its speed setting is stopped. Otherwise a
        /// command older than CommandExpires falls back to Hold.
        /// </summary>
        private Altitude DetermineAltitude()
        {
            if (_ship == null || !_ship.HasPlayerOnboard())
            {
                if (_ship != null) Patches.SpeedSetting(_ship) = Ship.Speed.Stop;
                return Altitude.Off;
            }
            if (Time.time - _altitudeCommandAt > CommandExpires)
                return Altitude.Hold;
            if (_altitudeCommand > 0)
                return Altitude.Burner;
            return _altitudeCommand < 0 ? Altitude.Vent : Altitude.Hold;
        }

        /// <summary>
        /// The power that makes up the leak-raised cooling and closes the gap to the highest
        /// temperature within ThrottleTime; at the top, only the cooling term remains.
        /// </summary>
        private float Throttled()
        {
            var cooling = Tuning.Cooling * (1f + 2f * Leak) * Temperature;
            var rise = (MaxTemperatureNow - Temperature) / ThrottleTime;
            return Mathf.Clamp01((cooling + rise) / Mathf.Max(0.1f, Rules.HeatRate));
        }

        // a badly damaged envelope can no longer be heated past hovering.
        private float MaxTemperatureNow => Health < 0.2f ? Mathf.Min(Rules.MaxTemperature, HoverTemperature * 0.97f) : Rules.MaxTemperature;

        // below half health the envelope starts to lose heat faster.
        private float Leak => Mathf.Clamp01((0.5f - Health) / 0.5f);

        /// <summary>
        /// Integrates the temperature with one Euler step. A full leak triples the cooling. The
        /// lift cancels gravity at the hover temperature and density 1. Quadratic drag makes the
        /// free-fall sink settle at MaxSinkRate, where the resistance equals g.
        /// </summary>
        private void Lift(float dt, float power, float extraCooling)
        {
            var leak = Leak;
            var max = MaxTemperatureNow;
            var heating = power * Rules.HeatRate;
            var cooling = Tuning.Cooling * (1f + 2f * leak) + extraCooling;
            Temperature += (heating - cooling * Temperature) * dt;
            Temperature = Mathf.Clamp(Temperature, 0f, max);

            var gravity = -Physics.gravity.y;
            var lift = gravity * Temperature / HoverTemperature * AirDensity(HullBottom);
            var drag = gravity / (Tuning.MaxSinkRate * Tuning.MaxSinkRate);
            var climb = _body.linearVelocity.y;
            var resistance = drag * climb * Mathf.Abs(climb);
            _body.AddForce(Vector3.up * lift, ForceMode.Acceleration);
            // the carried share that Right reads to judge how freely the hull may tilt.
            _carried = Mathf.Clamp01(lift / gravity);
            _body.AddForce(Vector3.down * resistance, ForceMode.Acceleration);
        }

        // rights the hull: upright in the air, along the waves in the water.
        private void Right()
        {
            // Blends two torques by the water share. In the air it rights the hull, letting up to
            // 15 degrees hang loose only while the lift carries less than about 0.7 of the weight
            // and less than half of the hull is in water. On water it turns towards the wave
            // normal, damping roll in both cases.
            var spin = _body.angularVelocity;
            var roll = new Vector3(spin.x, 0f, spin.z);
            var toWaves = Vector3.Cross(transform.up, _waveNormal) * KeelDamping - roll * 2.5f;
            var tiltAxis = Vector3.Cross(transform.up, Vector3.up);
            var tilt = Mathf.Asin(Mathf.Clamp01(tiltAxis.magnitude));
            var lifting = 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.7f, 1f, _carried));
            var freeTilt = 15f * Mathf.Clamp01(1f - 2f * _waterShare) * lifting;
            var excess = Mathf.Max(0f, tilt - freeTilt * Mathf.Deg2Rad);
            var upright = tiltAxis.normalized * (0.3f * tilt + 4f * excess) - roll * 2.5f;
            _body.AddTorque(Vector3.Lerp(upright, toWaves, _waterShare), ForceMode.Acceleration);
        }

        /// <summary>
        /// Samples the water under four points of the float collider, smooths the levels, and
        /// derives depth, NearWater, the submerged share and a wave tilt. Splashdown damage and the
        /// fall height come from the same depth.
        /// </summary>
        private void Swim(float dt)
        {
            NearWater = false;
            if (_floater == null) return;
            if (_draft <= 0f)
                _draft = Mathf.Clamp(transform.position.y - HullBottom, 0.3f, 2f);

            var floaterTransform = _floater.transform;
            var center = floaterTransform.TransformPoint(_floater.center);
            var length = _floater.size.z;
            var width = _floater.size.x;
            var halfLength = floaterTransform.forward * (length * 0.5f);
            var halfWidth = floaterTransform.right * (width * 0.5f);
            var follow = Mathf.Clamp01(dt / WaveSmoothing);

            // the water under bow, stern, starboard and port.
            for (var i = 0; i < 4; i++)
            {
                var offset = i == 0 ? halfLength : i == 1 ? -halfLength : i == 2 ? halfWidth : -halfWidth;
                var level = Water.Level(center + offset, ref _waterVolumes[i]);
                // a first reading, or water lost under a point, is taken raw; otherwise the level
                // follows in about WaveSmoothing seconds.
                _waves[i] = level < -1000f || _waves[i] < -1000f ? level : Mathf.Lerp(_waves[i], level, follow);
            }

            // the mean water level minus the hull bottom: positive means the bottom is under
            // water.
            var depth = (_waves[0] + _waves[1] + _waves[2] + _waves[3]) * 0.25f - HullBottom;
            NearWater = depth > -0.5f;
            var fullDepth = _draft * Depth;
            // full depth grows with the load through Depth, so a full hull needs more water to
            // count as floating.
            var share = Mathf.Clamp01(depth / fullDepth);
            var touching = depth > 0f;
            if (touching && !_touchingWater)
                Splashdown();
            _touchingWater = touching;
            // the fall height grows only over measured water, and resets on any contact.
            if (touching || OnGround)
                _fallHeight = 0f;
            else if (Mathf.Min(Mathf.Min(_waves[0], _waves[1]), Mathf.Min(_waves[2], _waves[3])) > -1000f)
                _fallHeight = Mathf.Max(_fallHeight, -depth);
            if (share > AtWater)
                _lastWaterContact = Time.time;
            // the share changes by at most 10 per second, so a full change takes 0.1 s.
            _waterShare = Mathf.MoveTowards(_waterShare, share, dt / ImmersionSmoothing);
            if (!touching) return;

            var gravity = -Physics.gravity.y;
            // buoyancy is capped at 2.5 times gravity, and damping of the vertical speed grows
            // with depth until the hull is fully in.
            var sink = Mathf.Min(depth / fullDepth, 2.5f);
            var buoyancy = gravity * sink - WaterDamping * Mathf.Min(1f, sink) * _body.linearVelocity.y;
            _body.AddForce(Vector3.up * buoyancy, ForceMode.Acceleration);

            // the height differences along and across the hull give the wave plane, and its normal
            // is limited to MaxWaveTilt.
            var along = floaterTransform.forward * length + Vector3.up * (_waves[0] - _waves[1]);
            var across = floaterTransform.right * width + Vector3.up * (_waves[2] - _waves[3]);
            var normal = Vector3.Cross(along, across).normalized;
            if (normal.y < 0f) normal = -normal;
            _waveNormal = Vector3.RotateTowards(Vector3.up, normal, MaxWaveTilt * Mathf.Deg2Rad, 0f);
        }

        /// <summary>
        /// Ramps the thrust from 0 to full in SpinUp seconds. It blends two horizontal models by
        /// the water share: in the air the velocity is pulled towards wind plus thrust, and on
        /// water it takes propeller push against hull drag and removes sideways slip. The force is
        /// divided by Inertia, so a full basket answers at half the rate.
        /// </summary>
        private void Drive()
        {
            WindVelocity = Wind.Velocity();
            var wanted = ThrustFromSpeed();
            Thrust = Mathf.MoveTowards(Thrust, wanted, Mathf.Max(Mathf.Abs(wanted), Rules.MaxThrust) / Tuning.SpinUp * Time.fixedDeltaTime);
            var forward = transform.forward;
            forward.y = 0f;
            forward.Normalize();
            if (OnGround)
            {
                TargetVelocity = Vector3.zero;
                return;
            }

            var height = Mathf.Clamp01(_groundDistance / SurfaceLayer);
            var inAir = WindVelocity * Mathf.Lerp(WindAtSurface, 1f, height) + forward * Thrust;
            var onWater = WindVelocity * WindOnWater + forward * (Thrust * 0.8f);
            TargetVelocity = Vector3.Lerp(inAir, onWater, _waterShare);

            var velocity = _body.linearVelocity;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            var airForce = (inAir - flat) * Tuning.WindCoupling;
            var slip = onWater - flat;
            // only sideways slip is corrected here, leaving speed along the keel to propeller and
            // drag.
            slip -= forward * Vector3.Dot(slip, forward);
            var throughWater = Vector3.Dot(flat - WindVelocity * WindOnWater, forward);
            // the drag scales with Depth, so a loaded hull runs slower at the same setting.
            var waterForce = slip * 0.6f + forward * (PropellerPush(Thrust * 0.8f, throughWater) - WaterDrag(throughWater) * Depth);
            _body.AddForce(Vector3.Lerp(airForce, waterForce, _waterShare) / Inertia, ForceMode.Acceleration);
            if (_waterShare > 0f)
            {
                var side = transform.right;
                side.y = 0f;
                side.Normalize();
                // an extra keel grip against sideways motion, in proportion to the water share.
                _body.AddForce(-side * (Vector3.Dot(velocity, side) * 3f * _waterShare), ForceMode.Acceleration);
            }
            Turn();
        }

        /// <summary>
        /// Quadratic in speed up to PlaningFrom, then linear from a fixed base, plus a slow-speed
        /// term; the sign follows the speed.
        /// </summary>
        private static float WaterDrag(float speed)
        {
            var abs = Mathf.Abs(speed);
            var drag = abs < Tuning.PlaningFrom ? Tuning.WaterDrag * abs * abs : 1.28f + Tuning.PlaningDrag * (abs - Tuning.PlaningFrom);
            return Mathf.Sign(speed) * (drag + Tuning.WaterDragSlow * abs);
        }

        // the propeller's push at the given speed through the water, for a setting that reaches topSpeed.
        private static float PropellerPush(float topSpeed, float speed)
        {
            // The push falls from a start value as speed rises towards the stall speed. At exactly
            // the top speed it equals WaterDrag of the top speed, so thrust and drag balance
            // there. Small top speeds get up to three times the starting push, fading out by 8
            // m/s. The result is capped.
            var top = Mathf.Abs(topSpeed);
            if (top < 0.01f) return 0f;
            var sign = Mathf.Sign(topSpeed);
            var dragAtTop = WaterDrag(top);
            var stall = Mathf.Max(Tuning.PropellerLimit, 1.9f * top);
            var boost = 1f + 2f * Mathf.Max(0f, 1f - top / 8f);
            var ahead = Mathf.Max(0f, speed * sign);
            var push = dragAtTop / (1f - top / stall) * boost * Mathf.Max(0f, 1f - ahead / stall) * (1f - (1f - 1f / boost) * Mathf.Min(1f, ahead / top));
            return sign * Mathf.Min(push, Mathf.Max(Tuning.StartPush, dragAtTop * 1.15f));
        }

        /// <summary>
        /// Maps the speed setting to thirds of MaxThrust, reverse at one third. Stage 4 replaces
        /// full thrust only with the engine upgrade at full speed, and a stale stage 4 flag is
        /// cleared here.
        /// </summary>
        private float ThrustFromSpeed()
        {
            if (_ship == null || !HasFuel) return 0f;
            var speed = Patches.SpeedSetting(_ship);
            var zdo = _view.GetZDO();
            var boosted = CanStage4 && speed == Ship.Speed.Full && zdo.GetBool(Stage4Key);
            if (!boosted && zdo.GetBool(Stage4Key))
                zdo.Set(Stage4Key, false);
            var max = Rules.MaxThrust;
            switch (speed)
            {
                case Ship.Speed.Back:
                    return -max / 3f;
                case Ship.Speed.Slow:
                    return max / 3f;
                case Ship.Speed.Half:
                    return max * 2f / 3f;
                case Ship.Speed.Full:
                    return boosted ? Rules.Stage4Thrust : max;
                default:
                    return 0f;
            }
        }

        internal void SetStage4(bool on)
        {
            // written only when the upgrade is present; ThrustFromSpeed still drops it at any
            // speed other than full.
            if (CanStage4 && _view.IsValid()) _view.GetZDO().Set(Stage4Key, on);
        }

        internal bool Stage4 => CanStage4 && _view.IsValid() && _view.GetZDO().GetBool(Stage4Key)
            && _ship != null && _ship.GetSpeedSetting() == Ship.Speed.Full;

        /// <summary>
        /// In the air the rudder works fully. On water it scales with forward speed, 1.3 at 2 m/s
        /// and above and nothing when still. A full basket turns at 0.7 of the rate.
        /// </summary>
        private void Turn()
        {
            var rudder = _ship ? _ship.GetRudderValue() : 0f;
            var steerage = Mathf.Clamp(Vector3.Dot(_body.linearVelocity, transform.forward) / 2f, -1f, 1f) * 1.3f;
            rudder *= Mathf.Lerp(1f, steerage, _waterShare);
            TurnTowards(rudder * Rules.TurnRate * Mathf.Deg2Rad * (1.3f - 0.3f * Inertia));
        }

        /// <summary>
        /// Eases the yaw spin towards the target with a time constant of TurnLag times Inertia.
        /// </summary>
        private void TurnTowards(float target)
        {
            var lag = Tuning.TurnLag * Inertia;
            var spin = _body.angularVelocity;
            spin.y += (target - spin.y) * (1f - Mathf.Exp(-Time.fixedDeltaTime / lag));
            _body.angularVelocity = spin;
        }

        // brakes to a stop, fixes the spot and then holds it.
        private void HoldAnchor()
        {
            Thrust = 0f;
            TargetVelocity = Vector3.zero;
            var zdo = _view.GetZDO();
            var velocity = _body.linearVelocity;
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            // first it brakes at 1.3 per second of speed, capped at 4, and fixes the spot once
            // under 0.3 m/s.
            if (!zdo.GetBool(AnchorFixedKey))
            {
                _body.AddForce(Vector3.ClampMagnitude(flat * -1.3f, 4f), ForceMode.Acceleration);
                if (flat.magnitude < 0.3f)
                {
                    zdo.Set(AnchorKey, _body.position);
                    zdo.Set(AnchorFixedKey, true);
                }
            }
            else
            {
                var anchor = zdo.GetVec3(AnchorKey, _body.position);
                // then a spring of 0.4 per metre towards the spot, damped by speed and capped at
                // 3.
                var pull = new Vector3(anchor.x - _body.position.x, 0f, anchor.z - _body.position.z) * 0.4f - flat * 1.3f;
                _body.AddForce(Vector3.ClampMagnitude(pull, 3f), ForceMode.Acceleration);
            }
            var spin = _body.angularVelocity;
            // the yaw spin is taken away at 1 rad/s per second.
            spin.y = Mathf.MoveTowards(spin.y, 0f, Time.fixedDeltaTime);
            _body.angularVelocity = spin;
        }

        /// <summary>
        /// Parked without a crew: it brakes the horizontal speed at twice its size per second and
        /// stops the turning.
        /// </summary>
        private void HoldStill()
        {
            Thrust = 0f;
            TargetVelocity = Vector3.zero;
            var velocity = _body.linearVelocity;
            _body.AddForce(new Vector3(-velocity.x, 0f, -velocity.z) * 2f, ForceMode.Acceleration);
            var spin = _body.angularVelocity;
            spin.y = Mathf.MoveTowards(spin.y, 0f, Time.fixedDeltaTime);
            _body.angularVelocity = spin;
        }

        /// <summary>
        /// any contact with a collider without a rigidbody counts as ground, on every copy.
        /// </summary>
        private void OnCollisionStay(Collision contact)
        {
            if (contact.rigidbody == null)
                _lastGroundContact = Time.time;
        }

        /// <summary>
        /// Only the owner rates a collision with static ground, once for the vertical impact and
        /// once, in Crash, for the horizontal one.
        /// </summary>
        private void OnCollisionEnter(Collision contact)
        {
            if (contact.rigidbody != null || !_view.IsValid() || !_view.IsOwner())
                return;
            var impact = Mathf.Abs(contact.relativeVelocity.y);
            LandingDamage(impact, Tuning.HardLandingFrom, 1f, contact.contactCount > 0 ? contact.GetContact(0).point : transform.position);
            Crash(contact);
        }

        // running sideways into something: damage from the hardest contact, at most once a second.
        private void Crash(Collision contact)
        {
            // the contact with the largest speed into its normal is taken as the point of impact.
            if (Time.time < _nextCrash) return;
            var velocity = contact.relativeVelocity;
            velocity.y = 0f;
            var hardest = 0f;
            var point = transform.position;
            for (var i = 0; i < contact.contactCount; i++)
            {
                var hit = contact.GetContact(i);
                var impact = Mathf.Abs(Vector3.Dot(velocity, hit.normal));
                if (impact <= hardest) continue;
                hardest = impact;
                point = hit.point;
            }
            if (hardest < Tuning.CrashFrom) return;
            _nextCrash = Time.time + 1f;
            LandingDamage(hardest, Tuning.CrashFrom, Tuning.CrashShare, point);
        }

        private void Splashdown()
        {
            // Water damage rises with the fall height: from WaveShare below WaterFallFrom to
            // WaterFallShare at WaterFallFull.
            var share = Mathf.Lerp(Tuning.WaveShare, Tuning.WaterFallShare, Mathf.InverseLerp(Tuning.WaterFallFrom, Tuning.WaterFallFull, _fallHeight));
            LandingDamage(-_body.linearVelocity.y, Tuning.HardLandingFrom, share, transform.position);
        }

        private void LandingDamage(float impact, float threshold, float share, Vector3 point)
        {
            // the first three seconds of a ship are exempt. With an impact of 8 and a threshold of
            // 5, the damage is 3 times DamagePerMs times the share.
            if (impact < threshold || Time.time - _createdAt < 3f) return;
            // the impact is recorded even when there is no health to damage.
            LastHardLanding = impact;
            if (_health == null) return;
            var hit = new HitData { m_point = point, m_dir = Vector3.up, m_hitType = HitData.HitType.Impact };
            hit.m_damage.m_damage = (impact - threshold) * Tuning.DamagePerMs * share;
            _health.Damage(hit);
        }

        /// <summary>
        /// Compares squared distances and returns null when no ship lies strictly inside
        /// maxDistance.
        /// </summary>
        internal static AirshipPhysics Nearest(Vector3 position, float maxDistance)
        {
            AirshipPhysics nearest = null;
            var best = maxDistance * maxDistance;
            foreach (var airship in All)
            {
                var distance = (airship.transform.position - position).sqrMagnitude;
                if (distance < best)
                {
                    best = distance;
                    nearest = airship;
                }
            }
            return nearest;
        }
    }
}
