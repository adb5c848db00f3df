// Stand-in for the game's ships and building health (Valheim): Ship with its speed steps, rudder
// and passengers, the helm (ShipControlls), transform sync for bodies another peer owns,
// WearNTear with damage through RPC_Damage and ApplyDamage, and HitData.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ship : MonoBehaviour
{
    public enum Speed { Stop, Back, Slow, Half, Full }

    internal static readonly List<Ship> Instances = new List<Ship>();
    public BoxCollider m_floatCollider;
    public GameObject m_ashdamageEffects;
    private Speed m_speed;
    private float m_rudder;
    private float m_rudderValue;
    private float m_sentRudder;
    private bool m_forwardPressed, m_backwardPressed;
    private List<Player> m_players = new List<Player>();
    private ZNetView m_nview;
    private Rigidbody m_body;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        if (m_nview.GetZDO() == null) return;
        m_nview.Register("Forward", RPC_Forward);
        m_nview.Register("Backward", RPC_Backward);
        m_nview.Register<float>("Rudder", RPC_Rudder);
        Instances.Add(this);
    }

    private void OnDestroy() => Instances.Remove(this);

    private void FixedUpdate()
    {
        m_players.Clear();
        foreach (Player player in Player.GetAllPlayers())
            if (player.GetControlledShip() == this || player.GetStandingOnShip() == this) m_players.Add(player);
        if (m_nview.IsValid() && m_nview.IsOwner()) CustomFixedUpdate(Time.fixedDeltaTime);
    }

    // Controls, then a plain float at the waterline.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        UpdateControlls(fixedDeltaTime);
        if (m_floatCollider == null) return;
        // This stub only pushes the boat up by its depth below the waterline, damped by vertical
        // speed. The speed setting and rudder never move or turn it here, whereas in the game they
        // drive the ship.
        float depth = Floating.GetWaterLevel(transform.position, ref _water) - m_floatCollider.bounds.min.y;
        if (depth > 0f) m_body.AddForce(Vector3.up * (20f * Mathf.Min(depth, 1f) - 2f * m_body.linearVelocity.y), ForceMode.Acceleration);
    }

    private WaterVolume _water;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateControlls(float dt) => m_rudderValue = Mathf.MoveTowards(m_rudderValue, m_rudder, dt * 2f);

    // Forward and backward act once per press; the rudder follows the held direction.
    public void ApplyControlls(Vector3 dir)
    {
        bool forward = dir.z > 0.5f, backward = dir.z < -0.5f;
        if (forward && !m_forwardPressed) Forward();
        if (backward && !m_backwardPressed) Backward();
        m_forwardPressed = forward;
        m_backwardPressed = backward;
        if (dir.x == m_sentRudder) return;
        m_sentRudder = dir.x;
        m_nview.InvokeRPC("Rudder", dir.x);
    }

    public void Forward() => m_nview.InvokeRPC("Forward");
    public void Backward() => m_nview.InvokeRPC("Backward");

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Forward(long sender)
    {
        if (m_speed == Speed.Stop) m_speed = Speed.Slow;
        else if (m_speed == Speed.Back) m_speed = Speed.Stop;
        else if (m_speed == Speed.Slow) m_speed = Speed.Half;
        else if (m_speed == Speed.Half) m_speed = Speed.Full;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Backward(long sender)
    {
        if (m_speed == Speed.Full) m_speed = Speed.Half;
        else if (m_speed == Speed.Half) m_speed = Speed.Slow;
        else if (m_speed == Speed.Slow) m_speed = Speed.Stop;
        else if (m_speed == Speed.Stop) m_speed = Speed.Back;
    }

    private void RPC_Rudder(long sender, float value) => m_rudder = value;

    public Speed GetSpeedSetting() => m_speed;
    public float GetRudderValue() => m_rudderValue;
    public bool HasPlayerOnboard() => m_players.Count > 0;
    public bool IsPlayerInBoat(Player player) => m_players.Contains(player);

    // On deck: over the float collider's box, from a metre below it to four above.
    internal bool IsInside(Vector3 point)
    {
        if (m_floatCollider == null) return false;
        Vector3 local = m_floatCollider.transform.InverseTransformPoint(point) - m_floatCollider.center;
        Vector3 half = m_floatCollider.size * 0.5f;
        return Mathf.Abs(local.x) <= half.x + 0.5f && Mathf.Abs(local.z) <= half.z + 0.5f && local.y >= -1f && local.y <= 4f;
    }
}

public class ShipControlls : MonoBehaviour, Hoverable, Interactable
{
    public Ship m_ship;
    public Transform m_attachPoint;
    public string m_hoverText = "$piece_shipcontrols";

    public Ship GetShip() => m_ship;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_hoverText + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");

    public string GetHoverName() => Localization.instance.Localize(m_hoverText);

    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        // Control starts here at once. In the game the helm asks the ship's owner by RPC first and
        // refuses a player when someone else is already steering.
        if (repeat || !(character is Player player)) return false;
        player.StartShipControl(this);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

// A body that another peer owns follows that peer and is not simulated here.
public class ZSyncTransform : MonoBehaviour
{
    private void FixedUpdate()
    {
        var view = GetComponent<ZNetView>();
        var body = GetComponent<Rigidbody>();
        // This only makes the body kinematic on peers that don't own it. No position or rotation
        // is written to or read from the ZDO, unlike the game's ZSyncTransform.
        if (view.IsValid() && body != null) body.isKinematic = !view.IsOwner();
    }
}

[Serializable]
public struct DamageTypes
{
    public float m_damage, m_blunt, m_slash, m_pierce, m_fire;

    public void Modify(float multiplier)
    {
        m_damage *= multiplier;
        m_blunt *= multiplier;
        m_slash *= multiplier;
        m_pierce *= multiplier;
        m_fire *= multiplier;
    }

    public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire;
}

public class HitData
{
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Impact }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public HitType m_hitType;

    public float GetTotalDamage() => m_damage.GetTotalDamage();
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;
    public bool m_burnable = true;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO() == null) return;
        m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
    }

    public void Damage(HitData hit)
    {
        if (m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (m_nview.IsOwner()) ApplyDamage(hit.GetTotalDamage(), hit);
    }

    // The health left is kept in the ZDO; at 0 the piece is destroyed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ApplyDamage(float damage, HitData hitData = null)
    {
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        if (health <= 0f || damage <= 0f) return false;
        health -= damage;
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            // At zero health this stub only logs and destroys the object. The game also plays the
            // piece's destroy effects and drops its recoverable resources.
            System.Console.WriteLine("(" + Utils.GetPrefabName(gameObject) + " destroyed)");
            ZNetScene.instance.Destroy(gameObject);
        }
        return true;
    }

    public float GetHealthPercentage() =>
        m_nview.IsValid() ? Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health) : 1f;
}
