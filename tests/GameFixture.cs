// The one game all in-process tests share: a fresh working folder with the design pictures the
// tests need, the plugin loaded as the start loads it, the stand-in game started with the plugin
// on the server, and every log line and player message kept. Also the base class of the tests:
// a clean player before each test, and after it the helm left, the airships built removed and
// the settings changed put back.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VikingBalloon.Tests;

/// <summary>
/// One GameFixture is made for the "Game" collection and handed to every test class in it, so the
/// game starts once for the whole run.
/// </summary>
[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture>
{
}

public sealed class GameFixture : IDisposable
{
    /// <summary>
    /// Static so the static helpers of GameTest can reach them; they grow for the whole run, and
    /// each test reads only past the marks it took.
    /// </summary>
    internal static readonly List<(LogLevel Level, string Text)> Log = [];
    internal static readonly List<string> Messages = [];
    internal static Player Player;

    private readonly string _folder = Directory.CreateTempSubdirectory("vb-tests-").FullName;

    public GameFixture()
    {
        // Relative paths from here on, the design folder included, land inside the temporary
        // folder.
        Environment.CurrentDirectory = _folder;
        string designs = Directory.CreateDirectory(Path.Combine("BepInEx", "config", "VikingBalloon")).FullName;
        // The designs cover two valid 4 × 4 pictures, bytes that are not a picture, one 2049
        // pixels wide, one named only .livery.png and one without the .livery part.
        File.WriteAllBytes(Path.Combine(designs, "Alpha.livery.png"), Png(4, 4));
        File.WriteAllBytes(Path.Combine(designs, "bad.livery.png"), Encoding.ASCII.GetBytes("no picture"));
        File.WriteAllBytes(Path.Combine(designs, "huge.livery.png"), Png(2049, 1));
        File.WriteAllBytes(Path.Combine(designs, "Red.livery.png"), Png(4, 4));
        File.WriteAllBytes(Path.Combine(designs, ".livery.png"), Png(4, 4));
        File.WriteAllBytes(Path.Combine(designs, "notes.png"), Png(4, 4));
        // Both handlers are attached before the plugin loads, so lines and messages from loading
        // and starting are kept as well.
        Logger.LogWritten += (level, _, text) => Log.Add((level, text));
        MessageHud.Shown += Messages.Add;
        Chainloader.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "VikingBalloon.dll"));
        Player = Game.StartGame(Chainloader.Plugins.Keys);
        PlayerLoop.Frame();
    }

    public void Dispose() => Directory.Delete(_folder, true);

    internal static ConfigFile Config => Chainloader.Plugins[Plugin.PluginGuid].Config;

    // A red RGBA picture, as a PNG file holds it.
    internal static byte[] Png(int width, int height)
    {
        // Each row starts with filter byte 0, then 4 bytes a pixel, so a 4 × 4 picture is 4 × (1 +
        // 16) = 68 bytes before compression.
        var rows = new MemoryStream();
        for (int y = 0; y < height; y++)
        {
            rows.WriteByte(0);
            for (int x = 0; x < width; x++)
                rows.Write([200, 30, 30, 255]);
        }
        var packed = new MemoryStream();
        // leaveOpen keeps packed usable after the ZLibStream is disposed, and the using block must
        // end before ToArray because disposing writes the last compressed bytes.
        using (var zlib = new ZLibStream(packed, CompressionLevel.Fastest, true))
            rows.WriteTo(zlib);
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        // IHDR holds width and height big-endian, bit depth 8, colour type 6 for RGBA, then
        // compression, filter and interlace methods 0.
        Chunk(png, "IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 6, 0, 0, 0]);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    /// <summary>
    /// The chunk's length counts only the data, while its CRC covers the type and the data.
    /// </summary>
    private static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
        // Bitwise CRC-32 with the reflected polynomial: (uint)-(int)(crc & 1) is all ones when the
        // low bit is set and 0 otherwise, so the polynomial is XORed in only then; the result is
        // complemented at the end.
        uint crc = 0xFFFFFFFF;
        foreach (byte b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
        }
        png.Write(BigEndian(data.Length));
        png.Write(body);
        png.Write(BigEndian((int)~crc));
    }

    private static byte[] BigEndian(int value)
    {
        byte[] bytes = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(bytes, value);
        return bytes;
    }
}

/// <summary>
/// Every test class joins the "Game" collection, so tests run one at a time against the same game;
/// xUnit makes a new instance for each test, and Dispose undoes what that test did.
/// </summary>
[Collection("Game")]
public abstract class GameTest : IDisposable
{
    private static readonly string[] Buttons = ["Jump", "Crouch", "Left", "Right"];
    /// <summary>
    /// Static and never reset, so each Build in the run gets a spot no earlier airship used.
    /// </summary>
    private static int _spots;
    private readonly List<AirshipPhysics> _built = [];
    private readonly List<(ConfigEntryBase Entry, string Value)> _changed = [];
    private readonly int _logMark;
    private readonly int _messageMark;

    protected GameTest(GameFixture game)
    {
        Me.GetInventory().GetAllItems().Clear();
        Reset();
        // Marks are taken after Reset, so Messages and Warnings hold only what this test produced.
        _logMark = GameFixture.Log.Count;
        _messageMark = GameFixture.Messages.Count;
    }

