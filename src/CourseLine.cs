/*
 * Draws one world-space line, shared by every call, just ahead of the airship and pointing along
 * its horizontal velocity. It hides the line when there's no airship, the setting is off, the HUD
 * is hidden, or the ship moves at 1 or less. The line is created on first need, and if the shader
 * can't be found it stops trying for the rest of the session. Its direction eases toward the new
 * heading instead of snapping.
 */
using System.Linq;
using Logger = BepInEx.Logging.Logger;
using UnityEngine;

namespace VikingBalloon;

// Glowing line from the front of the airship on its heading
internal static class CourseLine
{
    private static LineRenderer _line;
    private static Vector3 _direction;  // the line turns with the airship smoothly
    private static bool _noShader;
    private const float Length = 30f;
    private const float Offset = 7f;
    private const float Height = 1f;
    private const float FromSpeed = 1f;
    private const float Smoothing = 3f;

    internal static void Update(AirshipPhysics airship)
    {
        Vector3 velocity = airship != null ? airship.Velocity : Vector3.zero;
        // Vertical motion is dropped so climbing neither tilts the line nor counts toward the
        // speed threshold.
        velocity.y = 0f;
        bool show = airship != null && Settings.CourseLine.Value && !Hud.IsUserHidden() && velocity.magnitude > FromSpeed;
        if (!show && _line != null && _line.enabled) _line.enabled = false;
        // The direction is reset so the line points straight along the heading when it next
        // appears.
        if (!show) { _direction = Vector3.zero; return; }

        if (_line == null) { if (_noShader || !Create()) return; }

        Vector3 wanted = velocity.normalized;
        _direction = _direction == Vector3.zero ? wanted
            : Vector3.Slerp(_direction, wanted, Mathf.Clamp01(Smoothing * Time.deltaTime)).normalized;
        // Starts 7 ahead of the ship's centre and 1 up, then runs 30 further.
        Vector3 start = airship.transform.position + Vector3.up * Height + _direction * Offset;
        _line.SetPosition(0, start);
        _line.SetPosition(1, start + _direction * Length);
        _line.enabled = true;
    }

    private static bool Create()
    {
        Shader shader = Resources.FindObjectsOfTypeAll<Shader>().FirstOrDefault(s => s.name == "Sprites/Default");
        if (shader == null)
        {
            _noShader = true;
            Plugin.Log.LogWarning("Course line: shader Sprites/Default not found");
            return false;
        }

        GameObject go = new GameObject("VB_CourseLine");
        _line = go.AddComponent<LineRenderer>();
        _line.useWorldSpace = true;
        _line.positionCount = 2;
        _line.startWidth = 0.08f;
        _line.endWidth = 0.03f;
        _line.sharedMaterial = new Material(shader) { name = "VB_CourseLine" };
        _line.startColor = new Color(1f, 0.9f, 0.6f, 0.7f);
        // The end is fully transparent, so the line fades out along its length.
        _line.endColor = new Color(1f, 0.9f, 0.6f, 0f);
        _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _line.receiveShadows = false;
        return true;
    }
}
