/*
 * Builds the mod's English and German texts from one three-column table and hands them to Jotunn's
 * localization. Register walks the table row by row, puts the key with its English text into one
 * dictionary and with its German text into another, then adds each dictionary under its language
 * name. Other code refers to these keys with a leading "$", as in "$vb_up_installed", and Localize
 * swaps that token for the text of the current language. Texts holding {0} or a similar
 * placeholder are filled in by the caller with string.Replace after localization.
 */
using System.Collections.Generic;
using Jotunn.Managers;

namespace VikingBalloon
{
    /// <summary>
    /// Holds only the table and the call that registers it, so Register must run before any "$vb_"
    /// token is shown, or the raw token appears in the game.
    /// </summary>
    internal static class Texts
    {
        /// <summary>
        /// Every row gives both languages, so no key is ever registered in one language only.
        /// </summary>
        internal static void Register()
        {
            // Keys are stored without the "$" that callers put in front of them; the localization
            // looks them up by the bare name.
            var english = new Dictionary<string, string>();
            var german = new Dictionary<string, string>();
            // GetLength(0) counts the rows of the rectangular array. Each row always has exactly
            // three cells, because C# rejects an initializer whose rows differ in length. A third
            // language would therefore need a fourth column and a third dictionary here.
            for (var i = 0; i < All.GetLength(0); i++)
            {
                // Assigning through the indexer means a key that appears twice does not throw; the
                // later row silently overwrites the earlier one in both dictionaries.
                english[All[i, 0]] = All[i, 1];
                german[All[i, 0]] = All[i, 2];
            }
            // The static table is filled by the type's static initializer before this method body
            // runs, even though it is declared further down.
            var localization = LocalizationManager.Instance.GetLocalization();
            // AddTranslation takes the language name by ref, which needs a variable rather than a
            // literal, so one local is reused for both calls.
            var lang = "English";
            localization.AddTranslation(ref lang, english);
            // German is added after English in the same way; the two calls do not depend on each
            // other's order.
            lang = "German";
            localization.AddTranslation(ref lang, german);
        }

