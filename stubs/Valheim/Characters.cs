// Stand-in for the game's player (Valheim): characters, the local player with its inventory and
// hotbar, controls taken from the input each frame, the helm it steers, the ship it stands on,
// interaction with what it looks at, crafting at a recipe's station and building with the hammer
// through the placement ghost; the messages shown to the player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public static class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static event Action<string> Shown;

    public static void ShowMessage(MessageType type, string text)
    {
        // Prints and raises the message at once. In the game MessageHud is a component reached
        // through its instance, and it queues messages to show them on screen.
        System.Console.WriteLine("[Message] " + text);
        Shown?.Invoke(text);
    }
}

public class Character : MonoBehaviour
{
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        dir.y = 0f;
        if (dir.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(dir.normalized);
    }

}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    // What the player looks at.
    public GameObject m_hovering;

    public Inventory GetInventory() => m_inventory;

    // An item used while looking at something is offered to it first.
    public bool UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        Interactable target = m_hovering != null && !fromInventoryGui ? m_hovering.GetComponentInParent<Interactable>() : null;
        if (target != null && target.UseItem(this, item)) return true;
        Message(MessageHud.MessageType.Center, "Nothing to use " + item.m_shared.m_name + " on");
        return false;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    private GameObject m_placementGhost;
    private ShipControlls m_shipControl;
    private Ship m_standingOn;
    private Vector3 m_shipOffset;
    /// <summary>
    /// Fixed defaults here. In the game the ID and name come from the player's profile.
    /// </summary>
    public long m_playerID = 1001L;
    public string m_playerName = "Viking";

    private void Awake() => s_players.Add(this);
    private void OnDestroy() => s_players.Remove(this);

    public static List<Player> GetAllPlayers() => s_players;
    public static Player GetPlayer(long playerID) => s_players.Find(p => p.m_playerID == playerID);
    public long GetPlayerID() => m_playerID;
    public string GetPlayerName() => m_playerName;
    public Ship GetControlledShip() => m_shipControl != null ? m_shipControl.GetShip() : null;
    public Ship GetStandingOnShip() => m_standingOn;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer) MessageHud.ShowMessage(type, Localization.instance.Localize(msg));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }

    private void Update()
    {
        if (this != m_localPlayer) return;
        float x = ZInput.GetButton("Right") ? 1f : ZInput.GetButton("Left") ? -1f : 0f;
        float z = ZInput.GetButton("Forward") ? 1f : ZInput.GetButton("Backward") ? -1f : 0f;
        SetControls(new Vector3(x, 0f, z), ZInput.GetButton("Jump"), ZInput.GetButton("Crouch"));
        for (int slot = 1; slot <= 8; slot++)
            if (ZInput.GetKeyDown(KeyCode.Alpha0 + slot)) UseHotbarItem(slot);
    }

    // At the helm the movement steers the ship; on foot there is nothing more to do here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool jump, bool crouch)
    {
        GetControlledShip()?.ApplyControlls(movedir);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(m_inventory, item, false);
    }

    public bool Interact(GameObject go, bool hold, bool alt)
    {
        Interactable target = go != null ? go.GetComponentInParent<Interactable>() : null;
        return target != null && target.Interact(this, hold, alt);
    }

    public void StartShipControl(ShipControlls controls)
    {
        m_shipControl = controls;
        m_standingOn = controls.GetShip();
        FollowShip();
    }

    public void StopShipControl()
    {
        if (m_shipControl == null) return;
        m_standingOn = m_shipControl.GetShip();
        m_shipOffset = m_standingOn.transform.InverseTransformPoint(transform.position);
        m_shipControl = null;
    }

    public void TeleportTo(Vector3 position)
    {
        m_shipControl = null;
        m_standingOn = null;
        transform.position = position;
    }

    private void FixedUpdate() => FollowShip();
    private void LateUpdate() => FollowShip();

    // At the helm the player stands at its attach point; aboard it rides along with the deck.
    private void FollowShip()
    {
        if (m_shipControl != null && m_shipControl.m_attachPoint != null)
        {
            transform.position = m_shipControl.m_attachPoint.position;
            m_shipOffset = m_standingOn.transform.InverseTransformPoint(transform.position);
            return;
        }
        if (m_standingOn == null)
        {
            m_standingOn = Ship.Instances.FirstOrDefault(s => s.IsInside(transform.position));
            if (m_standingOn != null) m_shipOffset = m_standingOn.transform.InverseTransformPoint(transform.position);
        }
        else transform.position = m_standingOn.transform.TransformPoint(m_shipOffset);
    }

    public bool HaveRequirements(Piece.Requirement[] resources, out string missing)
    {
        missing = string.Join(", ", resources.Where(r => r.m_resItem != null && m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount)
            .Select(r => r.m_resItem.name + " " + r.m_amount));
        return missing.Length == 0;
    }

    public void ConsumeResources(Piece.Requirement[] resources)
    {
        foreach (Piece.Requirement r in resources)
            if (r.m_resItem != null) m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
    }

    // Crafting at the recipe's station, which the player stands at.
    public string Craft(string itemName)
    {
        Recipe recipe = ObjectDB.instance.GetRecipe(itemName);
        if (recipe == null || !recipe.m_enabled) return "no recipe for " + itemName;
        if (!HaveRequirements(recipe.m_resources, out string missing)) return "can't craft " + itemName + ", missing: " + missing;
        ConsumeResources(recipe.m_resources);
        m_inventory.AddItem(recipe.m_item.gameObject, recipe.m_amount);
        return "crafted " + itemName + (recipe.m_craftingStation != null ? " at " + recipe.m_craftingStation.name : "");
    }

    // Building with the hammer: the ghost stands at x, z and the ray finds where it goes.
    public string PlacePiece(string pieceName, float x, float z)
    {
        PieceTable table = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        GameObject prefab = table.m_pieces.Find(p => p != null && p.name == pieceName);
        Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
        if (piece == null || !piece.m_enabled) return pieceName + " isn't in the hammer";
        if (!HaveRequirements(piece.m_resources, out string missing)) return "can't build " + pieceName + ", missing: " + missing;
        ZNetView.m_forceDisableInit = true;
        try
        {
            m_placementGhost = Instantiate(prefab, new Vector3(x, 0f, z), Quaternion.identity);
            m_placementGhost.name = prefab.name;
        }
        finally { ZNetView.m_forceDisableInit = false; }
        bool hit = PieceRayTest(out Vector3 point, out Vector3 normal, piece.m_waterPiece);
        DestroyImmediate(m_placementGhost);
        m_placementGhost = null;
        if (!hit) return "can't build " + pieceName + " there: nothing to build on";
        if (point.y < ZoneSystem.instance.m_waterLevel - 0.01f) return "can't build " + pieceName + " there: under water";
        GameObject built = Instantiate(prefab, point, Quaternion.identity);
        built.GetComponent<Piece>().SetCreator(GetPlayerID());
        ConsumeResources(piece.m_resources);
        return "built " + pieceName + " at " + point;
    }

    // Straight down onto the ground under the ghost, or onto the water's surface where water counts.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool PieceRayTest(out Vector3 point, out Vector3 normal, bool water)
    {
        Vector3 at = m_placementGhost.transform.position;
        point = normal = Vector3.up;
        // Casts from 1000 above the ghost straight down. The game casts from the camera along its
        // view, so there a piece lands where the player aims.
        if (!Physics.Raycast(new Vector3(at.x, 1000f, at.z), Vector3.down, out RaycastHit hit, 2000f, LayerMask.GetMask("terrain", "static_solid", "piece")))
            return false;
        point = hit.point;
        float sea = ZoneSystem.instance.m_waterLevel;
        if (water && point.y < sea) point.y = sea;
        return true;
    }
}
