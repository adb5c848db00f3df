/*
 * Builds a wooden panel of Unity UI images and texts once in Create, then drives it from Update.
 * Update handles the pilot's hotkeys and the course line first, so they still work when Create
 * built nothing. It then turns the needle and the heat gauge on every call and leaves texts,
 * colors, tiles and hints to Refresh, which runs at most every quarter second of unscaled time.
 * All state lives in static fields, and most writes are skipped while a cached value (layout bits,
 * speed scale, burner label, hint key, heat share) is unchanged. Positions are top-left panel
 * coordinates with y counting down, converted by Place.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace VikingBalloon;

// The cockpit instruments: speedometer, altimeter, fuel, condition and the burner and switch tiles.
internal static class AirshipHud
{
  /// <summary>
  /// Panel pixels: TileTop 214 plus TileHeight 62 puts the tile row's foot at 276, so Layout
  /// centers the tiles at y 245.
  /// </summary>
  private const float Width = 360f;
  private const float HeightBase = 288f;
  private const float IconSize = 30f;
  private const float TileTop = 214f;
  private const float TileHeight = 62f;
  private const float TileGap = 5f;
  private const float Edge = 16f;
  // The readings change a few times a second; redrawing them every frame would only be seen as noise.
  private const float TextInterval = 0.25f;
  // The altimeter bar, in pixels.
  private const float BarHeight = 124f;
  // The dial's face.
  private const float DialSize = 140f;

  /// <summary>
  /// Bits of the mask built by CurrentLayout; each one shows one optional part, so an anchor plus
  /// the fuel row gives 1 | 8 = 9.
  /// </summary>
  private const int WithAnchor = 1;
  private const int WithLamp = 2;
  private const int WithLogo = 4;
  private const int WithPitch = 8;

  // The heat gauge reaches this share of its column at hover temperature, and keeps this margin to the tile's edge.
  private const float HeatMark = 0.64f;
  /// <summary>
  /// The gauge's column is 62 - 2 * 2.5 = 57 px, so at hover it stands 57 * 0.64 ≈ 36.5 px high and
  /// fills the column at 1 / 0.64 ≈ 1.56 times hover.
  /// </summary>
  private const float HeatEdge = 2.5f;

  /// <summary>
  /// Offset from the middle of the screen's right edge; with the top-center pivot set in Create,
  /// the panel's top sits 77 px below the middle, and its 360 px width spans from 380 to 20 px left
  /// of the edge.
  /// </summary>
  private static readonly Vector2 TopCenter = new(-200f, -77f);

  private static readonly Color Beige = new(0.9f, 0.85f, 0.72f);
  private static readonly Color Grey = new(0.5f, 0.48f, 0.45f, 0.7f);
  private static readonly Color Green = new(0.45f, 0.85f, 0.4f);
  private static readonly Color Amber = new(1.0f, 0.75f, 0.25f);
  private static readonly Color Red = new(1.0f, 0.35f, 0.25f);
  private static readonly Color Orange = new(1.0f, 0.55f, 0.15f);
  private static readonly Color Blue = new(0.5f, 0.7f, 0.9f);
  private static readonly Color Swamp = new(0.45f, 0.72f, 0.32f);
  private static readonly Color Gold = new(1.0f, 0.82f, 0.36f);
  private static readonly Color Dim = new(0.62f, 0.53f, 0.41f);
  private static readonly Color Line = new(0.37f, 0.29f, 0.23f);
  private static readonly Color Dark = new(0.1f, 0.075f, 0.055f, 0.9f);
  private static readonly Color TileOff = new(0.17f, 0.13f, 0.1f, 0.95f);
  private static readonly Color TileOn = new(0.3f, 0.22f, 0.15f, 1f);
  // The heat gauge, from cold to hover and over the top.
  private static readonly Color HeatCold = new(0.13f, 0.24f, 0.4f, 0.85f);
  private static readonly Color HeatHover = new(0.5f, 0.28f, 0.08f, 0.85f);
  private static readonly Color HeatHot = new(0.52f, 0.09f, 0.05f, 0.85f);

  /// <summary>
  /// The parts of one switch tile, drawn in creation order, so the frame covers the background and
  /// the icon and name lie on top; Layout gives them their sizes and positions.
  /// </summary>
  private sealed class Tile
  {
    internal Image Back;
    internal Image Frame;
    internal Image Icon;
    internal Text Name;
  }

  internal static void Create()
  {
    // Without the front canvas nothing is built and _panel stays null, which Update checks before
    // it touches any UI.
    if (GUIManager.CustomGUIFront == null) return;

    _panel = GUIManager.Instance.CreateWoodpanel(GUIManager.CustomGUIFront.transform,
      new Vector2(1f, 0.5f), new Vector2(1f, 0.5f), TopCenter, Width, HeightBase, false);
    _panel.name = "VB_AirshipHud";

    _frame = _panel.GetComponent<RectTransform>();
    // The top pivot lets Resize grow the panel downward only; the position is set again so that
    // TopCenter is where the top-center lands.
    _frame.pivot = new Vector2(0.5f, 1f);
    _frame.anchoredPosition = TopCenter;
    // Differs from the setting, so the first refresh applies it.
    _hintsShown = !Settings.KeyHints.Value;
    // A 10 px placeholder until Resize sizes it, which happens on the first Refresh because the
    // hint state then always counts as changed.
    _dark = Box("Dark", 0, 0, new Vector2(10, 10), Dark).rectTransform;

    // Sections take a top-left corner and a size; the third is the row from y 174 to 208 that fuel
    // and condition share.
    Section(Edge, Edge, 156, 152);                // altimeter
    Section(178, Edge, 166, 152);                 // speedometer
    Section(Edge, 174, 328, 34);                  // fuel and condition over the whole width
    BuildAltimeter();
    BuildSpeedometer();

    _fuelIcon = Icon(HudArt.Drop, 34, 191, 20);
    _fuelIcon.color = Swamp;
    _fuelBar = Box("FuelBar", 115, 191, new Vector2(130, 12), new Color(0, 0, 0, 0.55f));
    _fuelFillImage = Box("Fill", 0, 0, new Vector2(130, 12), Swamp, _fuelBar.transform);
    _fuelFill = _fuelFillImage.rectTransform;
    _fuelFill.anchorMin = _fuelFill.anchorMax = new Vector2(0, 0.5f);
    _fuelFill.pivot = new Vector2(0, 0.5f);
    _fuelFill.anchoredPosition = Vector2.zero;
    _fuel = Label("Fuel", 215, 191, 16, TextAnchor.MiddleCenter);

    _shield = Icon(HudArt.Shield, 272, 191, 20);
    _condition = Label("Condition", 312, 191, 16, TextAnchor.MiddleCenter);

    _burner = NewTile(HudArt.FlameOff, "$vb_hud_burner");
    // The heat gauge and its marks sit right above the burner tile's background.
    {
      // Each SetSiblingIndex inserts at the same slot and pushes the earlier parts up, so the
      // reversed array leaves the order background, gauge, left mark, right mark, with the frame,
      // icon and name still drawn over them.
      var index = _burner.Back.transform.GetSiblingIndex() + 1;
      _heat = Box("Heat", 0, 0, new Vector2(10, 10), HeatCold);
      _heatLeft = Box("HeatMark", 0, 0, new Vector2(7, 2), Gold);
      _heatRight = Box("HeatMark", 0, 0, new Vector2(7, 2), Gold);
      foreach (var part in new[] { _heatRight, _heatLeft, _heat })
        part.transform.SetSiblingIndex(index);
    }
    _heatShare = 0f;
    _anchor = NewTile(HudArt.Anchor, "$vb_hud_anchor");
    _lamp = NewTile(HudArt.Lamp, "$vb_hud_light");
    _logo = NewTile(HudArt.LogoLight, "$vb_hud_logo");
    // Runs only after all four tiles and the heat parts exist, since Layout places or hides every
    // one of them.
    Layout(CurrentLayout());

    // Key hints, centered at the foot of the panel.
    _hints = Label("Hints", Width / 2, HeightBase, 11, TextAnchor.UpperCenter);
    _hints.color = Dim;
    _panel.SetActive(false);
  }

  // The altimeter: a bar from the ground up, with the anchor's reach, the ceiling and the ground marked on it.
  private static void BuildAltimeter()
  {
    var caption = Label("Caption", 112, 36, 12, TextAnchor.MiddleCenter);
    caption.text = Localization.instance.Localize("$vb_hud_altitude");
    caption.color = Dim;
    // Centered at 48, 92, the 124 px bar runs from y 30 to 154; the parts below are its children,
    // anchored to its own bottom or top instead of placed by Place.
    var altimeter = Box("Altimeter", 48, 92, new Vector2(12, BarHeight), new Color(0, 0, 0, 0.55f));

    // The zone in which the anchor can hold, from the ground up.
    _anchorZone = Box("AnchorZone", 0, 0, new Vector2(12, 10), new Color(Green.r, Green.g, Green.b, 0.45f), altimeter.transform).rectTransform;
    _anchorZone.anchorMin = _anchorZone.anchorMax = new Vector2(0.5f, 0);
    _anchorZone.pivot = new Vector2(0.5f, 0);
    _anchorZone.anchoredPosition = Vector2.zero;

    var ceiling = Box("Ceiling", 0, 0, new Vector2(18, 3), Red, altimeter.transform).rectTransform;
    ceiling.anchorMin = ceiling.anchorMax = new Vector2(0.5f, 1);
    ceiling.anchoredPosition = Vector2.zero;
    var ground = Box("Ground", 0, 0, new Vector2(18, 3), new Color(0.55f, 0.4f, 0.25f), altimeter.transform).rectTransform;
    ground.anchorMin = ground.anchorMax = new Vector2(0.5f, 0);
    ground.anchoredPosition = Vector2.zero;

    // Anchored to the bar's bottom-left corner; Refresh moves it to x -8, just left of the bar,
    // and up by the scaled height.
    _pointer = NewImage("Pointer", HudArt.Pointer, Beige, altimeter.transform).rectTransform;
    _pointer.sizeDelta = new Vector2(14, 14);
    _pointer.anchorMin = _pointer.anchorMax = new Vector2(0, 0);

    _height = Label("Height", 112, 80, 30, TextAnchor.MiddleCenter);
    _climb = Label("Climb", 112, 116, 16, TextAnchor.MiddleCenter);
  }
  private static void BuildSpeedometer()
  {
    _dial = NewImage("Dial", HudArt.Dial, Color.white, _panel.transform);
    Place(_dial.rectTransform, 261, 92, new Vector2(DialSize, DialSize));
    _needleImage = NewImage("Needle", HudArt.Needle, Color.white, _dial.transform);
    _needle = _needleImage.rectTransform;
    // A child of the dial with the same size, so its default centered pivot turns it about the
    // dial's center.
    _needle.sizeDelta = new Vector2(DialSize, DialSize);
    // Five marks spread over the dial's 240 degrees.
    for (var index = 0; index < _marks.Length; index++)
    {
      var mark = Label("Mark", 0, 0, 11, TextAnchor.MiddleCenter, _dial.transform);
      _marks[index] = mark;
      // Indexes 0 to 4 give -120, -60, 0, 60 and 120 degrees clockwise from the top: with sin for
      // x and cos for y, 0 lands straight up and -120 lower left, on a circle of 140 * 0.29 ≈ 40.6
      // px.
      var angle = (-120f + index * HudArt.DialSweep / 4) * Mathf.Deg2Rad;
      mark.rectTransform.anchorMin = mark.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
      mark.rectTransform.anchoredPosition = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * DialSize * 0.29f;
    }
    _scale = 0f;                                                   // the marks are written on the first refresh
    _speed = Label("Speed", 261, 128, 18, TextAnchor.MiddleCenter);
    Label("Unit", 261, 146, 11, TextAnchor.MiddleCenter).text = "m/s";
  }

  internal static void Update()
  {
    var airship = SteeredAirship();
    // The shortcuts only for the pilot, and only while the game leaves the keys to the player.
    if (airship != null && AirshipPhysics.InputFree())
    {
      if (Rules.Horn && ZInput.GetKeyDown(Settings.HornKey.Value, false))
        airship.GetComponent<AirshipVisuals>()?.Horn();
      if (Rules.HasAnchor && ZInput.GetKeyDown(Settings.AnchorKey.Value, false)) airship.ToggleAnchor();
      if (airship.HasLight && ZInput.GetKeyDown(Settings.LightKey.Value, false)) airship.ToggleLight();
      if (Rules.LogoLight && ZInput.GetKeyDown(Settings.LogoLightKey.Value, false)) airship.ToggleLogoLight();
    }

    // Gets null when no airship is steered, and runs before the panel check, so it is called even
    // without a panel.
    CourseLine.Update(airship);

    if (_panel == null) return;
    var visible = airship != null && !Hud.IsUserHidden();
    if (_panel.activeSelf != visible) _panel.SetActive(visible);
    if (!visible) return;

    // The speedometer shows the horizontal speed.
    var speed = new Vector2(airship.Velocity.x, airship.Velocity.z).magnitude;
    // Maps 0 to SpeedScale onto -120 to 120 degrees and clamps anything beyond; with a scale of
    // 20, 10 m/s gives 0.5 * 240 - 120 = 0, straight up.
    var angle = -120f + Mathf.Clamp01(speed / Rules.SpeedScale) * HudArt.DialSweep;
    // Covers 8 * deltaTime of the gap per frame, about 0.13 at 60 fps, and the clamp stops a long
    // frame from overshooting; the angle is negated because a positive z rotation turns
    // counterclockwise, while the marks run clockwise.
    _needleAngle = Mathf.Lerp(_needleAngle, angle, Mathf.Clamp01(8f * Time.deltaTime));
    _needle.localEulerAngles = new Vector3(0, 0, -_needleAngle);
    Heat(airship);

    // The wait is counted in unscaled time, so the texts keep updating when the game's time scale
    // changes.
    if (Time.unscaledTime < _nextText) return;
    _nextText = Time.unscaledTime + TextInterval;
    Refresh(airship, speed);
  }
  private static void Heat(AirshipPhysics airship)
  {
    // The temperature as a share of the hover temperature, eased.
    var share = airship.TemperatureSynced / Mathf.Max(1f, airship.HoverSynced);
    // The max of 1 in the divisor above keeps a zero hover temperature from dividing by zero; the
    // share eases by 5 * deltaTime per frame.
    var eased = Mathf.Lerp(_heatShare, share, Mathf.Clamp01(5f * Time.deltaTime));
    // Skips the redraw while the share moves less than 1/2000 per frame, unless Layout has just
    // moved the gauge.
    if (!_heatMoved && Mathf.Abs(eased - _heatShare) < 1f / 2000f) return;
    _heatMoved = false;
    _heatShare = eased;
    var length = (TileHeight - 2 * HeatEdge) * Mathf.Clamp01(eased * HeatMark);
    // A gauge shorter than 2 px is hidden instead of drawn as a sliver.
    _heat.enabled = length >= 2f;
    // The center lies half the length above the column's foot at 276 - 2.5 = 273.5, so the gauge
    // grows upward.
    Place(_heat.rectTransform, _heatX, TileTop + TileHeight - HeatEdge - length / 2, new Vector2(_heatWidth, length));
    // Color.Lerp clamps its factor, so the gauge stays cold up to half of hover, turns fully to
    // the hover color at 1 and to the hot color at 1.4 times hover.
    _heat.color = eased < 1f
      ? Color.Lerp(HeatCold, HeatHover, eased * 2 - 1)
      : Color.Lerp(HeatHover, HeatHot, (eased - 1) / 0.4f);
  }

  private static void Refresh(AirshipPhysics airship, float speed)
  {
    var showHints = Settings.KeyHints.Value;
    // True on the first Refresh too; clearing _hintsKey makes Hints rebuild the text and size the
    // panel, and turning hints off shrinks it back to the base height.
    if (showHints != _hintsShown)
    {
      _hintsShown = showHints;
      _hints.gameObject.SetActive(showHints);
      _hintsKey = null;
      if (!showHints) Resize(HeightBase);
    }
    var layout = CurrentLayout();
    if (_layout != layout) Layout(layout);

    var scale = Rules.SpeedScale;
    // With a scale of 20 the five marks read 0, 5, 10, 15 and 20.
    if (_scale != scale)
    {
      _scale = scale;
      for (var index = 0; index < _marks.Length; index++)
        _marks[index].text = (scale * index / 4).ToString("0");
    }

    // Altimeter: the bar reaches from the ground to well above sea level.
    _groundDistance = airship.MeasureGroundDistance();
    // Sea level falls back to 30 m when no ZoneSystem exists.
    var sea = ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
    // The height of the ground under the hull: the hull's bottom minus the measured gap.
    var bottom = airship.HullBottom - _groundDistance;
    // The bar's top stands for 500 m above sea level, counted from this ground, and never for less
    // than 30 m; with sea at 30 and ground at 80 the top is 450 m, so a 100 m gap gives sqrt(100 /
    // 450) * 124 ≈ 58 px.
    var top = Mathf.Max(30f, sea + Tuning.MaxHeight - bottom);
    _pointer.anchoredPosition = new Vector2(-8, Scale(_groundDistance, top));
    _anchorZone.sizeDelta = new Vector2(12, Scale(Rules.AnchorMax, top));
    _height.text = _groundDistance.ToString("0") + " m";

    var climb = airship.Velocity.y;
    // Rates under 0.05 either way print as a plain 0.0, so the sign never flickers around zero;
    // otherwise the format puts + on climbing and - on sinking.
    _climb.text = Mathf.Abs(climb) < 0.05f ? "0.0 m/s" : climb.ToString("+0.0;-0.0") + " m/s";
    // Colored only beyond 0.3 m/s either way, so slight drift stays beige.
    _climb.color = climb > 0.3f ? Orange : climb < -0.3f ? Blue : Beige;

    _speed.text = speed.ToString("0.0");

    var pieces = FuelTank.Pieces(airship.FuelSynced);
    var capacity = Rules.TankSize;
    // Small tanks get spaces around the slash; from 100 pieces up the text is written without
    // them.
    _fuel.text = capacity < 100 ? $"{pieces} / {capacity}" : $"{pieces}/{capacity}";
    _fuelFill.sizeDelta = new Vector2(130 * Mathf.Clamp01(airship.FuelSynced / Rules.TankSize), 12);
    // Red under 3 pieces; amber under the smaller of 8 and 30% of the tank, so a 20-piece tank
    // turns amber under 6; beige otherwise.
    var fuelColor = pieces < 3 ? Red : pieces < Mathf.Min(8, Rules.TankSize * 0.3f) ? Amber : Beige;
    // Dims to 35% alpha in the first half of each unscaled second; with a refresh every 0.25 s the
    // count blinks two refreshes dim, two bright.
    if (pieces < 3 && Mathf.Repeat(Time.unscaledTime, 1f) < 0.5f) fuelColor.a = 0.35f;
    _fuel.color = fuelColor;
    SetColor(_fuelFillImage, pieces < 3 ? Red : Swamp);
    SetColor(_fuelIcon, pieces < 3 ? Red : Swamp);

    var health = airship.Health;
    // Amber to green above 0.5, red to amber below; 0.75 is midway between amber and green, 0.25
    // midway between red and amber.
    var conditionColor = health > 0.5f ? Color.Lerp(Amber, Green, (health - 0.5f) / 0.5f)
                                       : Color.Lerp(Red, Amber, health / 0.5f);
    SetColor(_shield, conditionColor);
    _condition.text = (health * 100).ToString("0") + " %";
    _condition.color = conditionColor;

    // The burner tile shows the vent while it is open and the burner is off.
    var burnerPower = airship.BurnerPowerSynced;
    var vent = airship.VentSynced;
    // Power under 0.01 counts as off; the vent shows only while the burner is off.
    var venting = burnerPower < 0.01f && vent > 0.01f;
    var burning = burnerPower >= 0.01f;
    var flame = venting ? HudArt.Vent : burning ? HudArt.Flame : HudArt.FlameOff;
    if (_burner.Icon.sprite != flame) _burner.Icon.sprite = flame;
    // A burner under half power or a vent under half open shrinks the icon to 0.72, stronger
    // burning grows it to 1.15, and every other case keeps it at 1.
    _burner.Icon.rectTransform.localScale = Vector3.one * (burning ? burnerPower < 0.5f ? 0.72f : 1.15f
      : venting && vent < 0.5f ? 0.72f : 1f);
    Show(_burner, venting ? Blue : burning ? Color.white : Grey, venting || burning);
    var burnerName = venting ? "$vb_hud_vent" : "$vb_hud_burner";
    // Localizes only when the label switches between burner and vent; _burnerText starts null, so
    // the first refresh always writes it.
    if (_burnerText != burnerName)
    {
      _burnerText = burnerName;
      _burner.Name.text = Localization.instance.Localize(burnerName);
    }
    // The anchor: green when set, beige when it can reach the ground, grey otherwise.
    var inReach = _groundDistance <= Rules.AnchorMax;
    Show(_anchor, airship.AnchorOn ? Green : inReach ? Beige : Grey, airship.AnchorOn);
    var lampMode = airship.LightMode;
    Show(_lamp, lampMode == AirshipVisuals.LightFog ? Blue : lampMode == AirshipVisuals.LightOn ? Amber : Grey, lampMode != AirshipVisuals.LightOff);
    Show(_logo, airship.LogoLight ? Amber : Grey, airship.LogoLight);

    if (showHints) Hints(airship);
  }
  private static readonly List<string> _flying = new();
  private static readonly List<string> _switches = new();

  private static void Hints(AirshipPhysics airship)
  {
    _flying.Clear();
    _flying.Add("[$KEY_Jump] $vb_key_climb");
    _flying.Add("[$KEY_Crouch] $vb_key_descend");
    _flying.Add("[$KEY_Forward/$KEY_Backward] $vb_key_speed");
    _flying.Add("[$KEY_Left/$KEY_Right] $vb_key_rudder");

    _switches.Clear();
    if (Rules.Horn) _switches.Add($"[{Settings.HornKey.Value}] $vb_hud_horn");
    if (Rules.HasAnchor) _switches.Add($"[{Settings.AnchorKey.Value}] $vb_hud_anchor");
    if (Rules.Searchlight) _switches.Add($"[{Settings.LightKey.Value}] $vb_hud_light");
    if (Rules.LogoLight) _switches.Add($"[{Settings.LogoLightKey.Value}] $vb_hud_logo");

    // Only the switch lines make up the key, as the flying lines are fixed; changed rules or bound
    // keys rebuild the text, and even an empty switch list differs from the null that Refresh
    // sets.
    var key = string.Join("|", _switches);
    if (key == _hintsKey) return;
    _hintsKey = key;
    _hints.text = Lines(_flying) + "\n" + Lines(_switches);

    // Read after the text is set, so it measures the new lines; the label's top sits 4 px above
    // the base height, and the panel grows by the text's height plus 12 px.
    var height = _hints.preferredHeight;
    Place(_hints.rectTransform, Width / 2, HeightBase - 4 + height / 2, new Vector2(Width - 2 * Edge, height));
    Resize(HeightBase + height + 12);
  }

  // Packs the hints into lines that fit the panel's width.
  private static string Lines(List<string> hints)
  {
    // Uses the label's own font settings; dividing by pixelsPerUnit turns the generator's pixel
    // width into panel units.
    var settings = _hints.GetGenerationSettings(Vector2.zero);
    var result = "";
    var line = "";
    foreach (var hint in hints)
    {
      var text = Localization.instance.Localize(hint);
      var trial = line.Length == 0 ? text : line + "  " + text;
      // Breaks only between whole hints joined by two spaces; a hint that starts a line is never
      // split, even if it is wider than the panel.
      if (line.Length > 0 && _hints.cachedTextGeneratorForLayout.GetPreferredWidth(trial, settings) / _hints.pixelsPerUnit > Width - 2 * Edge)
      {
        result += line + "\n";
        trial = text;
      }
      line = trial;
    }
    // No trailing newline; an empty list gives an empty string.
    return result + line;
  }

  private static void Resize(float height)
  {
    _frame.sizeDelta = new Vector2(Width, height);
    // The dark backing is inset 8 px on every side of the new height.
    Place(_dark, Width / 2, height / 2, new Vector2(Width - 16, height - Edge));
  }

  // Which parts the panel shows, from the rules.
  private static int CurrentLayout()
    => (Rules.HasAnchor ? WithAnchor : 0) | (Rules.Searchlight ? WithLamp : 0) |
       (Rules.LogoLight ? WithLogo : 0) | (Rules.NeedsPitch ? WithPitch : 0);

  private static void Layout(int layout)
  {
    _layout = layout;
    _anchorZone.gameObject.SetActive((layout & WithAnchor) != 0);
    // The fuel row shows only with the WithPitch bit; without it the condition pair moves left,
    // nearer the row's middle.
    var fuel = (layout & WithPitch) != 0;
    foreach (var part in new Graphic[] { _fuelIcon, _fuelBar, _fuel })
      part.gameObject.SetActive(fuel);
    Place(_shield.rectTransform, fuel ? 272 : 156, 191, new Vector2(20, 20));
    Place(_condition.rectTransform, fuel ? 312 : 196, 191, new Vector2(120, 24));

    // The shown tiles share the width between them.
    var tiles = new List<Tile> { _burner };
    // The burner is always first and always shown; the others follow in this order when their bit
    // is set, and every part of a hidden tile is deactivated.
    foreach (var (tile, bit) in new[] { (_anchor, WithAnchor), (_lamp, WithLamp), (_logo, WithLogo) })
    {
      var lit = (layout & bit) != 0;
      foreach (var part in new Graphic[] { tile.Back, tile.Frame, tile.Icon, tile.Name })
        part.gameObject.SetActive(lit);
      if (lit) tiles.Add(tile);
    }

    // Splits the 328 px inner width less the gaps: four tiles get (328 - 3 * 5) / 4 = 78.25 px
    // each, a lone burner the whole 328.
    var size = (Width - 2 * Edge - (tiles.Count - 1) * TileGap) / tiles.Count;
    for (var index = 0; index < tiles.Count; index++)
    {
      var x = Edge + index * (size + TileGap) + size / 2;
      Place(tiles[index].Back.rectTransform, x, 245, new Vector2(size, TileHeight));
      Place(tiles[index].Frame.rectTransform, x, 245, new Vector2(size, TileHeight));
      Place(tiles[index].Icon.rectTransform, x, 237, new Vector2(IconSize, IconSize));
      Place(tiles[index].Name.rectTransform, x, 265, new Vector2(size, Edge));
    }

    // The heat gauge fills the burner tile; its marks show the hover temperature.
    _heatX = Edge + size / 2f;
    _heatWidth = size - TileGap;
    // The hover height: 273.5 - 57 * 0.64 ≈ 237 px down; the 7 px marks sit flush inside both
    // edges of the gauge.
    const float mark = TileTop + TileHeight - HeatEdge - (TileHeight - 2 * HeatEdge) * HeatMark;
    Place(_heatLeft.rectTransform, _heatX - _heatWidth / 2 + 3.5f, mark, new Vector2(7, 2));
    Place(_heatRight.rectTransform, _heatX + _heatWidth / 2 - 3.5f, mark, new Vector2(7, 2));
    // Makes the next Heat call place the gauge at its new x and width even if the temperature
    // holds still.
    _heatMoved = true;
  }

  private static Tile NewTile(Sprite icon, string name)
  {
    var tile = new Tile
    {
      Back = Box("Tile", 0, 0, new Vector2(10, 10), TileOff),
      Frame = Box("Frame", 0, 0, new Vector2(10, 10), Line),
      Icon = Icon(icon, 0, 0, IconSize),
      Name = Label("Name", 0, 0, 10, TextAnchor.MiddleCenter)
    };
    // The frame trades Box's rounded fill for the outline sprite at multiplier 1, as Section does.
    tile.Frame.sprite = HudArt.Outline;
    tile.Frame.pixelsPerUnitMultiplier = 1f;
    tile.Back.pixelsPerUnitMultiplier = 1f;
    tile.Name.text = Localization.instance.Localize(name);
    return tile;
  }
  /// <summary>
  /// Lit tiles get the warm background and gold frame and name; the caller picks the icon's color.
  /// </summary>
  private static void Show(Tile tile, Color icon, bool on)
  {
    SetColor(tile.Icon, icon);
    SetColor(tile.Back, on ? TileOn : TileOff);
    SetColor(tile.Frame, on ? Gold : Line);
    SetColor(tile.Name, on ? Gold : Dim);
  }

  // One section's outline.
  private static void Section(float x, float y, float w, float h)
  {
    // Turns the top-left corner into the center that Place expects.
    var section = Box("Section", x + w / 2, y + h / 2, new Vector2(w, h), Line);
    section.sprite = HudArt.Outline;
    section.pixelsPerUnitMultiplier = 1f;
  }

  // Square-root scale, so the heights near the ground get more room on the bar.
  private static float Scale(float meters, float top) => Mathf.Sqrt(Mathf.Clamp01(meters / top)) * BarHeight;

  // The color is only set when it changes.
  private static void SetColor(Graphic graphic, Color color) { if (graphic.color != color) graphic.color = color; }

  private static AirshipPhysics SteeredAirship()
  {
    var player = Player.m_localPlayer;
    var ship = player ? player.GetControlledShip() : null;
    // Null when there is no local player, the player controls no ship, or the ship is not listed
    // in Patches.Airships.
    return ship != null && Patches.Airships.TryGetValue(ship, out var airship) ? airship : null;
  }

  private static void Place(RectTransform rect, float x, float y, Vector2 size)
  {
    // Anchors to the parent's top-left and flips y, so x and y run right and down from that
    // corner; with the default centered pivot they name the element's center.
    rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
    rect.anchoredPosition = new Vector2(x, -y);
    rect.sizeDelta = size;
  }

  private static Image NewImage(string name, Sprite sprite, Color color, Transform parent)
  {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(parent, false);
    var image = go.AddComponent<Image>();
    image.sprite = sprite;
    image.color = color;
    // Not a raycast target, so the HUD catches no mouse clicks.
    image.raycastTarget = false;
    return image;
  }

  private static Image Icon(Sprite sprite, float x, float y, float size)
  {
    var image = NewImage(sprite.name, sprite, Beige, _panel.transform);
    Place(image.rectTransform, x, y, new Vector2(size, size));
    return image;
  }

  private static Image Box(string name, float x, float y, Vector2 size, Color color, Transform parent = null)
  {
    var image = NewImage(name, HudArt.Rounded, color, parent ?? _panel.transform);
    // Sliced, so the rounded corners keep their size at any box size.
    image.type = Image.Type.Sliced;
    image.pixelsPerUnitMultiplier = 4f;
    // Boxes on the panel are placed by their center; boxes inside another element get only a size,
    // and the caller sets their anchors and position.
    if (parent == null) Place(image.rectTransform, x, y, size);
    else image.rectTransform.sizeDelta = size;
    return image;
  }

  // A text with an outline, so it can be read on any background.
  private static Text Label(string name, float x, float y, int size, TextAnchor align, Transform parent = null)
  {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(parent ?? _panel.transform, false);
    var text = go.AddComponent<Text>();
    text.font = GUIManager.Instance.AveriaSerifBold;
    text.fontSize = size;
    text.color = Beige;
    text.alignment = align;
    // Never wrapped or cut by its rect, which is why Lines breaks the hints itself.
    text.horizontalOverflow = HorizontalWrapMode.Overflow;
    text.verticalOverflow = VerticalWrapMode.Overflow;
    text.raycastTarget = false;
    go.AddComponent<Outline>().effectColor = new Color(0, 0, 0, 0.6f);
    // Only labels on the panel get a 120 by 24 px box at x, y; the caller positions labels on
    // other parents.
    if (parent == null) Place(text.rectTransform, x, y, new Vector2(120, 24));
    return text;
  }

  private static GameObject _panel;
  private static RectTransform _frame;                             // the panel, whose height follows the hints
  private static RectTransform _dark;
  private static RectTransform _pointer;                           // the altimeter's pointer
  private static RectTransform _anchorZone;                        // the heights at which the anchor can hold
  private static RectTransform _needle;                            // the dial's needle, rotated
  private static RectTransform _fuelFill;                          // the filling of the fuel gauge
  private static Image _shield;                                    // the condition symbol
  private static Image _fuelFillImage;
  private static Image _fuelIcon;

  private static Tile _burner;
  private static Tile _anchor;
  private static Tile _lamp;
  private static Tile _logo;
  /// <summary>
  /// The mask last applied by Layout; Refresh relayouts when CurrentLayout no longer matches it.
  /// </summary>
  private static int _layout;

  private static Image _dial;
  private static Image _needleImage;
  private static Image _fuelBar;
  private static Image _heat;
  private static Image _heatLeft;
  private static Image _heatRight;
  /// <summary>
  /// The gauge's center x and width, written by Layout and read by Heat.
  /// </summary>
  private static float _heatX;
  private static float _heatWidth;
  /// <summary>
  /// The eased temperature as a share of hover, 1 at hover.
  /// </summary>
  private static float _heatShare;
  private static bool _heatMoved;
  /// <summary>
  /// The speed scale the marks were last written for.
  /// </summary>
  private static float _scale;
  private static string _burnerText;

  private static Text _height;
  private static Text _climb;
  private static Text _speed;
  private static Text _fuel;
  private static Text _condition;
  private static Text _hints;
  private static readonly Text[] _marks = new Text[5];

  /// <summary>
  /// The unscaled time from which Refresh may run again.
  /// </summary>
  private static float _nextText;
  /// <summary>
  /// The eased angle in degrees; it starts at 0, so the needle first swings from straight up to the
  /// reading.
  /// </summary>
  private static float _needleAngle;
  private static float _groundDistance;
  private static bool _hintsShown;
  /// <summary>
  /// The switch key the hint text was built from; null forces a rebuild.
  /// </summary>
  private static string _hintsKey;
}