        /// <summary>
        /// Columns are key, English, German. Kit names and descriptions are not referenced
        /// directly: Upgrades builds them from each kit's token, so "vb_up_cargo" becomes
        /// "$vb_kit_cargo" and "$vb_kit_cargo_desc". A new kit therefore needs a vb_up_ row and the
        /// matching vb_kit_ and vb_kit_..._desc rows. Rows with {0} are completed by the caller
        /// after localization, for example vb_up_installed with the name of the installed upgrade.
        /// </summary>
        private static readonly string[,] All =
        {
            { "vb_airship", "Airship", "Luftschiff" },
            { "vb_airship_desc", "A hot air airship with a propeller. Space: climb, Ctrl: descend, W/S: speed, A/D: rudder. The burner needs swamp pitch.", "Ein Heißluft-Luftschiff mit Propeller. Leertaste: steigen, Strg: sinken, W/S: Fahrt, A/D: Ruder. Der Brenner braucht Sumpfpech." },
            { "vb_envelope", "Airship envelope", "Luftschiffhülle" },
            { "vb_envelope_desc", "Stitched panels of troll hide, wolf pelt and leather, sealed with resin. Used to build an airship.", "Genähte Bahnen aus Trollhaut, Wolfsfell und Leder, mit Harz abgedichtet. Daraus baut man ein Luftschiff." },
            { "vb_pitch", "Swamp pitch", "Sumpfpech" },
            { "vb_pitch_desc", "Sticky fuel boiled from guck, coal and resin. Feeds the burner of an airship.", "Zäher Brennstoff aus Schleim, Kohle und Harz. Nährt den Brenner eines Luftschiffs." },
            { "vb_burner", "Burner", "Brenner" },
            { "vb_refuel", "Add swamp pitch", "Sumpfpech nachfüllen" },
            { "vb_refuel_all", "Fill up", "Alles nachfüllen" },
            { "vb_tank_full", "The tank is full", "Der Tank ist voll" },
            { "vb_no_pitch", "You have no swamp pitch", "Du hast kein Sumpfpech" },
            { "vb_tank_empty", "The burner is out of swamp pitch!", "Der Brenner hat kein Sumpfpech mehr!" },
            { "vb_rope_ladder", "Rope ladder", "Strickleiter" },
            { "vb_climb_up", "Climb up", "Hochklettern" },
            { "vb_anchor_too_high", "Too high to anchor: the rope ladder only reaches {0} m", "Zu hoch zum Ankern: die Strickleiter reicht nur {0} m" },
            { "vb_paint_white", "Airship paint: white", "Luftschiff-Farbe: Weiß" },
            { "vb_paint_red", "Airship paint: red and white", "Luftschiff-Farbe: Rot-Weiß" },
            { "vb_paint_blue", "Airship paint: blue and white", "Luftschiff-Farbe: Blau-Weiß" },
            { "vb_paint_camo", "Airship paint: camouflage", "Luftschiff-Farbe: Tarnmuster" },
            { "vb_paint_desc", "Paint stirred from jam. Spread it on the airship's envelope, it replaces the old paint. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Aus Marmelade angerührte Farbe. Damit bestreichst du die Hülle des Luftschiffs, sie ersetzt die alte Bemalung. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_paint_already", "The airship already has this livery", "Das Luftschiff hat diese Bemalung schon" },
            { "vb_paint_done", "Painted: {0}", "Bemalt: {0}" },
            { "vb_owner", "Owner", "Besitzer" },
            { "vb_brush", "Airship brush", "Luftschiff-Pinsel" },
            { "vb_brush_desc", "Paints your group's own designs onto the airship and is never used up. Put it in your hotbar and press its number at the helm; every press takes the next design.", "Malt die eigenen Designs eurer Gruppe auf das Luftschiff und verbraucht sich nicht. In die Schnellleiste legen und am Steuer die Zahl drücken, jeder Druck nimmt das nächste Design." },
            { "vb_brush_none", "There are no designs to paint", "Es gibt keine Designs zum Malen" },
            { "vb_livery", "Livery", "Bemalung" },
            { "vb_livery_white", "white", "Weiß" },
            { "vb_livery_red", "red and white", "Rot-Weiß" },
            { "vb_livery_blue", "blue and white", "Blau-Weiß" },
            { "vb_livery_camo", "camouflage", "Tarnmuster" },
            { "vb_kit_cargo", "Airship upgrade: cargo hold", "Luftschiff-Upgrade: Frachtraum" },
            { "vb_kit_cargo_desc", "A bigger hold: the airship's chest becomes as big as a longship's. More load needs more swamp pitch. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Ein größerer Frachtraum: Die Truhe des Luftschiffs wird so groß wie die des Langschiffs. Mehr Ladung braucht mehr Sumpfpech. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_kit_engine", "Airship upgrade: engine", "Luftschiff-Upgrade: Motor" },
            { "vb_kit_engine_desc", "A stronger engine: W at full speed engages a 4th speed, S takes it out again. Uses more swamp pitch. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Ein stärkerer Motor: W bei voller Fahrt legt eine 4. Fahrstufe ein, S nimmt sie wieder heraus. Braucht mehr Sumpfpech. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_kit_fog", "Airship upgrade: fog breaker", "Luftschiff-Upgrade: Nebelbrecher" },
            { "vb_kit_fog_desc", "The searchlight learns to clear the mist like a wisp light: press L a second time. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Der Scheinwerfer vertreibt den Nebel wie ein Irrlicht: L ein zweites Mal drücken. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_kit_ceramic", "Airship upgrade: ceramic envelope", "Luftschiff-Upgrade: Keramikhülle" },
            { "vb_kit_ceramic_desc", "Ceramic plates sewn into the envelope: the Ashlands can't set the airship on fire any more. Without it the airship burns in the Ashlands, in the air and on the water, and is soon lost. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Keramikplatten in die Hülle genäht: Die Aschlande können das Luftschiff nicht mehr entzünden. Ohne sie brennt es dort, in der Luft wie auf dem Wasser, und ist bald verloren. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_kit_burner", "Airship upgrade: efficient burner", "Luftschiff-Upgrade: Effizienter Brenner" },
            { "vb_kit_burner_desc", "A better burner: the airship uses a quarter less swamp pitch, and the flame holds back by itself once the envelope is as hot as it gets. Put it in your hotbar and press its number at the helm, while steering or looking at it.", "Ein besserer Brenner: Das Luftschiff braucht ein Viertel weniger Sumpfpech, und die Flamme hält sich von selbst zurück, sobald die Hülle so heiß ist, wie sie werden kann. In die Schnellleiste legen und am Steuer die Zahl drücken, beim Lenken oder mit Blick aufs Steuer." },
            { "vb_up_ceramic", "ceramic envelope", "Keramikhülle" },
            { "vb_up_burner", "efficient burner", "effizienter Brenner" },
            { "vb_burning", "The envelope is burning! Get out of the Ashlands!", "Die Hülle brennt! Raus aus den Aschlanden!" },
            { "vb_up_cargo", "cargo hold", "Frachtraum" },
            { "vb_up_engine", "engine", "Motor" },
            { "vb_up_fog", "fog breaker", "Nebelbrecher" },
            { "vb_upgrades", "Upgrades", "Upgrades" },
            { "vb_up_install", "Install upgrade or paint", "Upgrade oder Bemalung einbauen" },
            { "vb_up_installed", "Upgrade installed: {0}", "Upgrade eingebaut: {0}" },
            { "vb_up_off", "This upgrade is switched off on this server", "Dieses Upgrade ist auf diesem Server abgeschaltet" },
            { "vb_up_already", "This airship has it already", "Das hat dieses Luftschiff schon" },
            { "vb_hud_altitude", "Above ground", "Höhe über Grund" },
            { "vb_hud_burner", "Burner", "Brenner" },
            { "vb_hud_vent", "Vent", "Ventil" },
            { "vb_hud_light", "Searchlight", "Scheinwerfer" },
            { "vb_hud_horn", "Horn", "Hupe" },
            { "vb_hud_anchor", "Anchor", "Anker" },
            { "vb_hud_logo", "Logo light", "Logo-Licht" },
            { "vb_key_climb", "climb", "steigen" },
            { "vb_key_descend", "descend", "sinken" },
            { "vb_key_speed", "speed", "Fahrt" },
            { "vb_key_rudder", "rudder", "Ruder" }
        };
    }
}
