// One test a job for what the mod adds to the game: loading (1), crafting (2), building (3), costs
// from the config (5), upgrades (16), the helm's hover text (17), and paint and brush (18).
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace VikingBalloon.Tests;

public class ContentJobTests : GameTest
{
    public ContentJobTests(GameFixture game) : base(game)
    {
    }

    /// <summary>
    /// Joins each requirement as item name and amount, so a recipe's cost reads like a config cost
    /// text, for example "Guck 2" or "FineWood 1".
    /// </summary>
    private static string Names(Piece.Requirement[] cost) => string.Join(", ", cost.Select(r => r.m_resItem.name + " " + r.m_amount));

    [Fact]
    public void Job01_LoadsWithItsConfigTextsAndPatches()
    {
        // Loading is proved through the captured log, the config file on disk with all six
        // sections and the airship's default cost line, and the airship's name in English and
        // German.
        Assert.Contains(GameFixture.Log, l => l.Text == "Viking Balloon 0.9.0 loaded");
        string config = File.ReadAllText(Path.Combine("BepInEx", "config", "torterex.vikingballoon.cfg"));
        foreach (string section in new[] { "1 - Crafting", "2 - Upgrades", "3 - Flight", "4 - Damage", "5 - Equipment", "6 - Personal" })
            Assert.Contains("[" + section + "]", config);
        Assert.Contains("VB_Airship = VB_Envelope 1, FineWood 40, IronNails 80, SurtlingCore 4, DragonTear 5", config);
        Assert.Equal("Airship", Localization.instance.Localize("$vb_airship"));
        // The language is switched on the shared Localization instance, so finally restores
        // English even when the German check fails; later tests compare English texts.
        try
        {
            Localization.instance.m_language = "German";
            Assert.Equal("Luftschiff", Localization.instance.Localize("$vb_airship"));
        }
        finally
        {
            Localization.instance.m_language = "English";
        }
        // Gathers the HarmonyPatch attributes of static methods declared directly on each type in
        // the plugin's assembly and resolves each one to its target method; attributes placed on
        // classes or on instance methods are not counted.
        MethodBase[] targets = typeof(Plugin).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            .SelectMany(m => m.GetCustomAttributes<HarmonyPatch>())
            .Select(p => (MethodBase)AccessTools.Method(p.info.declaringType, p.info.methodName)).ToArray();
        // Exactly 15 targets are expected, so adding or removing a patch method changes this
        // number.
        Assert.Equal(15, targets.Length);
        // A target that is not patched yields null patch info, which becomes an empty owner list,
        // so the check fails as an assertion rather than as a null exception.
        Assert.All(targets, t => Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(t)?.Owners ?? []));
    }

    [Fact]
    public void Job02_CraftsEnvelopeAndPitchWithTheirModelsAndIcons()
    {
        // With 19 resin the refusal starts with "Resin 20". Two more make 21. The sorted inventory
        // check below finds only the two crafted items, so every given hide, pelt, scrap, resin,
        // guck and coal was used up by the two recipes.
        Give("TrollHide", 20);
        Give("WolfPelt", 10);
        Give("LeatherScraps", 20);
        Give("Resin", 19);
        Assert.StartsWith("can't craft VB_Envelope, missing: Resin 20", Me.Craft("VB_Envelope"));
        Give("Resin", 2);
        Give("Guck", 1);
        Give("Coal", 2);
        Assert.Equal("crafted VB_Envelope at piece_workbench", Me.Craft("VB_Envelope"));
        Assert.Equal("crafted VB_SwampPitch at piece_workbench", Me.Craft("VB_SwampPitch"));
        Assert.Equal(["VB_Envelope", "VB_SwampPitch"], Me.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name).Order());
        // Each prefab must have no child named model, a mesh with vertices under attach for every
        // listed part, and one icon with at least one pixel more than half opaque, so a fully
        // transparent icon fails.
        foreach (var (item, parts) in new[] { ("VB_Envelope", new[] { "Cloth", "Ropes" }), ("VB_SwampPitch", new[] { "Clay", "Rim", "Pitch", "Rope" }) })
        {
            Transform prefab = ObjectDB.instance.GetItemPrefab(item).transform;
            Assert.True(prefab.Find("model") == null);
            Assert.All(parts, p => Assert.NotEmpty(prefab.Find("attach/" + p).GetComponent<MeshFilter>().sharedMesh.vertices));
            Sprite icon = Assert.Single(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons);
            Assert.Contains(icon.texture.GetPixels(), c => c.a > 0.5f);
        }
    }

    [Fact]
    public void Job03_BuildsOnLandLiftedAndOverWater()
    {
        // Building takes the whole default airship cost out of the inventory and places the land
        // airship at 33.2. After four seconds it rests with no gap to the ground, almost no speed
        // and full health.
        AirshipPhysics land = Build();
        Assert.All(new[] { "VB_Envelope", "FineWood", "IronNails", "SurtlingCore", "DragonTear" }, i => Assert.Equal(0, Count(i)));
        Assert.Equal(33.2f, land.transform.position.y, 0.05f);
        Assert.Equal("Viking", land.GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_creatorName));
        Wait(4f);
        Assert.Equal(0f, land.MeasureGroundDistance());
        Assert.True(land.Velocity.magnitude < 0.05f);
        Assert.Equal(1f, land.Health);

        // Over water the airship sits at 30, the flat sea level of the test world. A wooden floor
        // placed at its x is refused as under water.
        AirshipPhysics sea = Build(sea: true);
        Assert.Equal(30f, sea.transform.position.y, 0.05f);
        Give("Wood", 2);
        Assert.EndsWith("there: under water", Me.PlacePiece("wood_floor", sea.transform.position.x, 40f));
    }

    [Fact]
    public void Job05_CostsFollowTheConfigInGameOnDiskAndFromTheServer()
    {
        // The recipe object is fetched once and read again after each change, so each of the three
        // paths is shown to update its resources in place.
        Recipe pitch = ObjectDB.instance.GetRecipe("VB_SwampPitch");
        Set(Cost("VB_SwampPitch"), "Guck 2");
        Assert.Equal("Guck 2", Names(pitch.m_resources));

        string file = GameFixture.Config.ConfigFilePath;
        // Rewrites only the VB_SwampPitch line of the config file on disk, then waits 1.2 seconds
        // before reading the recipe.
        File.WriteAllLines(file, File.ReadAllLines(file).Select(l => l.StartsWith("VB_SwampPitch =") ? "VB_SwampPitch = Coal 3" : l));
        Wait(1.2f);
        Assert.Equal("Coal 3", Names(pitch.m_resources));

        Piece airship = PrefabManager.Instance.GetPrefab("VB_Airship").GetComponent<Piece>();
        Set(Cost("VB_Airship"), Cost("VB_Airship").GetSerializedValue());
        // The server's value replaces the local one, and the airship piece's cost follows it.
        Assert.True(SynchronizationManager.Instance.ReceiveFromServer("1 - Crafting", "VB_Airship", "FineWood 1"));
        Assert.Equal("FineWood 1", Names(airship.m_resources));
    }

    [Fact]
    public void Job16_UpgradesAreCraftedAndInstalledAtTheHelmOrFromTheHotbar()
    {
        AirshipPhysics airship = Build();
        GameObject helm = Part<ShipControlls>(airship).gameObject;
        Give("FineWood", 20);
        Give("BlackMetal", 30);
        Give("LinenThread", 10);
        Give("SurtlingCore", 6);
        Give("YagluthDrop", 1);
        // The cargo kit is made at the workbench and the engine kit at the forge, from the
        // materials given just above.
        Assert.Equal("crafted VB_Kit_Cargo at piece_workbench", Me.Craft("VB_Kit_Cargo"));
        Assert.Equal("crafted VB_Kit_Engine at forge", Me.Craft("VB_Kit_Engine"));
        Assert.True(Use("VB_Kit_Cargo", helm));
        Assert.Contains("Upgrade installed: cargo hold", Messages);
        Wait(0.1f);
        Inventory chest = Part<Container>(airship).GetInventory();
        // After a short wait the installed cargo hold gives the airship's chest 6 by 3 slots.
        Assert.Equal((6, 3), (chest.GetWidth(), chest.GetHeight()));
        // A second cargo kit is refused with a message, and the kit is not used, so the count
        // stays 1.
        Give("VB_Kit_Cargo", 1);
        Assert.True(Use("VB_Kit_Cargo", helm));
        Assert.Contains("This airship has it already", Messages);
        Assert.Equal(1, Count("VB_Kit_Cargo"));

        Refuel(airship, 5);
        Helm(airship);
        // The engine kit is moved to slot 0,0, the first hotbar slot, so pressing 1 at the helm
        // installs it and uses it up.
        Me.GetInventory().MoveItem(Me.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == "VB_Kit_Engine"), 0, 0);
        Press(KeyCode.Alpha1);
        Assert.Equal(0, Count("VB_Kit_Engine"));
        Speed("Forward", 4);
        Wait(2.5f);
        Assert.True(airship.Stage4);
        // A thrust of 13 agrees with the rule tests, where stage 4 is 1.3 times MaxThrust (6.5 at
        // Speed 50, 13.65 at 105). At 100 percent that gives 10 × 1.3.
        Assert.Equal(13f, airship.Thrust, 0.01f);
        Assert.True(Hud.instance.m_rudderFastForward.transform.Find("VB_Stage4").gameObject.activeInHierarchy);
        // One step back leaves stage 4 but keeps the game's Full setting, so stage 4 sits above
        // Full.
        Speed("Backward");
        Assert.False(airship.Stage4);
        Assert.Equal(Ship.Speed.Full, airship.GetComponent<Ship>().GetSpeedSetting());
    }

    [Fact]
    public void Job17_HelmShowsHintOwnerUpgradesAndLivery()
    {
        AirshipPhysics airship = Build();
        GameObject helm = Part<ShipControlls>(airship).gameObject;
        // The hover text is the piece name, the Use hint with the key that Localization gives for
        // Use, the 1-8 hint, and the owner taken from the creator name.
        const string Start = "Helm\n[<color=yellow><b>E</b></color>] Use\n[<color=yellow><b>1-8</b></color>] Install upgrade or paint\n" +
            "<color=#c8b48c>Owner: Viking</color>";
        Assert.Equal(Start, Hover(helm));
        Give("VB_Kit_Ceramic", 1);
        Give("VB_Kit_Cargo", 1);
        Give("VB_Paint_Blue", 1);
        Use("VB_Kit_Ceramic", helm);
        Use("VB_Kit_Cargo", helm);
        Use("VB_Paint_Blue", helm);
        // Upgrades are listed as cargo hold, then ceramic envelope, even though ceramic was
        // installed first. Blue paint reads as the livery "blue and white".
        Assert.Equal(Start + "\n<color=#c8b48c>Upgrades: cargo hold, ceramic envelope</color>\n<color=#c8b48c>Livery: blue and white</color>", Hover(helm));
    }

    [Fact]
    public void Job18_PaintsAndBrushDressTheEnvelope()
    {
        AirshipPhysics airship = Build();
        GameObject helm = Part<ShipControlls>(airship).gameObject;
        Renderer envelope = airship.transform.Find("Envelope").GetComponent<Renderer>();
        Give("QueensJam", 2);
        Give("Raspberry", 10);
        Give("BoneFragments", 10);
        // Both paints are made at the mead cauldron from the jam, raspberries and bone fragments
        // given above.
        Assert.Equal("crafted VB_Paint_Red at piece_MeadCauldron", Me.Craft("VB_Paint_Red"));
        Assert.Equal("crafted VB_Paint_White at piece_MeadCauldron", Me.Craft("VB_Paint_White"));
        // An extra red pot is given so one is left for the repeated use below. The wait after each
        // use lets the envelope change before it is checked.
        Give("VB_Paint_Red", 1);
        Use("VB_Paint_Red", helm);
        Wait(1.1f);
        Assert.Equal("red", airship.Livery);
        Assert.Contains("Painted: red and white", Messages);
        Assert.Equal("VB_Envelope_red", envelope.sharedMaterial.name);
        var cloth = (Texture2D)envelope.sharedMaterial.mainTexture;
        // Two texels on row 5 have different red values, 0.62 and 0.87, so the cloth is a
        // two-colour texture and not one flat tint.
        Assert.Equal(0.62f, cloth.GetPixel(16, 5).r, 0.01f);
        Assert.Equal(0.87f, cloth.GetPixel(48, 5).r, 0.01f);
        // Painting the same livery again is refused and the pot is not used, so one remains.
        Use("VB_Paint_Red", helm);
        Assert.Contains("The airship already has this livery", Messages);
        Assert.Equal(1, Count("VB_Paint_Red"));
        // White paint sets the livery back to the empty string and restores the plain VB_Envelope
        // material.
        Use("VB_Paint_White", helm);
        Wait(1.1f);
        Assert.Equal(("", "VB_Envelope"), (airship.Livery, envelope.sharedMaterial.name));

        // The brush steps through the own designs in order, counting up to three, and the brush
        // itself is not used up.
        Give("VB_Brush", 1);
        Use("VB_Brush", helm);
        Wait(1.1f);
        Assert.Contains("Painted: Alpha (1/3)", Messages);
        Assert.Equal("VB_Envelope_alpha", envelope.sharedMaterial.name);
        Assert.EndsWith("<color=#c8b48c>Livery: Alpha</color>", Hover(helm));
        Use("VB_Brush", helm);
        Wait(1.1f);
        // The second design, bad, cannot be loaded, so the envelope stays plain and the loader
        // logs the reason.
        Assert.Contains("Painted: bad (2/3)", Messages);
        Assert.Equal("VB_Envelope", envelope.sharedMaterial.name);
        Assert.Contains(GameFixture.Log, l => l.Text == "bad.livery.png: not a picture, or larger than 2048 pixels");
        Assert.Equal(1, Count("VB_Brush"));
    }
}
