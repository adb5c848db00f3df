/*
 * Turns each airship upgrade into a craftable single-stack kit item and installs it when the
 * player uses it on the helm, either through the helm's use action or a hotbar key while steering.
 * Each upgrade is one bit, and an airship stores the bits it owns. Effective combines those stored
 * bits with the server's per-upgrade mode, which can force an upgrade on or off, and the helm's
 * hover text lists the result together with the owner and the livery. TryInstall is the single
 * path for both entry points: paint first, then kits, then the mode and duplicate checks, and only
 * then is the item taken. The kit icons are drawn in code when the game has a display.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using TorteRex.Shared;

namespace VikingBalloon
{
    // The airship's upgrades: craftable kits that are installed at the helm.
    [HarmonyPatch]
    internal static class Upgrades
    {
        /// <summary>
        /// Powers of two, so any set of upgrades fits in one int and is tested with &amp;. For
        /// example, Cargo with Ceramic is 1 | 8 = 9.
        /// </summary>
        internal const int Cargo = 1;
        internal const int Engine = 2;
        internal const int FogBreaker = 4;
        internal const int Ceramic = 8;
        internal const int Burner = 16;

        /// <summary>
        /// GetStableHashCode gives the same number for this text on every run and machine, unlike
        /// string.GetHashCode.
        /// </summary>
        internal static readonly int Key = "vb_upgrades".GetStableHashCode();

        /// <summary>
        /// Icon and Setting are delegates, so no sprite is drawn and no config value is read while
        /// this array is being built. Useful defaults to always true and decides, together with the
        /// mode, whether the recipe is offered.
        /// </summary>
        private static readonly Kit[] Kits =
        {
            new Kit
            {
                // Bit ties the item to its upgrade. Token is both the short display name and the
                // base of the item's name and description keys.
                Bit = Cargo, Prefab = "VB_Kit_Cargo",
                Token = "vb_up_cargo", Station = "piece_workbench",
                Cost = new[] { new RequirementConfig("FineWood", 20), new RequirementConfig("BlackMetal", 10), new RequirementConfig("LinenThread", 10) },
                Icon = CrateIcon, Setting = () => Settings.CargoHold
            },
            new Kit
            {
                Bit = Engine, Prefab = "VB_Kit_Engine",
                Token = "vb_up_engine", Station = "forge",
                Cost = new[] { new RequirementConfig("BlackMetal", 20), new RequirementConfig("SurtlingCore", 6), new RequirementConfig("YagluthDrop", 1) },
                Icon = PropellerIcon, Setting = () => Settings.Engine
            },
            new Kit
            {
                Bit = FogBreaker, Prefab = "VB_Kit_FogBreaker",
                Token = "vb_up_fog", Station = "piece_magetable",
                Cost = new[] { new RequirementConfig("Wisp", 10), new RequirementConfig("Eitr", 10), new RequirementConfig("YggdrasilWood", 10) },
                Icon = WispIcon, Setting = () => Settings.FogBreaker, Useful = () => Rules.Searchlight
            },
            new Kit
            {
                Bit = Ceramic, Prefab = "VB_Kit_Ceramic",
                Token = "vb_up_ceramic", Station = "blackforge",
                Cost = new[] { new RequirementConfig("CeramicPlate", 20), new RequirementConfig("AskHide", 10), new RequirementConfig("Resin", 20) },
                Icon = PlateIcon, Setting = () => Settings.CeramicEnvelope,
                Useful = () => Rules.Damage > 0f
            },
            new Kit
            {
                Bit = Burner, Prefab = "VB_Kit_Burner",
                Token = "vb_up_burner", Station = "blackforge",
                Cost = new[] { new RequirementConfig("FlametalNew", 10), new RequirementConfig("SurtlingCore", 10), new RequirementConfig("CeramicPlate", 5) },
                Icon = BurnerIcon, Setting = () => Settings.EfficientBurner, Useful = () => Rules.NeedsPitch
            }
        };

        /// <summary>
        /// Maps an item's name token, such as "$vb_kit_cargo", to its upgrade bit. It is empty
        /// until RegisterItems runs, so until then TryInstall can only apply paint.
        /// </summary>
        private static readonly Dictionary<string, int> BitByItemName = new Dictionary<string, int>();

        /// <summary>
        /// Runs once per kit; running it twice would add every item again.
        /// </summary>
        internal static void RegisterItems()
        {
            foreach (var kit in Kits)
            {
                // The kit key comes from the token: "vb_up_engine" minus its "vb_up_" prefix gives
                // "engine", so the name is "$vb_kit_engine" and the description
                // "$vb_kit_engine_desc".
                var config = new ItemConfig
                {
                    Name = "$vb_kit_" + kit.Token.Substring("vb_up_".Length),
                    Description = "$vb_kit_" + kit.Token.Substring("vb_up_".Length) + "_desc",
                    CraftingStation = kit.Station,
                    Weight = 5f,
                    Requirements = kit.Cost
                };
                // A server without a display draws no icons; the sprites are only built on
                // clients.
                if (!GUIManager.IsHeadless())
                {
                    config.Icons = new[] { kit.Icon() };
                }
                // The kit is a copy of the FineWood prefab renamed to kit.Prefab, and
                // ItemModels.Crate then works on that copy.
                var item = new CustomItem(kit.Prefab, "FineWood", config);
                ItemModels.Crate(item.ItemPrefab);
                // One kit per slot, so the hotbar key always uses exactly one kit.
                item.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
                ItemManager.Instance.AddItem(item);
                // The condition is a delegate, so the mode and usefulness are read whenever it is
                // checked, not once now. Each foreach pass has its own kit variable, so every
                // lambda sees its own kit.
                Recipes.Add(item, kit.Cost, () => kit.Mode == UpgradeMode.Craft && kit.Useful());
                // The same name string that is given to the item is used as the key, which is how
                // TryInstall finds the bit from an item.
                BitByItemName[config.Name] = kit.Bit;
            }
        }

        // ShipControlls.UseItem: using a kit or paint on the helm installs it
        // on the airship.
        [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.UseItem))]
        [HarmonyPrefix]
        private static bool Install(ShipControlls __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            // Returning false skips the game's own UseItem and reports the item as used; unhandled
            // items fall through to the normal behaviour.
            if (!TryInstall(user, item, __instance.m_ship)) return true;
            __result = true;
            return false;
        }

        // Installing while steering: a hotbar key pressed at the helm installs
        // the item in that slot on the airship.
        [HarmonyPatch(typeof(Player), nameof(Player.UseHotbarItem))]
        [HarmonyPrefix]
        private static bool InstallWhileSteering(Player __instance, int index)
        {
            // When the player is not steering, the hotbar key keeps its normal meaning.
            var ship = __instance.GetControlledShip();
            if (ship == null) return true;
            // Hotbar keys count from 1 but inventory columns from 0, and the hotbar is row 0, so
            // key 3 reads the item at column 2, row 0. An empty slot gives null, which TryInstall
            // rejects.
            var item = __instance.GetInventory().GetItemAt(index - 1, 0);
            // Installing swallows the key press; anything else lets the normal hotbar use go on.
            return !TryInstall(__instance, item, ship);
        }

        /// <summary>
        /// True means the action was handled, including when it is refused with a message, so
        /// callers stop the game's own handling. False is returned only when the ship is not a
        /// known airship or the item is neither paint nor a kit.
        /// </summary>
        private static bool TryInstall(Humanoid user, ItemDrop.ItemData item, Ship ship)
        {
            if (item == null || ship == null || !Patches.Airships.TryGetValue(ship, out var airship)) return false;
            // Paint is tried before kits, so an item counted as paint is never treated as a kit.
            if (Liveries.TryPaint(user, item, airship)) return true;
            if (!BitByItemName.TryGetValue(item.m_shared.m_name, out int bit)) return false;
            // A switched-off upgrade is refused but still counts as handled, so the kit stays in
            // the inventory and is not used for anything else.
            if (IsOff(bit))
            {
                user.Message(MessageHud.MessageType.Center, "$vb_up_off");
                return true;
            }
            if (airship.Has(bit))
            {
                user.Message(MessageHud.MessageType.Center, "$vb_up_already");
                return true;
            }
            // The kit is only taken after both refusals have been ruled out, so a refused kit is
            // never lost.
            user.GetInventory().RemoveItem(item, 1);
            airship.Install(bit);
            // The message is localized first and the upgrade's name is put into {0} afterwards,
            // itself localized from its "$vb_up_" token.
            user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$vb_up_installed").Replace("{0}", Localization.instance.Localize(Name(bit))));
            return true;
        }

        private static bool IsOff(int bit)
        {
            // The bit always comes from BitByItemName, which only holds bits of kits in Kits, so
            // Find always returns a kit here.
            return Array.Find(Kits, k => k.Bit == bit).Mode == UpgradeMode.Off;
        }

        /// <summary>
        /// Walks the kits in array order. Included adds the bit even if it was never installed; Off
        /// removes it, except for Cargo, which stays. Example: installed 3 (Cargo and Engine), with
        /// Engine Off and FogBreaker Included: 3 &amp; ~2 = 1, then 1 | 4 = 5, which is Cargo and
        /// FogBreaker.
        /// </summary>
        internal static int Effective(int installed)
        {
            foreach (var kit in Kits)
            {
                if (kit.Mode == UpgradeMode.Included) installed |= kit.Bit;
                else if (kit.Mode == UpgradeMode.Off && kit.Bit != Cargo) installed &= ~kit.Bit;
            }
            return installed;
        }

        /// <summary>
        /// The names follow the order of Kits, not the order of installation. With no bits set, the
        /// result is an empty string, which Hover uses to leave the line out.
        /// </summary>
        internal static string Names(int bits)
        {
            var names = new List<string>();
            foreach (var kit in Kits)
            {
                if ((bits & kit.Bit) != 0) names.Add("$" + kit.Token);
            }
            return string.Join(", ", names);
        }

        /// <summary>
        /// An unknown bit gives an empty string rather than a token.
        /// </summary>
        private static string Name(int bit)
        {
            foreach (var kit in Kits)
            {
                if (kit.Bit == bit) return "$" + kit.Token;
            }
            return "";
        }

        [HarmonyPatch(typeof(ShipControlls), nameof(ShipControlls.GetHoverText))]
        [HarmonyPostfix]
        private static void Hover(ShipControlls __instance, ref string __result)
        {
            // Helms that do not belong to an airship keep the game's text unchanged.
            if (!Patches.Airships.TryGetValue(__instance.m_ship, out var airship)) return;
            var upgrades = Names(Effective(airship.UpgradeBits));
            var builder = airship.BuilderName;
            // Owner, upgrades and livery lines are added only when their text is not empty. The
            // owner's name is put in through Replace after Localize, so the name itself never
            // passes through localization.
            __result += Localization.instance.Localize("\n[<color=yellow><b>1-8</b></color>] $vb_up_install"
                + (builder.Length > 0 ? "\n<color=#c8b48c>$vb_owner: {builder}</color>" : "")
                + (upgrades.Length > 0 ? "\n<color=#c8b48c>$vb_upgrades: " + upgrades + "</color>" : "")
                + (airship.Livery.Length > 0 ? "\n<color=#c8b48c>$vb_livery: " + Liveries.Title(airship.Livery) + "</color>" : ""))
                .Replace("{builder}", builder);
        }

        // Item icons: silhouettes drawn on pixel coordinates through Draw.
        private static Sprite CrateIcon()
        {
            const int size = 64;
            // Each icon is a function of the pixel position that returns its colour; Draw.Sprite
            // calls it to fill a 64 by 64 image. Layers are combined with Draw.Over, lowest first.
            Func<Vector2, Color> crate = p =>
            {
                var body = Draw.Fill(Draw.Box(p, new Vector2(32f, 30f), new Vector2(22f, 18f), 0f, 2f));
                // Three bands 3 px wide, one across at y 30 and two upright at x 20 and 44; the
                // Max merges them into one mask.
                var ribs = Mathf.Max(Draw.Fill(Mathf.Abs(p.y - 30f) - 1.5f),
                                    Mathf.Max(Draw.Fill(Mathf.Abs(p.x - 20f) - 1.5f), Draw.Fill(Mathf.Abs(p.x - 44f) - 1.5f)));
                // Multiplying the ribs by the body keeps the darker bands inside the crate's
                // outline.
                return Draw.Over(Draw.Over(Color.clear, new Color(0.62f, 0.45f, 0.26f), body), new Color(0.35f, 0.24f, 0.13f), ribs * body);
            };
            return Draw.Sprite(size, crate);
        }

        private static Sprite WispIcon()
        {
            const int size = 64;
            Func<Vector2, Color> wisp = p =>
            {
                var c = new Vector2(32f, 34f);
                // The halo fades with the square of the distance: at 20 px from the centre it is
                // exp(-1), about 0.37, giving an alpha of about 0.29 after the 0.8 factor.
                var glow = Mathf.Exp(-Mathf.Pow((p - c).magnitude / 20f, 2f));
                var body = Draw.Fill(Draw.Circle(p, c, 9f));
                return Draw.Over(new Color(0.55f, 0.8f, 1f, glow * 0.8f), new Color(0.9f, 0.97f, 1f), body);
            };
            return Draw.Sprite(size, wisp);
        }

        private static Sprite PlateIcon()
        {
            const int size = 64;
            Func<Vector2, Color> plate = p =>
            {
                var c = new Vector2(32f, 32f);
                var disc = Draw.Fill(Draw.Circle(p, c, 25f));
                // A ring about 3 px wide at a radius of 20, drawn darker inside the disc of radius
                // 25 because it is multiplied by the disc.
                var rim = Draw.Fill(Mathf.Abs((p - c).magnitude - 20f) - 1.5f);
                return Draw.Over(Draw.Over(Color.clear, new Color(0.72f, 0.42f, 0.25f), disc), new Color(0.5f, 0.27f, 0.15f), rim * disc);
            };
            return Draw.Sprite(size, plate);
        }

        private static Sprite BurnerIcon()
        {
            const int size = 64;
            Func<Vector2, Color> burner = p =>
            {
                var tank = Draw.Fill(Draw.Box(p, new Vector2(32f, 16f), new Vector2(18f, 7f), 0f, 5f));
                // A circle at y 30 with a triangle pointing up to y 58 forms the flame. The tank
                // is layered last, so it covers the foot of the flame.
                var flame = Mathf.Max(Draw.Fill(Draw.Circle(p, new Vector2(32f, 30f), 9f)),
                                      Draw.Triangle(p, new Vector2(32f, 58f), new Vector2(23f, 30f), new Vector2(41f, 30f)));
                return Draw.Over(Draw.Over(Color.clear, new Color(1f, 0.55f, 0.15f), flame), new Color(0.4f, 0.4f, 0.43f), tank);
            };
            return Draw.Sprite(size, burner);
        }

        private static Sprite PropellerIcon()
        {
            const int size = 64;
            Func<Vector2, Color> propeller = p =>
            {
                var c = new Vector2(32f, 32f);
                // The same blade at 20 and 110 degrees, so the two blades cross at right angles;
                // the hub is drawn over their crossing.
                var blades = Mathf.Max(Draw.Fill(Draw.Box(p, c, new Vector2(26f, 5f), 20f, 4f)),
                                       Draw.Fill(Draw.Box(p, c, new Vector2(26f, 5f), 110f, 4f)));
                var hub = Draw.Fill(Draw.Circle(p, c, 7f));
                return Draw.Over(Draw.Over(Color.clear, new Color(0.6f, 0.42f, 0.24f), blades), new Color(0.45f, 0.45f, 0.48f), hub);
            };
            return Draw.Sprite(size, propeller);
        }

        /// <summary>
        /// Plain holder for one upgrade's settings; only Kits creates instances.
        /// </summary>
        private sealed class Kit
        {
            public int Bit;
            public string Prefab;
            public string Token;
            public string Station;
            public RequirementConfig[] Cost;
            public Func<Sprite> Icon;
            public Func<ConfigEntry<UpgradeMode>> Setting;
            public Func<bool> Useful = () => true;
            /// <summary>
            /// Read on every access, so a change in the config takes effect at the next check
            /// without re-registering anything.
            /// </summary>
            public UpgradeMode Mode => Setting().Value;
        }
    }
}
