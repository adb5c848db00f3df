/*
 * Builds the airship piece from the game's Karve, whose clone brings the hull colliders, the float
 * collider, the helm, the chest and the health. The envelope, the burner with its flame, the
 * propeller, the rudder, the lights, the sounds and the rope ladder are built in code, as
 * ItemModels builds the items, and wired into AirshipVisuals and RopeLadder. Register hands the
 * piece to Jotunn with Content's config and then to Content.Remember. The painted envelope cloths
 * are drawn in code on every call; Liveries keeps the material made from each.
 */
using System;
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;
using TorteRex.Shared;
using UnityEngine;

namespace VikingBalloon;

// The airship piece and its envelope cloths.
internal static class Airship
{
    internal const string Prefab = "VB_Airship";

    /// <summary>
    /// The vanilla ship the airship is cloned from.
    /// </summary>
    private const string Base = "Karve";

    /// <summary>
    /// Every part sits on the ship's layer, which the downward ground rays leave out.
    /// </summary>
    private static readonly int Layer = LayerMask.NameToLayer("vehicle");

    private static readonly Color Cloth = new(.86f, .84f, .78f);
    private static readonly Color Rope = new(.50f, .38f, .25f);

    internal static void Register()
    {
        // The clone waits inactive, so none of the parts added below wake before it is placed.
        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(Prefab, Base);
        Material wood = prefab.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        Container chest = prefab.GetComponentInChildren<Container>(true);
        chest.m_width = AirshipVisuals.ChestWidth;
        chest.m_height = AirshipVisuals.ChestHeight;

        Envelope(prefab.transform, wood);
        prefab.AddComponent<AirshipPhysics>();
        AirshipVisuals visuals = prefab.AddComponent<AirshipVisuals>();
        Burner(prefab.transform, visuals, wood);
        Engine(prefab.transform, visuals, wood);
        Lights(prefab.transform, visuals);
        visuals.m_windSound = Sound(prefab.transform, "WindSound", Blank("VB_Wind", 4f), true);
        visuals.m_hornSound = Sound(prefab.transform, "HornSound", HornSound.Clip, false);
        Ladder(prefab.transform, wood);

        // A headless server gets no icon here, and Content falls back to the embedded one.
        CustomPiece piece = new CustomPiece(prefab, false, Content.AirshipPiece("$vb_airship", Icons.Render(prefab)));
        PieceManager.Instance.AddPiece(piece);
        Content.Remember(piece.Piece);
    }

    // The gas bag over the basket, with the rigging down to the hull.
    private static void Envelope(Transform root, Material wood)
    {
        List<CombineInstance> bag = [];
        bag.Add(new CombineInstance
        {
            mesh = Shapes.Sphere,
            transform = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(6.5f, 7f, 11f)),
        });
        Material plain = new(wood) { name = "VB_Envelope", color = Cloth, mainTexture = Texture2D.whiteTexture };
        GameObject envelope = Shapes.Merge(root, "Envelope", bag, plain);
        envelope.transform.localPosition = new Vector3(0f, 8f, 0f);

