/*
 * A postfix on the ship HUD update builds the 4th speed arrow once and afterwards only toggles it.
 * The arrow is built the first time the player steers an airship with Stage4 set, looked up
 * through Patches.Airships. From then on, every HUD update shows it for such a ship and hides it
 * otherwise. The one static _arrow serves every ship, and it is rebuilt only after Unity destroys
 * it and == null turns true.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace VikingBalloon;

// The ship HUD shows arrows for three speeds; the 4th arrow is made here by cloning the highest one
// and placing it one gap above. Without two arrows to measure, the slow marker is cloned above the
// fast-forward marker instead. It shows only on an airship that has the 4th stage.
[HarmonyPatch]
internal static class Stage4Arrow {
    private const string ArrowName = "VB_Stage4";
    private static GameObject _arrow;

    [HarmonyPatch(typeof(Hud), "UpdateShipHud")]
    [HarmonyPostfix]
    private static void Refresh(Hud __instance, Player player) {
        Ship ship = player != null ? player.GetControlledShip() : null;
        // Ships missing from Patches.Airships, or without the 4th stage, don't fit.
        bool fit = ship != null && Patches.Airships.TryGetValue(ship, out AirshipPhysics airship) && airship.Stage4;
        if (_arrow == null) {
            if (!fit) {
                return;
            }
            _arrow = Build(__instance);
            // If the rudder markers are missing, Build returns null and the next update tries
            // again.
            if (_arrow == null) {
                return;
            }
        }
        if (_arrow.activeSelf != fit) {
            _arrow.SetActive(fit);
        }
    }

    private static GameObject Build(Hud hud) {
        var full = hud.m_rudderFastForward ? hud.m_rudderFastForward.transform as RectTransform : null;
        var slow = hud.m_rudderSlow ? hud.m_rudderSlow.transform as RectTransform : null;
        if (full == null || slow == null) {
            return null;
        }
        GameObject clone;
        // The Images under the fast-forward marker, leaving out the marker itself and any earlier
        // clone, highest first.
        var arrows = full.GetComponentsInChildren<Image>(true).Where(b => b.transform != full && b.name != ArrowName).OrderByDescending(b => b.transform.localPosition.y).ToList();
        if (arrows.Count >= 2) {
            // the highest arrow again, one gap further up
            float gap = arrows[0].transform.localPosition.y - arrows[1].transform.localPosition.y;
            clone = Object.Instantiate(arrows[0].gameObject, arrows[0].transform.parent, false);
            clone.transform.localPosition = arrows[0].transform.localPosition + Vector3.up * gap;
        } else {
            // the slow marker, placed above the top of the fast-forward marker
            float half = Mathf.Max(slow.rect.height * 0.5f, (full.rect.height - slow.rect.height) * 0.5f);
            float highest = full.localPosition.y + full.rect.yMax - slow.rect.height * 0.5f;
            clone = Object.Instantiate(slow.gameObject, full.parent, false);
            clone.transform.localPosition = new Vector3(full.localPosition.x, highest + half - slow.rect.center.y, full.localPosition.z);
        }
        clone.name = ArrowName;
        // It starts hidden, and Refresh shows it in the same call when the ship fits.
        clone.SetActive(false);
        return clone;
    }
}
