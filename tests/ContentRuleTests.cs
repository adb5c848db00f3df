// The rules and error paths under the content jobs: the cost text and when a recipe is offered
// (Recipes), the own designs (Designs, Liveries.Cloth), the upgrade modes (Upgrades), the fuel
// tank's limits (FuelTank), the Damage setting (DamagePatches) and the percent settings (Rules).
using System.Linq;
using UnityEngine;
using Xunit;

namespace VikingBalloon.Tests;

public class ContentRuleTests : GameTest
{
    /// <summary>
    /// The swamp pitch's own cost, which stays in place whenever a cost text can't be read.
    /// </summary>
    private const string OwnPitchCost = "Guck 1, Coal 2, Resin 1";
    private const string PitchWarning = "Costs: can't read VB_SwampPitch, there our own costs stay";

    public ContentRuleTests(GameFixture game) : base(game)
    {
    }

    /// <summary>
    /// Reads the pitch recipe's current cost in the same item-and-amount form as the config text.
    /// </summary>
    private static string PitchCost => string.Join(", ", ObjectDB.instance.GetRecipe("VB_SwampPitch").m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));

    /// <summary>
    /// An empty text gives a recipe with no cost and no warning, and spaces and empty entries are
    /// dropped; 9999 is still accepted. An unknown item, an amount of 0 or 10000, a word or a
    /// second number as the amount, or one bad entry among good ones rejects the whole text: the
    /// own cost stays and one warning is logged.
    /// </summary>
    [Theory]
    [InlineData("", "")]
    [InlineData(" Guck 9999 ,, Coal  1 ", "Guck 9999, Coal 1")]
    [InlineData("Nothing 2", OwnPitchCost)]
    [InlineData("Guck 0", OwnPitchCost)]
    [InlineData("Guck 10000", OwnPitchCost)]
    [InlineData("Guck two", OwnPitchCost)]
    [InlineData("Guck 2 3", OwnPitchCost)]
    [InlineData("Coal 3, Nothing 1", OwnPitchCost)]
    public void CostTextIsTakenOrOurOwnCostStaysWithAWarning(string text, string cost)
    {
        Set(Cost("VB_SwampPitch"), text);
        Assert.Equal(cost, PitchCost);
        Assert.Equal(cost == OwnPitchCost ? 1 : 0, Warnings.Count(w => w == PitchWarning));
    }

    [Fact]
    public void UnreadableCostWarnsOnceUntilItIsReadableAgain()
    {
        // Two unreadable texts in a row warn once, and a change to another item adds no warning. A
        // readable text in between resets this, so the next bad text warns again, two warnings in
        // all. That bad text then restores the own cost, not "Coal 1", the last readable one.
        Set(Cost("VB_SwampPitch"), "Nothing 1");
        Set(Cost("VB_SwampPitch"), "Nothing 2");
        Set(Cost("VB_Envelope"), "Resin 1");
        Assert.Single(Warnings, PitchWarning);
        Set(Cost("VB_SwampPitch"), "Coal 1");
        Set(Cost("VB_SwampPitch"), "Nothing 1");
        Assert.Equal(2, Warnings.Count(w => w == PitchWarning));
        Assert.Equal(OwnPitchCost, PitchCost);
    }

    /// <summary>
    /// Each row names a setting under which the item has no use: no pitch needed, cargo hold
    /// included, engine off, searchlight off, or damage off. The recipe is enabled before the
    /// setting changes and offers nothing after.
    /// </summary>
    [Theory]
    [InlineData("VB_SwampPitch", "3 - Flight", "PitchSeconds", "0")]
    [InlineData("VB_Kit_Cargo", "2 - Upgrades", "CargoHold", "Included")]
    [InlineData("VB_Kit_Engine", "2 - Upgrades", "Engine", "Off")]
    [InlineData("VB_Kit_FogBreaker", "5 - Equipment", "Searchlight", "false")]
    [InlineData("VB_Kit_Ceramic", "4 - Damage", "Damage", "0")]
    [InlineData("VB_Kit_Burner", "3 - Flight", "PitchSeconds", "0")]
    public void RecipeIsOfferedOnlyWhileItIsUseful(string item, string section, string key, string value)
    {
        Assert.True(ObjectDB.instance.GetRecipe(item).m_enabled);
        Set(GameFixture.Config[section, key], value);
        Assert.Equal("no recipe for " + item, Me.Craft(item));
    }

    [Fact]
    public void DesignsAreNamedByTheirLowercaseTitleAndTakenNamesRefused()
    {
        // Names are lowercase and sorted. "Red.livery.png" and the file with an empty name are
        // refused with a log line and left out. Three designs remain, so the brush recipe is
        // offered.
        Assert.Equal(["alpha", "bad", "huge"], Designs.Names);
        Assert.Contains(GameFixture.Log, l => l.Text == "Red.livery.png: this name can't be used, please rename the picture");
        Assert.Contains(GameFixture.Log, l => l.Text == ".livery.png: this name can't be used, please rename the picture");
        Assert.Contains(GameFixture.Log, l => l.Text == "3 own designs: alpha, bad, huge");
        Assert.True(ObjectDB.instance.GetRecipe("VB_Brush").m_enabled);
    }

    /// <summary>
    /// The .livery.png ending is removed whatever its case, together with any folder. A bare design
    /// name gives its title with a capital, as in Alpha. A name without that ending stays whole.
    /// </summary>
    [Theory]
    [InlineData("alpha", "Alpha")]
    [InlineData("somewhere/Sky.LIVERY.PNG", "Sky")]
    [InlineData("plain.png", "plain.png")]
    public void TitleIsTheFileNameWithoutItsEnding(string name, string title)
    {
        Assert.Equal(title, Designs.Title(name));
    }

    /// <summary>
    /// Next returns the design after current and its position counted from 1. The empty livery
    /// starts at alpha (1), and huge, the last of three, wraps back to alpha (1).
    /// </summary>
    [Theory]
    [InlineData("", "alpha", 1)]
    [InlineData("alpha", "bad", 2)]
    [InlineData("huge", "alpha", 1)]
    public void NextDesignFollowsInOrderAndWraps(string current, string next, int number)
    {
        Assert.Equal(next, Designs.Next(current, out int at));
        Assert.Equal(number, at);
    }

    /// <summary>
    /// Empty and white give the plain cloth. A paint such as camo, or a readable design, gives its
    /// own material. A bad, oversized or missing design gives the plain cloth. Cloth is called
    /// twice to show that its warning appears once, not once per call.
    /// </summary>
    [Theory]
    [InlineData("", "VB_Envelope", null)]
    [InlineData("white", "VB_Envelope", null)]
    [InlineData("camo", "VB_Envelope_camo", null)]
    [InlineData("alpha", "VB_Envelope_alpha", null)]
    [InlineData("bad", "VB_Envelope", "bad.livery.png: not a picture, or larger than 2048 pixels")]
    [InlineData("huge", "VB_Envelope", "huge.livery.png: not a picture, or larger than 2048 pixels")]
    [InlineData("ghost", "VB_Envelope", "Design ghost isn't in BepInEx/config/VikingBalloon, the airship looks unpainted here")]
    public void ClothIsThePaintOrPictureElseThePlainClothWithOneWarning(string livery, string material, string warning)
    {
        var plain = new Material(Shader.Find("Standard")) { name = "VB_Envelope" };
        Assert.Equal(material, Liveries.Cloth(livery, plain).name);
        Assert.Equal(material, Liveries.Cloth(livery, plain).name);
        if (warning != null)
            Assert.Single(GameFixture.Log, l => l.Text == warning);
    }

    /// <summary>
    /// Installed and effective values are Upgrades bit flags. In Craft mode nothing installed gives
    /// nothing, while Included adds the fog breaker anyway. Off drops the engine from Cargo |
    /// Engine, but an Off cargo hold stays in Cargo | Ceramic.
    /// </summary>
    [Theory]
    [InlineData(0, "CargoHold", "Craft", 0)]
    [InlineData(0, "FogBreaker", "Included", Upgrades.FogBreaker)]
    [InlineData(Upgrades.Cargo | Upgrades.Engine, "Engine", "Off", Upgrades.Cargo)]
    [InlineData(Upgrades.Cargo | Upgrades.Ceramic, "CargoHold", "Off", Upgrades.Cargo | Upgrades.Ceramic)]
    public void EffectiveUpgradesFollowTheModesAndCargoIsKept(int installed, string key, string mode, int effective)
    {
        Set(GameFixture.Config["2 - Upgrades", key], mode);
        Assert.Equal(effective, Upgrades.Effective(installed));
    }

    [Fact]
    public void SwitchedOffKitIsRefusedAndKept()
    {
        AirshipPhysics airship = Build();
        Set(Settings.Engine, UpgradeMode.Off);
        Give("VB_Kit_Engine", 1);
        // Use returns true because the kit is handled, yet the kit stays in the inventory and no
        // upgrade bit is set.
        Assert.True(Use("VB_Kit_Engine", Part<ShipControlls>(airship).gameObject));
        Assert.Contains("This upgrade is switched off on this server", Messages);
        Assert.Equal((1, 0), (Count("VB_Kit_Engine"), airship.UpgradeBits));
    }

    [Fact]
    public void IncludedCargoHoldIsStoredSoItStaysWhenSwitchedOff()
    {
        // Included mode writes the cargo bit on the new airship, so switching the hold to Off
        // later keeps both the bit and the 6 by 3 chest.
        Set(Settings.CargoHold, UpgradeMode.Included);
        AirshipPhysics airship = Build();
        Wait(0.5f);
        Assert.Equal(Upgrades.Cargo, airship.UpgradeBits);
        Set(Settings.CargoHold, UpgradeMode.Off);
        Wait(0.5f);
        Inventory chest = Part<Container>(airship).GetInventory();
        Assert.Equal((true, 6, 3), (airship.Has(Upgrades.Cargo), chest.GetWidth(), chest.GetHeight()));
    }

    /// <summary>
    /// Traced rows: size 30 at level 28 takes 2 of 5 pieces to fill up exactly, leaving 3. At 29.5
    /// a whole piece no longer fits, so the tank reports full and takes nothing. Size 5 at 0.5
    /// takes all 3. With all false only one piece goes in, from 3.5 to 4.5. An empty inventory
    /// gives the no-pitch message.
    /// </summary>
    [Theory]
    [InlineData(30, 0f, 0, true, 0f, "You have no swamp pitch")]
    [InlineData(30, 28f, 5, true, 30f, null)]
    [InlineData(30, 29.5f, 5, true, 29.5f, "The tank is full")]
    [InlineData(5, 0.5f, 3, true, 3.5f, null)]
    [InlineData(30, 3.5f, 10, false, 4.5f, null)]
    public void TankTakesWholePiecesUpToItsSize(int size, float level, int carried, bool all, float after, string message)
    {
        Set(Settings.TankSize, size);
        AirshipPhysics airship = Build();
        airship.GetComponent<ZNetView>().GetZDO().Set(FuelTank.FuelKey, level);
        Give("VB_SwampPitch", carried);
        Assert.Equal(message == null, Me.Interact(Part<FuelTank>(airship).gameObject, false, all));
        Assert.Equal(after, FuelTank.Level(airship.GetComponent<ZNetView>()));
        // Pieces taken equal the whole-number rise in level, for example 30 minus 28 is 2.
        Assert.Equal(carried - (int)(after - level), Count("VB_SwampPitch"));
        Assert.Equal(message == null ? [] : new[] { message }, Messages);
    }

    /// <summary>
    /// A started piece counts as whole, so 1.01 shows 2, but 0.0005 still shows 0.
    /// </summary>
    [Theory]
    [InlineData(0.0005f, 0)]
    [InlineData(1f, 1)]
    [InlineData(1.01f, 2)]
    public void TankShowsStartedPiecesAsWhole(float level, int pieces)
    {
        Assert.Equal(pieces, FuelTank.Pieces(level));
    }

    [Fact]
    public void NoPitchIsNeededAtPitchSecondsZero()
    {
        // With PitchSeconds at 0 the burner shows only its name and accepts neither interaction
        // nor pitch. Holding Jump still brings it to full power, and the fuel stays at 30.
        Set(Settings.PitchSeconds, 0);
        AirshipPhysics airship = Build();
        GameObject burner = Part<FuelTank>(airship).gameObject;
        Give("VB_SwampPitch", 1);
        Assert.Equal("Burner", Hover(burner));
        Assert.False(Me.Interact(burner, false, false));
        Assert.False(Use("VB_SwampPitch", burner));
        Wait(4f);
        Helm(airship);
        Hold("Jump", 2f);
        Assert.Equal((1f, 30f), (airship.BurnerPower, airship.Fuel));
    }

    /// <summary>
    /// A 100-point hit costs 10 percent at 100, 25 percent at 250, and nothing at 0. ApplyDamage, a
    /// loss without a hit, returns whether it did damage and takes the same share again: at 250,
    /// health goes from 0.75 to 0.5.
    /// </summary>
    [Theory]
    [InlineData(0, 1f)]
    [InlineData(100, 0.9f)]
    [InlineData(250, 0.75f)]
    public void DamageSettingScalesHitsAndDamageWithoutHit(int percent, float afterHit)
    {
        Set(Settings.Damage, percent);
        AirshipPhysics airship = Build();
        Hit(airship, 100f);
        Assert.Equal(afterHit, airship.Health, 0.001f);
        Assert.Equal(percent > 0, airship.GetComponent<WearNTear>().ApplyDamage(100f));
        Assert.Equal(1f - 2f * (1f - afterHit), airship.Health, 0.001f);
    }

    [Fact]
    public void DamageSettingLeavesOtherPiecesAlone()
    {
        // Even at Damage 0 a plain wooden floor loses 10 percent to a 100-point hit. The floor is
        // placed at -4900 so it can be found by position, and finally destroys it so it does not
        // remain for later tests.
        Set(Settings.Damage, 0);
        Give("Wood", 2);
        Assert.StartsWith("built wood_floor", Me.PlacePiece("wood_floor", -4900f, -4900f));
        WearNTear floor = ZNetScene.instance.Instances.Single(v => v.transform.position.x == -4900f).GetComponent<WearNTear>();
        try
        {
            var hit = new HitData();
            hit.m_damage.m_damage = 100f;
            floor.Damage(hit);
            Assert.Equal(0.9f, floor.GetHealthPercentage(), 0.001f);
        }
        finally
        {
            Object.Destroy(floor.gameObject);
        }
    }

    /// <summary>
    /// Speed 50 and 105 give MaxThrust 5 and 10.5, with stage 4 at 1.3 times that; 999 stops at 15,
    /// 19.5 and 36. PitchSeconds 0 gives Rules.PitchSeconds 1, and the middle slot is 1 only when
    /// NeedsPitch is false.
    /// </summary>
    [Theory]
    [InlineData("Speed", 50, 5f, 6.5f, 24f)]
    [InlineData("Speed", 105, 10.5f, 13.65f, 28f)]
    [InlineData("Speed", 999, 15f, 19.5f, 36f)]
    [InlineData("BurnerPower", 200, 20f, 170f, 2f)]
    [InlineData("Turn", 200, 36f, 36f, 36f)]
    [InlineData("Wind", 150, 12f, 12f, 12f)]
    [InlineData("Damage", 300, 3f, 3f, 3f)]
    [InlineData("PitchSeconds", 0, 1f, 1f, 1f)]
    public void PercentSettingsBecomeTheFlightNumbers(string key, int value, float first, float second, float third)
    {
        // The entry is found by key alone across all sections, so Single fails if a key appears in
        // more than one section.
        Set(GameFixture.Config.Keys.Where(d => d.Key == key).Select(d => GameFixture.Config[d.Section, key]).Single(), value);
        float[] rules = key switch
        {
            "Speed" => [Rules.MaxThrust, Rules.Stage4Thrust, Rules.SpeedScale],
            "BurnerPower" => [Rules.HeatRate, Rules.MaxTemperature, Rules.BurnerUse],
            "Turn" => [Rules.TurnRate, Rules.TurnRate, Rules.TurnRate],
            "Wind" => [Rules.WindMax, Rules.WindMax, Rules.WindMax],
            "Damage" => [Rules.Damage, Rules.Damage, Rules.Damage],
            _ => [Rules.PitchSeconds, Rules.NeedsPitch ? 0f : 1f, Rules.PitchSeconds],
        };
        // The three values are compared within 0.001 of each other.
        Assert.Equal([first, second, third], rules, (a, b) => Mathf.Abs(a - b) < 0.001f);
    }
}