        List<CombineInstance> rigging = [];
        foreach (float x in new[] { -1.1f, 1.1f })
            foreach (float z in new[] { -3.5f, 3.5f })
                Shapes.Tube(rigging, new Vector3(x, 0.4f, z), new Vector3(x * 2.2f, 5.2f, z * 1.2f), .05f);
        Shapes.Merge(root, "Rigging", rigging, new Material(wood) { color = Rope });
    }

    // The burner under the envelope: the tank to look at and feed, the flame, and its sounds.
    private static void Burner(Transform root, AirshipVisuals visuals, Material wood)
    {
        Transform burner = Part(root, "Burner", new Vector3(0f, 2.4f, 0f));
        burner.gameObject.AddComponent<FuelTank>();
        BoxCollider grip = burner.gameObject.AddComponent<BoxCollider>();
        grip.size = new Vector3(.8f, .8f, .8f);
        grip.isTrigger = true;
        List<CombineInstance> tank = [];
        Shapes.Tube(tank, new Vector3(0f, -.3f, 0f), new Vector3(0f, .2f, 0f), .6f);
        Shapes.Tube(tank, new Vector3(0f, .2f, 0f), new Vector3(0f, .5f, 0f), .25f);
        Shapes.Merge(burner, "Tank", tank, new Material(wood) { color = new Color(.4f, .4f, .43f) });

        // Inactive until the burner lights; AirshipVisuals scales the particles and the light.
        Transform flame = Part(burner, "Flame", new Vector3(0f, .9f, 0f));
        flame.gameObject.SetActive(false);
        foreach (var (name, size) in new[] { ("Core", .5f), ("Glow", 1.1f) })
        {
            ParticleSystem.MainModule main = Part(flame, name, Vector3.zero).gameObject.AddComponent<ParticleSystem>().main;
            main.startSizeMultiplier = size;
        }
        Light glow = flame.gameObject.AddComponent<Light>();
        glow.color = new Color(1f, .6f, .25f);
        glow.intensity = 2f;
        glow.range = 12f;
        visuals.m_flame = flame.gameObject;

        visuals.m_burnerSound = Sound(burner, "BurnerSound", Blank("VB_Burner", 3f), true);
        visuals.m_ignitionSound = Blank("VB_Ignition", .5f);
        visuals.m_ventSound = Sound(Part(root, "Vent", new Vector3(0f, 14.5f, 0f)), "VentSound", VentSound.Clip, true);
    }

    // The propeller and the rudder at the stern, with the engine's sound.
    private static void Engine(Transform root, AirshipVisuals visuals, Material wood)
    {
        Transform propeller = Part(root, "Propeller", new Vector3(0f, 1.4f, -4.6f));
        List<CombineInstance> blades = [];
        Shapes.Box(blades, Vector3.zero, new Vector3(2.2f, .25f, .06f), Quaternion.Euler(0f, 0f, 20f));
        Shapes.Box(blades, Vector3.zero, new Vector3(2.2f, .25f, .06f), Quaternion.Euler(0f, 0f, 110f));
        Shapes.Ball(blades, Vector3.zero, .3f);
        Shapes.Merge(propeller, "Blades", blades, wood);
        visuals.m_propeller = propeller;

        Transform rudder = Part(root, "Rudder", new Vector3(0f, .9f, -4.3f));
        List<CombineInstance> blade = [];
        Shapes.Box(blade, new Vector3(0f, 0f, -.5f), new Vector3(.08f, 1.2f, 1f));
        Shapes.Merge(rudder, "Blade", blade, wood);
        visuals.m_rudder = rudder;

        AudioClip motor = EngineSound.Clip;
        visuals.m_engineMotor = motor;
        visuals.m_engineHum = Blank("VB_Hum", 2f);
        visuals.m_engineSound = Sound(propeller, "EngineSound", motor, true);
    }

    // The searchlight at the bow, and the logo lights on the envelope's sides; both start off.
    private static void Lights(Transform root, AirshipVisuals visuals)
    {
        Transform searchlight = Part(root, "Searchlight", new Vector3(0f, 1.2f, 4.2f));
        searchlight.localRotation = Quaternion.Euler(20f, 0f, 0f);
        Light beam = searchlight.gameObject.AddComponent<Light>();
        beam.type = LightType.Spot;
        beam.range = Tuning.LightRange;
        beam.spotAngle = 35f;
        beam.intensity = 3f;
        searchlight.gameObject.SetActive(false);
        visuals.m_searchlight = searchlight.gameObject;

        Transform logos = Part(root, "LogoLights", Vector3.zero);
        foreach (float side in new[] { -1f, 1f })
        {
            Transform lamp = Part(logos, side < 0f ? "Port" : "Starboard", new Vector3(side * 5f, 8f, 0f));
            lamp.localRotation = Quaternion.Euler(0f, side < 0f ? 90f : -90f, 0f);
            Light light = lamp.gameObject.AddComponent<Light>();
            light.type = LightType.Spot;
            light.range = 6f;
            light.spotAngle = 60f;
        }
        logos.gameObject.SetActive(false);
        visuals.m_logoLights = logos.gameObject;
    }

    // The rope ladder over the side, and where climbing it puts the player on the deck.
    private static void Ladder(Transform root, Material wood)
    {
        Transform hook = Part(root, "RopeLadder", new Vector3(1.3f, .2f, 0f));
        // The grip is a trigger: it is there to be looked at and climbed, not to land on.
        BoxCollider grip = hook.gameObject.AddComponent<BoxCollider>();
        grip.isTrigger = true;
        RopeLadder ladder = hook.gameObject.AddComponent<RopeLadder>();
        Material rope = new(wood) { color = Rope };
        ladder.m_left = Line(hook, "Left", rope);
        ladder.m_right = Line(hook, "Right", rope);
        ladder.m_rungs = Line(hook, "Rungs", rope);
        Transform target = Part(root, "LadderTarget", new Vector3(.6f, .6f, 0f));
        target.localRotation = Quaternion.Euler(0f, -90f, 0f);
        ladder.m_target = target;
    }

    private static LineRenderer Line(Transform parent, string name, Material material)
    {
        LineRenderer line = Part(parent, name, Vector3.zero).gameObject.AddComponent<LineRenderer>();
        line.useWorldSpace = false;
        line.startWidth = line.endWidth = .04f;
        line.sharedMaterial = material;
        return line;
    }

    private static AudioSource Sound(Transform parent, string name, AudioClip clip, bool loop)
    {
        AudioSource source = Part(parent, name, Vector3.zero).gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        source.playOnAwake = false;
        source.spatialBlend = 1f;
        source.volume = 0f;
        return source;
    }

    /// <summary>
    /// A silent placeholder for a sound the code doesn't make.
    /// </summary>
    private static AudioClip Blank(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

    // Parented first, so what is added to it waits with the inactive prefab.
    private static Transform Part(Transform parent, string name, Vector3 position)
    {
        GameObject part = new(name) { layer = Layer };
        part.transform.SetParent(parent, false);
        part.transform.localPosition = position;
        return part.transform;
    }

    // The envelope cloths: eight gores around the bag, drawn as stripes across the texture.
    internal static Texture2D RedTexture() => Stripes("red", new Color(.62f, .17f, .12f), new Color(.87f, .80f, .65f));

    internal static Texture2D BlueTexture() => Stripes("blue", new Color(.18f, .30f, .58f), new Color(.87f, .80f, .65f));

    internal static Texture2D CamoTexture()
    {
        Color olive = new(.33f, .37f, .20f), brown = new(.37f, .27f, .17f), dark = new(.16f, .19f, .11f);
        return Texture("camo", p =>
        {
            // Two layers of soft blobs from crossing waves, so the pattern has no straight edges.
            float wave = Mathf.Sin(p.x * .045f + Mathf.Sin(p.y * .03f) * 2f) + Mathf.Sin(p.y * .06f + Mathf.Sin(p.x * .025f) * 1.5f);
            float spots = Mathf.Sin(p.x * .11f + 1.3f) * Mathf.Sin(p.y * .09f + .7f);
            Color color = Draw.Over(olive, brown, Draw.Fill(-wave * 8f));
            return Draw.Over(color, dark, Draw.Fill((.35f - spots) * 12f));
        });
    }

    private static Texture2D Stripes(string name, Color first, Color second) => Texture(name, p =>
    {
        // Each gore is 32 pixels wide; every other one is painted, with a one-pixel soft seam.
        float gore = Mathf.Repeat(p.x, 64f);
        return Draw.Over(second, first, Draw.Fill(Draw.Box(new Vector2(gore, 0f), new Vector2(16f, 0f), new Vector2(16f, 1f))));
    });

    private static Texture2D Texture(string name, Func<Vector2, Color> color)
    {
        const int size = 256;
        Color[] pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                pixels[y * size + x] = color(new Vector2(x + .5f, y + .5f));
        Texture2D texture = new(size, size, TextureFormat.RGBA32, true) { name = "VB_Envelope_" + name, wrapMode = TextureWrapMode.Repeat };
        texture.SetPixels(pixels);
        texture.Apply(true, true);
        return texture;
    }
}