    public void Dispose()
    {
        // Reset leaves the helm before settings are restored and airships removed; Object.Destroy
        // takes effect at the end of the frame, hence the last frame.
        Reset();
        for (int i = _changed.Count - 1; i >= 0; i--)
            _changed[i].Entry.SetSerializedValue(_changed[i].Value);
        foreach (AirshipPhysics airship in _built)
            if (airship != null)
                UnityEngine.Object.Destroy(airship.gameObject);
        PlayerLoop.Frame();
    }

    private static void Reset()
    {
        foreach (string button in Buttons)
            ZInput.SetButton(button, false);
        EnvMan.instance.SetForceEnvironment("Clear");
        EnvMan.instance.SetWind(Vector3.forward, 0f);
        Me.StopShipControl();
        Me.TeleportTo(Game.GroundAt(-10f, 0f));
        // Clears the part the player looked at, so a later interaction or Use does not reach an
        // airship from another test.
        Me.m_hovering = null;
        PlayerLoop.Frame();
    }

    protected static Player Me => GameFixture.Player;
    protected IEnumerable<string> Messages => GameFixture.Messages.Skip(_messageMark);
    protected IEnumerable<string> Warnings => GameFixture.Log.Skip(_logMark).Where(l => l.Level == LogLevel.Warning).Select(l => l.Text);

    protected static void Wait(float seconds) => PlayerLoop.Run(seconds);

    protected static void Give(string item, int amount) =>
        Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

    protected static int Count(string item) =>
        Me.GetInventory().GetAllItems().Where(i => i.m_dropPrefab.name == item).Sum(i => i.m_stack);

    // Changes a setting for this test only.
    protected void Set(ConfigEntryBase entry, object value)
    {
        // Only the first change records the original, so several Sets in one test still restore
        // the value from before it.
        if (!_changed.Exists(c => c.Entry == entry))
            _changed.Add((entry, entry.GetSerializedValue()));
        // Invariant culture writes decimals with a point whatever the machine's locale; bools and
        // enums go in as their names.
        entry.SetSerializedValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }

    protected static ConfigEntryBase Cost(string prefab) => GameFixture.Config["1 - Crafting", prefab];

    // Places an airship with the hammer at a spot of its own (100 m from any other, on land or at
    // sea, unless x is given), the player standing beside it.
    private protected AirshipPhysics Build(bool sea = false, float z = 0f, float x = 0f)
    {
        // Without x, spot n lies at ±(150 + 100 × (n mod 45)) and 300 m further south for each
        // full 45: spot 46 on land is x = −250, z − 300. A given x still uses up a spot number.
        int spot = _spots++;
        if (x == 0f)
        {
            x = (sea ? 1f : -1f) * (150f + 100f * (spot % 45));
            z -= 300f * (spot / 45);
        }
        Give("VB_Envelope", 1);
        Give("FineWood", 40);
        Give("IronNails", 80);
        Give("SurtlingCore", 4);
        Give("DragonTear", 5);
        Me.TeleportTo(Game.GroundAt(x - 8f, z));
        Assert.StartsWith("built VB_Airship", Me.PlacePiece("VB_Airship", x, z));
        PlayerLoop.Frame();
        AirshipPhysics airship = AirshipPhysics.Nearest(new Vector3(x, 31f, z), 5f);
        _built.Add(airship);
        return airship;
    }

    // Built and settled, with pitch in the tank and the player at the helm.
    private protected AirshipPhysics Board(bool sea = false, float z = 0f, float x = 0f)
    {
        AirshipPhysics airship = Build(sea, z, x);
        Wait(4f);
        Refuel(airship, 10);
        Helm(airship);
        return airship;
    }

    private protected static T Part<T>(AirshipPhysics airship) where T : Component => airship.GetComponentInChildren<T>(true);

    private protected static void Helm(AirshipPhysics airship)
    {
        Me.Interact(Part<ShipControlls>(airship).gameObject, false, false);
        PlayerLoop.Frame();
    }

    // Fills the tank with pitch the player carries.
    private protected static void Refuel(AirshipPhysics airship, int pieces)
    {
        Give("VB_SwampPitch", pieces);
        Me.Interact(Part<FuelTank>(airship).gameObject, false, true);
    }

    protected static void Hold(string button, float seconds)
    {
        ZInput.SetButton(button, true);
        Wait(seconds);
        ZInput.SetButton(button, false);
    }

    protected static void Press(KeyCode key)
    {
        ZInput.PressKey(key);
        PlayerLoop.Frame();
    }

    protected static string Hover(GameObject part) => part.GetComponent<Hoverable>().GetHoverText();

    private protected static void Hit(AirshipPhysics airship, float damage)
    {
        var hit = new HitData();
        // Only plain damage is set; on a scale of 1000 health points, 100 takes 0.1.
        hit.m_damage.m_damage = damage;
        airship.GetComponent<WearNTear>().Damage(hit);
    }

    protected static void Speed(string button, int presses = 1)
    {
        for (int i = 0; i < presses; i++)
        {
            ZInput.PressButton(button);
            PlayerLoop.Frame();
            PlayerLoop.Frame();
        }
    }

    // Uses an inventory item on a part of the airship, as the player looking at it.
    protected static bool Use(string item, GameObject part)
    {
        // Setting the hovered part first is what points UseItem at it.
        Me.m_hovering = part;
        return Me.UseItem(Me.GetInventory(), Me.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == item), false);
    }
}
