/*
 * Keeps a rope ladder under the ship in step with the synced anchor flag. Each frame, Update
 * compares the anchor state with the grip collider and switches the three line renderers and the
 * collider together. While anchored, it re-measures the drop at most four times a second and
 * redraws only when the length has changed. Interact moves a player standing near the ladder's
 * bottom end to m_target. Awake needs a ZNetView in a parent and a BoxCollider on the same object.
 */
using UnityEngine;

namespace VikingBalloon;

// The rope ladder: it hangs from the airship's bottom while the anchor is down and vanishes when the
// anchor comes up. 0.4 m between rungs, 44 cm across. It measures itself down to the ground or to
// just below the water surface, up to the configured length.
internal class RopeLadder : MonoBehaviour, Hoverable, Interactable
{
    private const float Rung = 0.4f;
    private const float Width = 0.44f;
    /// <summary>
    /// How close, in meters, a player's position must be to the ladder's bottom end to climb.
    /// </summary>
    private const float Reach = 2.5f;
    /// <summary>
    /// Seconds between measurements, so the raycast and the water lookup run at most four times a
    /// second.
    /// </summary>
    private const float CheckInterval = 0.25f;

    // where climbing up puts the player
    public Transform m_target;
    public LineRenderer m_left;
    public LineRenderer m_right;
    public LineRenderer m_rungs;
    private ZNetView _view;
    private BoxCollider _grip;
    /// <summary>
    /// -1 means nothing is drawn yet; a measurement is never below 1, so the first check always
    /// differs by more than 0.2 and draws.
    /// </summary>
    private float _length = -1f;
    /// <summary>
    /// Handed to Water.Level by ref on every measurement and kept between calls.
    /// </summary>
    private WaterVolume _water;
    /// <summary>
    /// Time.time of the next allowed measurement; 0 lets the next anchored frame measure at once.
    /// </summary>
    private float _nextCheck;

    /// <summary>
    /// The layers the downward ray stops on; water is found separately through Water.Level.
    /// </summary>
    private static readonly int GroundMask = LayerMask.GetMask("terrain", "static_solid", "Default", "Default_small", "piece");

    private void Awake()
    {
        _view = GetComponentInParent<ZNetView>();
        _grip = GetComponent<BoxCollider>();
        // Without a ZDO there is no anchor flag to read, so Update stays off.
        if (_view.GetZDO() == null)
        {
            enabled = false;
        }
        // Starting hidden makes _grip.enabled false, and Update uses that flag as "shown", so the
        // first anchored frame shows the ladder.
        Show(false);
    }

    private void Update()
    {
        if (!_view.IsValid())
        {
            return;
        }
        // With AnchorLength 0 the ladder stays hidden even if the ZDO still carries the anchor
        // flag.
        var anchored = Rules.HasAnchor && _view.GetZDO().GetBool(AirshipPhysics.AnchorOnKey);
        // _grip.enabled doubles as the shown flag, so Show runs only when the state changes.
        if (anchored != _grip.enabled)
        {
            Show(anchored);
            // Measures right after the anchor drops instead of waiting out the interval.
            _nextCheck = 0f;
        }
        if (!anchored || Time.time < _nextCheck)
        {
            return;
        }
        _nextCheck = Time.time + CheckInterval;
        float wanted = MeasureLength();
        // The 0.2 m tolerance stops small bobbing from rebuilding the lines on every check.
        if (Mathf.Abs(wanted - _length) > 0.2f)
        {
            Draw(wanted);
        }
    }

    // visible while anchored, and pullable only then too
    private void Show(bool on)
    {
        _grip.enabled = on;
        m_left.enabled = m_right.enabled = m_rungs.enabled = on;
    }

    private float MeasureLength()
    {
        float max = Rules.RopeLadderLength;
        var from = transform.position;
        // Used when the ray hits nothing: one meter below the longest ladder, so the clamp below
        // gives the full length.
        float low = from.y - max - 1f;
        if (Physics.Raycast(from, Vector3.down, out var hit, max + 1f, GroundMask))
        {
            // The ladder ends 0.3 m above the ground it hit.
            low = hit.point.y + 0.3f;
        }
        float surface = Water.Level(from, ref _water);
        if (surface > -1000f)
        {
            // If water lies above that point, the end moves to half a meter under the surface; Max
            // keeps whichever end is higher.
            low = Mathf.Max(low, surface - 0.5f);
        }
        // Example: the ground is 12 m below and the length setting is 15, so low is 11.7 m down
        // and the ladder is 11.7 m long. Ground right below still gives at least 1 m.
        return Mathf.Clamp(from.y - low, 1f, max);
    }

    private void Draw(float length)
    {
        _length = length;
        const float Half = Width * 0.5f;
        // The two side ropes run from the ladder's origin straight down by _length, 0.22 m to
        // either side on z.
        m_left.SetPosition(0, new Vector3(0f, 0f, -Half));
        m_left.SetPosition(1, new Vector3(0f, -_length, -Half));
        m_right.SetPosition(0, new Vector3(0f, 0f, Half));
        m_right.SetPosition(1, new Vector3(0f, -_length, Half));

        // Example: a length of 11.7 gives floor(11.5 / 0.4) = 28 rungs, the lowest at -11.0; Max
        // keeps at least one rung.
        int rungs = Mathf.Max(1, Mathf.FloorToInt((_length - 0.2f) / Rung));
        m_rungs.positionCount = rungs * 2;
        for (int i = 0; i < rungs; i++)
        {
            float y = -0.2f - i * Rung;
            // All rungs form one line, so they alternate direction; each rung ends where the next
            // begins, and the joining segment runs down along a side rope.
            bool side = i % 2 == 0;
            m_rungs.SetPosition(i * 2, new Vector3(0f, y, side ? -Half : Half));
            m_rungs.SetPosition(i * 2 + 1, new Vector3(0f, y, side ? Half : -Half));
        }

        // The grip box spans from the bottom end up 2.4 m, from -_length to -_length + 2.4.
        _grip.center = new Vector3(0f, -_length + 1.2f, 0f);
        _grip.size = new Vector3(0.8f, 2.4f, 0.8f);
    }

    private Vector3 Bottom => transform.TransformPoint(new Vector3(0f, -_length, 0f));

    /// <summary>
    /// Distance is taken from the humanoid's position to the bottom end only, so standing by the
    /// upper part of a long ladder isn't enough; a null user is never in reach.
    /// </summary>
    private bool InReach(Humanoid who) => who != null && Vector3.Distance(who.transform.position, Bottom) < Reach;

    public string GetHoverName() => Localization.instance.Localize("$vb_rope_ladder");
    public float GetHoverOffset() => 0f;

    public string GetHoverText()
    {
        if (!InReach(Player.m_localPlayer))
        {
            return Localization.instance.Localize("$vb_rope_ladder\n<color=#888888>$piece_toofar</color>");
        }
        return Localization.instance.Localize("$vb_rope_ladder\n[<color=yellow><b>$KEY_Use</b></color>] $vb_climb_up");
    }

    // climbing puts the user at the target, facing its way
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        // Only a single press climbs; a held key, a hidden ladder, a missing target or a user out
        // of reach does nothing.
        if (hold || !_grip.enabled || m_target == null || !InReach(user))
        {
            return false;
        }
        user.transform.position = m_target.position;
        user.transform.rotation = m_target.rotation;
        user.SetLookDir(m_target.forward);
        // so the physics sees the new position at once
        Physics.SyncTransforms();
        return false;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
