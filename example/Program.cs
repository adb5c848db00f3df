// The start: loads the plugin as BepInEx does, starts the stand-in game and plays the player from
// a script, one command a line. Log lines and the messages shown to the player are printed as
// they happen; show, hud and inventory print what a player would see.
//
//   dotnet run --project example -- [--headless] [--server-without-mod] SCRIPT   (SCRIPT: a file, or - for standard input)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using VikingBalloon;

internal static class Program
{
    private static Player _player;

    /// <summary>
    /// Exit codes: 0 when every command ran, 1 when any command threw, 2 when no script was named.
    /// </summary>
    private static int Main(string[] args)
    {
        // Batch mode is set before the plugin is loaded and the game is started, so both see it
        // from the start.
        Application.isBatchMode = args.Contains("--headless");
        // The script is the last argument that does not start with --, so with --headless run.txt
        // it is run.txt; a lone - stands for standard input.
        string script = args.LastOrDefault(a => !a.StartsWith("--"));
        if (script == null)
        {
            System.Console.Error.WriteLine("usage: Example [--headless] [--server-without-mod] SCRIPT");
            return 2;
        }
        var plugins = Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "VikingBalloon.dll"));
        // With --server-without-mod the game is started with an empty GUID list instead of the
        // GUIDs of the plugins just loaded.
        _player = Game.StartGame(args.Contains("--server-without-mod") ? new string[0] : Chainloader.Plugins.Keys);
        PlayerLoop.Frame();
        TextReader input = script == "-" ? System.Console.In : new StreamReader(script);
        // Counts the commands that threw; the script still runs to its end, and any failure turns
        // the exit code to 1.
        int failed = 0;
        for (string line; (line = input.ReadLine()) != null;)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without being echoed.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            System.Console.WriteLine("> " + line);
            // Empty entries are dropped, so runs of spaces between words are fine; c[0] is the
            // command and a missing argument shows up as an index error below.
            try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception error)
            {
                failed++;
                System.Console.WriteLine("! " + error.Message);
            }
        }
        return failed == 0 ? 0 : 1;
    }

    /// <summary>
    /// Numbers are parsed in the invariant culture, so 1.5 reads the same whatever the machine's
    /// locale.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Run(string[] c)
    {
        switch (c[0])
        {
            case "give":
                // give adds the named item prefab with a count; an unknown prefab throws before
                // the inventory is touched.
                _player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(c[1]) ?? throw new ArgumentException("no item " + c[1]), int.Parse(c[2]));
                break;
            case "craft":
                System.Console.WriteLine(_player.Craft(c[1]));
                break;
            case "build":
                System.Console.WriteLine(_player.PlacePiece(c[1], Number(c[2]), Number(c[3])));
                PlayerLoop.Frame();
                break;
            case "helm":
                _player.Interact(Part("helm"), false, false);
                PlayerLoop.Frame();
                break;
            case "leave":
                _player.StopShipControl();
                PlayerLoop.Frame();
                break;
            case "goto":
                _player.TeleportTo(Game.GroundAt(Number(c[1]), Number(c[2])));
                PlayerLoop.Frame();
                break;
            case "hold":
            case "release":
                // hold and release only set the button's state and run no frame, leaving it to the
                // frames of a later command such as wait.
                ZInput.SetButton(c[1], c[0] == "hold");
                break;
            case "press":
                // press takes a KeyCode name spelled as Unity spells it; Enum.Parse is
                // case-sensitive here and throws on an unknown name.
                ZInput.PressKey(Enum.Parse<KeyCode>(c[1]));
                PlayerLoop.Frame();
                break;
            case "forward":
            case "backward":
                ZInput.PressButton(c[0] == "forward" ? "Forward" : "Backward");
                PlayerLoop.Frame();
                PlayerLoop.Frame();
                break;
            case "rudder":
                // Both buttons are set together, so rudder left holds Left and releases Right, and
                // any other word, such as centre, releases both.
                ZInput.SetButton("Left", c[1] == "left");
                ZInput.SetButton("Right", c[1] == "right");
                break;
            case "wait":
                PlayerLoop.Run(Number(c[1]));
                break;
            case "hotbar":
                // Hotbar slots count from 1: hotbar 3 Wood moves the first Wood stack to grid
                // column 2 of row 0.
                _player.GetInventory().MoveItem(Item(c[2]), int.Parse(c[1]) - 1, 0);
                break;
            case "stow":
                // stow moves stacks until the count is met or a move returns 0; with 30 asked and
                // a first move of 20, 10 are left for the next pass. If the item runs out first,
                // Item throws and the command counts as failed.
                Inventory chest = Nearest().GetComponentInChildren<Container>().GetInventory();
                for (int left = int.Parse(c[2]), moved = 1; left > 0 && moved > 0; left -= moved)
                    moved = chest.MoveItemToThis(_player.GetInventory(), Item(c[1]), left);
                break;
            case "use":
                // The part is set as hovered before the item is used, so UseItem sees that part as
                // the hovered object.
                _player.m_hovering = Part(c[2]);
                System.Console.WriteLine("used: " + _player.UseItem(_player.GetInventory(), Item(c[1]), false));
                break;
            case "interact":
                // A third word alt asks for the alternate interaction; any other third word, or
                // none, gives the normal one.
                System.Console.WriteLine("interacted: " + _player.Interact(Part(c[1]), false, c.Length > 2 && c[2] == "alt"));
                break;
            case "look":
                System.Console.WriteLine(Part(c[1]).GetComponent<Hoverable>().GetHoverText());
                break;
            case "config":
                // config sets the entry in memory through its text parser, as a change made in
                // game, raising SettingChanged only when the value differs; edit writes the file
                // instead.
                Setting(c[1], c[2]).SetSerializedValue(Rest(c, 3));
                break;
            case "edit":
                // The section is resolved through Setting first, so 1 becomes the full 1 - heading
                // that Edit matches in the file.
                Edit(Setting(c[1], c[2]).Definition.Section, c[2], Rest(c, 3));
                break;
            case "sync":
                // The value goes to the synchronization manager as if the server had sent it; a
                // false return is reported as no synced setting by that name.
                if (!SynchronizationManager.Instance.ReceiveFromServer(Setting(c[1], c[2]).Definition.Section, c[2], Rest(c, 3)))
                    throw new ArgumentException("no synced setting " + c[1] + " " + c[2]);
                break;
            case "weather":
                // Only the first letter is raised, so clear becomes Clear and the rest of the word
                // is kept as typed.
                EnvMan.instance.SetForceEnvironment(char.ToUpperInvariant(c[1][0]) + c[1].Substring(1));
                break;
            case "wind":
                EnvMan.instance.SetWind(new Vector3(Number(c[1]), 0f, Number(c[2])), Number(c[3]));
                break;
            case "hit":
                var hit = new HitData();
                hit.m_damage.m_damage = Number(c[1]);
                Nearest().GetComponent<WearNTear>().Damage(hit);
                break;
            case "mist":
                ParticleMist.instance.Spawn(Nearest().transform.position, 40f, 200);
                break;
            case "owner":
                // owner me gives the nearest airship's ZDO to this session; any other word gives
                // it to the session id plus one, which is never ours.
                Nearest().GetComponent<ZNetView>().GetZDO().SetOwner(c[1] == "me" ? ZDOMan.GetSessionID() : ZDOMan.GetSessionID() + 1);
                PlayerLoop.Frame();
                break;
            case "show":
                Show(Nearest());
                break;
            case "hud":
                ShowHud();
                break;
            case "inventory":
                // Items are listed row by row, then left to right, and those with at least one
                // icon are marked.
                foreach (ItemDrop.ItemData item in _player.GetInventory().GetAllItems().OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x))
                    System.Console.WriteLine($"  [{item.m_gridPos.x},{item.m_gridPos.y}] {item.m_dropPrefab.name} x{item.m_stack}{(item.m_shared.m_icons.Length > 0 ? " (icon)" : "")}");
                break;
            default:
                throw new ArgumentException("unknown command " + c[0]);
        }
    }

    // Setting values may hold spaces ("FineWood 10, Resin 5").
    private static string Rest(string[] c, int from) => string.Join(" ", c.Skip(from));

    /// <summary>
    /// The plugin's ConfigFile is found by the GUID it was loaded under; the dictionary throws if
    /// the plugin did not load.
    /// </summary>
    private static BepInEx.Configuration.ConfigFile Config => Chainloader.Plugins[Plugin.PluginGuid].Config;

    // A section is named by its number: "1" for "1 - Crafting".
    private static BepInEx.Configuration.ConfigEntryBase Setting(string section, string key)
    {
        // The first key match wins; 1 finds 1 - Crafting but not 10 - anything, because the space
        // and dash must follow the number.
        var found = Config.Keys.FirstOrDefault(d => d.Key == key && (d.Section == section || d.Section.StartsWith(section + " -")));
        return found != null ? Config[found.Section, key] : throw new ArgumentException("no setting " + section + " " + key);
    }

    /// <summary>
    /// Rewrites the value on every line of the section that starts with key =, then writes the file
    /// back. A key not in the file is not added, and the entry in memory is not set by this method.
    /// </summary>
    private static void Edit(string section, string key, string value)
    {
        string path = Config.ConfigFilePath;
        string[] lines = File.ReadAllLines(path);
        string current = "";
        for (int i = 0; i < lines.Length; i++)
        {
            // Any line starting with [ opens a section; Trim strips the brackets, so [1 -
            // Crafting] gives 1 - Crafting.
            if (lines[i].StartsWith("[")) current = lines[i].Trim('[', ']');
            else if (current == section && lines[i].StartsWith(key + " =")) lines[i] = key + " = " + value;
        }
        File.WriteAllLines(path, lines);
    }

    /// <summary>
    /// Finds the first stack whose drop prefab has that name and throws when there is none.
    /// </summary>
    private static ItemDrop.ItemData Item(string prefab) =>
        _player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == prefab) ?? throw new ArgumentException("no " + prefab + " in the inventory");

    /// <summary>
    /// The radius of 100000 reaches any airship in practice; when none is found this throws, and
    /// every command that needs an airship fails with it.
    /// </summary>
    private static AirshipPhysics Nearest() =>
        AirshipPhysics.Nearest(_player.transform.position, 100000f) ?? throw new InvalidOperationException("no airship");

    private static GameObject Part(string name)
    {
        AirshipPhysics airship = Nearest();
        // Only helm, burner and ladder are known names; a known part missing from the airship
        // gives null here, and part.gameObject then throws.
        Component part = name switch
        {
            "helm" => airship.GetComponentInChildren<ShipControlls>(),
            "burner" => airship.GetComponentInChildren<FuelTank>(),
            "ladder" => airship.GetComponentInChildren<RopeLadder>(),
            _ => throw new ArgumentException("no part " + name)
        };
        return part.gameObject;
    }

    /// <summary>
    /// A playing source shows its clip name and volume to two decimals, as in VB_Burner 0.50; a
    /// stopped one shows off.
    /// </summary>
    private static string Sound(AudioSource source) =>
        source.isPlaying ? $"{source.clip.name} {source.volume:0.00}" : "off";

    /// <summary>
    /// Prints one snapshot in fixed lines; the Envelope child, the chest and the ladder must exist,
    /// or a lookup throws before anything is printed.
    /// </summary>
    private static void Show(AirshipPhysics a)
    {
        var visuals = a.GetComponent<AirshipVisuals>();
        var ship = a.GetComponent<Ship>();
        var ladder = a.GetComponentInChildren<RopeLadder>(true);
        var envelope = a.transform.Find("Envelope").GetComponent<Renderer>().sharedMaterial;
        var chest = a.GetComponentInChildren<Container>().GetInventory();
        // FindObjectsOfTypeAll also returns inactive objects, so the course line is found even
        // while hidden.
        var line = Resources.FindObjectsOfTypeAll<LineRenderer>().FirstOrDefault(l => l.name == "VB_CourseLine");
        Vector3 p = a.transform.position, v = a.Velocity;
        System.Console.WriteLine($"  position {p}, {a.MeasureGroundDistance():0.0} m above ground, velocity {v}");
        // The weather is added inside the brackets only when it is not empty; fuel is also printed
        // as whole pieces out of the tank size.
        System.Console.WriteLine($"  temperature {a.TemperatureSynced:0.0} (hover {a.HoverSynced:0.0}{(a.Weather.Length > 0 ? ", " + a.Weather : "")}), burner {a.BurnerPowerSynced:0.00}, vent {a.VentSynced:0.00}, fuel {a.FuelSynced:0.00} ({FuelTank.Pieces(a.FuelSynced)}/{Rules.TankSize})");
        // The ladder's length is the negated y of the left rope's second point, so a point at y
        // -3.2 reads down 3.2 m; a disabled left rope reads up.
        System.Console.WriteLine($"  speed {ship.GetSpeedSetting()}, stage 4 {(a.Stage4 ? "on" : "off")}, thrust {a.Thrust:0.0}, rudder {ship.GetRudderValue():0.00}, anchor {(a.AnchorOn ? "on" : "off")}, ladder {(ladder.m_left.enabled ? $"down {-ladder.m_left.GetPosition(1).y:0.0} m" : "up")}");
        // The searchlight reads fog when active with light mode 2, on when active with any other
        // mode, and off when inactive.
        System.Console.WriteLine($"  searchlight {(visuals.m_searchlight.activeSelf ? a.LightMode == 2 ? "fog" : "on" : "off")}, logo lights {(visuals.m_logoLights.activeSelf ? "on" : "off")}, upgrades [{Localization.instance.Localize(Upgrades.Names(Upgrades.Effective(a.UpgradeBits)))}], livery \"{a.Livery}\" ({envelope.name})");
        // Health is a fraction printed as a whole percent, so 0.756 prints 76%.
        System.Console.WriteLine($"  health {a.Health * 100f:0}%, chest {chest.GetWidth()}x{chest.GetHeight()}, aboard {(ship.HasPlayerOnboard() ? "yes" : "no")}, fire {(ship.m_ashdamageEffects.activeSelf ? "on" : "off")}, mist near {ParticleMist.instance.CountNear(p, 30f)}");
        System.Console.WriteLine($"  sounds: burner {Sound(visuals.m_burnerSound)} (ignitions {visuals.m_burnerSound.OneShots.Count}), engine {Sound(visuals.m_engineSound)}, vent {Sound(visuals.m_ventSound)}, wind {Sound(visuals.m_windSound)}, horn {Sound(visuals.m_hornSound)}");
        System.Console.WriteLine($"  course line {(line != null && line.enabled ? $"{line.GetPosition(0)} -> {line.GetPosition(1)}" : "hidden")}");
    }

    /// <summary>
    /// A missing GUI root, a missing panel and an inactive panel all read hidden; otherwise each
    /// Text child prints on one line, with newlines shown as /.
    /// </summary>
    private static void ShowHud()
    {
        GameObject panel = GUIManager.CustomGUIFront?.transform.Find("VB_AirshipHud")?.gameObject;
        if (panel == null || !panel.activeInHierarchy) System.Console.WriteLine("  panel hidden");
        else
            foreach (Text text in panel.GetComponentsInChildren<Text>())
                System.Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " / "));
        // A missing Hud instance or a missing VB_Stage4 child both read as hidden.
        GameObject arrow = global::Hud.instance?.m_rudderFastForward.transform.Find("VB_Stage4")?.gameObject;
        System.Console.WriteLine("  4th speed arrow " + (arrow != null && arrow.activeInHierarchy ? "shown" : "hidden"));
    }
}
