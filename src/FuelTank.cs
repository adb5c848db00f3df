/*
 * Refuel takes pitch from the player's inventory locally and sends the number of pieces as an RPC.
 * Only the view's owner then adds them to the level stored in the ZDO. When the rules need no
 * pitch, Level always reports a full tank and interaction is refused.
 */
using UnityEngine;

namespace VikingBalloon;

// The burner's fuel tank, filled with pitch carried by the player; the level is kept in the ZDO.
class FuelTank : MonoBehaviour, Hoverable, Interactable
{
  internal static readonly int FuelKey = "vb_fuel".GetStableHashCode();

  ZNetView _view;

  internal static float Level(ZNetView view) => Rules.NeedsPitch ? view.GetZDO().GetFloat(FuelKey, 0) : Rules.TankSize;

  // The level shown as whole pieces.
  internal static int Pieces(float level) => Mathf.CeilToInt(level - 0.001f);

  void Awake()
  {
    _view = GetComponentInParent<ZNetView>();
    // Without a ZDO the component is disabled and registers no RPC.
    if (_view.GetZDO() == null)
    {
      enabled = false;
      return;
    }

    _view.Register<int>("VB_Refuel", RPC_Refuel);
  }

  public string GetHoverName() => Localization.instance.Localize("$vb_burner");
  public float GetHoverOffset() => 0f;

  public string GetHoverText()
  {
    if (!_view.IsValid()) return "";
    if (!Rules.NeedsPitch) return Localization.instance.Localize("$vb_burner");
    return Localization.instance.Localize($"$vb_burner ( $vb_pitch {Pieces(Level(_view))}/{Rules.TankSize} )\n" + "[<color=yellow><b>$KEY_Use</b></color>] $vb_refuel\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $vb_refuel_all");
  }

  // Plain use adds one piece, alternate use fills as far as the carried pitch goes.
  public bool Interact(Humanoid user, bool hold, bool alt)
  {
    if (hold || !_view.IsValid() || !Rules.NeedsPitch) return false;
    return Refuel(user, alt);
  }

  public bool UseItem(Humanoid user, ItemDrop.ItemData item)
  {
    if (item.m_shared.m_name != "$vb_pitch" || !Rules.NeedsPitch) return false;
    return Refuel(user, false);
  }

  bool Refuel(Humanoid user, bool all)
  {
    var inventory = user.GetInventory();
    int carried = inventory.CountItems("$vb_pitch");
    if (carried == 0)
    {
      user.Message(MessageHud.MessageType.Center, "$vb_no_pitch");
      return false;
    }

    // The missing space in whole pieces.
    int missing = Mathf.FloorToInt(Rules.TankSize - Level(_view));
    if (missing < 1)
    {
      user.Message(MessageHud.MessageType.Center, "$vb_tank_full");
      return false;
    }

    int amount = all ? Mathf.Min(carried, missing) : 1;
    inventory.RemoveItem("$vb_pitch", amount);
    _view.InvokeRPC("VB_Refuel", amount);
    return true;
  }

  // Only the owner writes the level, clamped to the tank size.
  void RPC_Refuel(long sender, int amount)
  {
    if (!_view.IsOwner()) return;
    float level = Level(_view);
    // The outer Max never lowers the level, even when it already exceeds the tank size.
    _view.GetZDO().Set(FuelKey, Mathf.Max(level, Mathf.Min(Rules.TankSize, level + amount)));
  }
}
