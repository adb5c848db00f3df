/*
 * Builds the models of held items from code instead of imported meshes. Each builder first calls
 * Clear, which takes the material of the item's current renderer, removes the LOD group and every
 * mesh renderer, and adds an "attach" child that carries a box collider. Every part is then placed
 * under the transform that Clear returns. Parts are gathered in CombineInstance lists and passed
 * to Shapes.Merge with a name and a material, which gives one merged child per colour. All
 * materials are copies of a wood material: Tinted keeps its texture, and Plain removes the texture
 * and the normal map.
 */
using System.Collections.Generic;
using UnityEngine;
using TorteRex.Shared;

namespace VikingBalloon;

// Item models are built in code: no assets, no modeling tools.
internal static class ItemModels
{
    /// <summary>
    /// Name of the prefab whose renderer material Pot reads in place of the item's own.
    /// </summary>
    internal const string Template = "FineWood";

    // The queen's brush: shaft, brass ferrule, white hair, red tip
    internal static void Brush(GameObject item)
    {
        // The size sets both the collider and its lift: with a y of .08 the attach point sits .04
        // up, so the base of the collider is at the item origin.
        Transform tr = Clear(item, new Vector3(.6f, .08f, .12f), out Material mat);

        // Each list becomes one merged child with a single material, so parts that share a colour
        // go in the same list.
        List<CombineInstance> staff = [];
        Shapes.Tube(staff, new Vector3(-.30f, 0, 0), new Vector3(.06f, 0, 0), .045f);
        Shapes.Merge(tr, "Handle", staff, mat);

        List<CombineInstance> ferrule = [];
        Shapes.Box(ferrule, new Vector3(.09f, 0, 0), new Vector3(.08f, .055f, .09f));
        Shapes.Merge(tr, "Ferrule", ferrule, Tinted(mat, new Color(.45f, .45f, .5f)));

        List<CombineInstance> hair = [];
        Shapes.Box(hair, new Vector3(.175f, 0, 0), new Vector3(.10f, .05f, .115f));
        Shapes.Merge(tr, "Hair", hair, Tinted(mat, new Color(1f, .95f, .8f)));

        List<CombineInstance> tip = [];
        Shapes.Box(tip, new Vector3(.245f, 0, 0), new Vector3(.05f, .046f, .10f));
        // The second box is narrower and sits further out, so the tip tapers.
        Shapes.Box(tip, new Vector3(.28f, 0, 0), new Vector3(.03f, .036f, .06f));
        Shapes.Merge(tr, "Tip", tip, Tinted(mat, new Color(.75f, .12f, .08f)));
    }

    internal static void Crate(GameObject item)
    {
        Vector3 size = new(.42f, .30f, .32f);
        Transform tr = Clear(item, size, out Material mat);

        List<CombineInstance> box = [];
        // Scaled by .94 so that the battens, which use the full size, stand slightly out from the
        // faces of the box.
        Shapes.Box(box, Vector3.zero, size * .94f);
        Shapes.Merge(tr, "Box", box, mat);

        List<CombineInstance> battens = [];
        // The battens sit at ±.36 of the width, which is .36 × .42 ≈ .151 either side of the
        // centre.
        foreach (float x in new[] { -.36f, .36f })
            Shapes.Box(battens, new Vector3(x * size.x, 0, 0), new Vector3(.045f, size.y, size.z));
        Shapes.Box(battens, Vector3.zero, new Vector3(size.x, .045f, size.z));
        Shapes.Merge(tr, "Battens", battens, Tinted(mat, new Color(.50f, .40f, .32f)));
    }

    internal static void Roll(GameObject item)
    {
        Transform tr = Clear(item, new Vector3(.9f, .32f, .32f), out Material mat);

        List<CombineInstance> cloth = [];
        Shapes.Tube(cloth, new Vector3(-.45f, 0, 0), new Vector3(.45f, 0, 0), .30f);
        Shapes.Box(cloth, new Vector3(0, -.12f, .1f), new Vector3(.9f, .025f, .16f));
        Shapes.Merge(tr, "Cloth", cloth, Tinted(mat, new Color(1.6f, 1.6f, 1.55f)));

        List<CombineInstance> rope = [];
        foreach (float x in new[] { -.24f, .24f })
            Shapes.Tube(rope, new Vector3(x - .02f, 0, 0), new Vector3(x + .02f, 0, 0), .32f);
        Shapes.Merge(tr, "Ropes", rope, Tinted(mat, new Color(.50f, .38f, .25f)));
    }

    // the field pot: clay, iron rim, pitch inside, cord loop on top
    internal static void Pot(GameObject item)
    {
        // Read before Clear runs; Clear's material output is thrown away here, so every part of
        // the pot is a Plain copy of this material.
        Material wood = Jotunn.Managers.PrefabManager.Instance.GetPrefab(Template)
            .GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        Transform tr = Clear(item, new Vector3(.34f, .36f, .34f), out Material _);

        // the body: a squashed sphere with a foot and a neck
        List<CombineInstance> clay = [];
        // Added directly so the sphere can be scaled unevenly: .34 wide but only .28 tall, which
        // flattens it.
        clay.Add(new CombineInstance
        {
            mesh = Shapes.Sphere,
            transform = Matrix4x4.TRS(new Vector3(0f, -.03f, 0f), Quaternion.identity,
                new Vector3(.34f, .28f, .34f)),
        });
        Shapes.Tube(clay, new Vector3(0, -.18f, 0), new Vector3(0, -.12f, 0), .20f);
        Shapes.Tube(clay, new Vector3(0, .06f, 0), new Vector3(0, .12f, 0), .24f);
        Shapes.Merge(tr, "Clay", clay, Plain(wood, new Color(.46f, .27f, .15f), .10f));

        List<CombineInstance> rim = [];
        Shapes.Tube(rim, new Vector3(0, .12f, 0), new Vector3(0, .155f, 0), .28f);
        Shapes.Merge(tr, "Rim", rim, Plain(wood, new Color(.34f, .19f, .10f), .10f));

        List<CombineInstance> pitch = [];
        Shapes.Tube(pitch, new Vector3(0, .15f, 0), new Vector3(0, .162f, 0), .23f); // surface
        Shapes.Ball(pitch, new Vector3(.112f, .142f, .030f), .060f);                 // bubbles
        Shapes.Ball(pitch, new Vector3(.134f, .148f, .035f), .028f);
        // drips down the outside
        Shapes.Tube(pitch, new Vector3(.136f, .150f, .036f), new Vector3(.138f, .112f, .036f), .026f);
        Shapes.Tube(pitch, new Vector3(.138f, .112f, .036f), new Vector3(.136f, .045f, .036f), .022f);
        Shapes.Tube(pitch, new Vector3(.136f, .045f, .036f), new Vector3(.160f, .000f, .040f), .024f);
        Shapes.Ball(pitch, new Vector3(.160f, -.002f, .040f), .036f);
        Shapes.Ball(pitch, new Vector3(.120f, .142f, -.05f), .045f);
        Shapes.Tube(pitch, new Vector3(.126f, .148f, -.052f), new Vector3(.128f, .100f, -.052f), .022f);
        Shapes.Ball(pitch, new Vector3(.128f, .099f, -.052f), .030f);
        Shapes.Merge(tr, "Pitch", pitch, Plain(wood, new Color(.03f, .028f, .025f), .85f));

        // rope loop over the top
        List<CombineInstance> rope = [];
        Vector3 prev = Vector3.zero;
        // Nine points on a half circle: a runs from 0 to π, so z goes from .14 to -.14, and y
        // peaks at .14 + .13 = .27 when i is 4.
        for (int i = 0; i <= 8; i++)
        {
            float a = Mathf.PI * i / 8f;
            Vector3 p = new(0, .14f + .13f * Mathf.Sin(a), .14f * Mathf.Cos(a));
            // The first point only seeds prev; each later point adds a tube from the previous one,
            // which makes eight segments in all.
            if (i > 0)
                Shapes.Tube(rope, prev, p, .022f);
            prev = p;
        }
        // Knots at both ends of the loop, where it meets the rim.
        Shapes.Ball(rope, new Vector3(0, .137f, .14f), .036f);
        Shapes.Ball(rope, new Vector3(0, .137f, -.14f), .036f);
        Shapes.Merge(tr, "Rope", rope, Plain(wood, new Color(.55f, .44f, .28f), 0f));
    }

    // untextured material without a normal map, with its own gloss
    private static Material Plain(Material wood, Color color, float gloss)
    {
        // A white main texture and no bump map let the colour show on its own; gloss then sets the
        // shine, from matte rope at 0 to wet pitch at .85.
        Material m = new(wood) { color = color, mainTexture = Texture2D.whiteTexture };
        m.SetTexture("_BumpMap", null);
        m.SetFloat("_Glossiness", gloss);
        return m;
    }

    /// <summary>
    /// Keeps the wood texture and normal map and changes only the tint.
    /// </summary>
    private static Material Tinted(Material wood, Color color) => new(wood) { color = color };

    private static Transform Clear(GameObject item, Vector3 size, out Material wood)
    {
        // The item must have at least one MeshRenderer among its children, and that material is
        // read before all of them are destroyed.
        wood = item.GetComponentInChildren<MeshRenderer>(true).sharedMaterial;
        // DestroyImmediate removes the old renderers at once, before the new parts are added under
        // the same item.
        Object.DestroyImmediate(item.GetComponent<LODGroup>());
        foreach (MeshRenderer renderer in item.GetComponentsInChildren<MeshRenderer>(true))
            Object.DestroyImmediate(renderer.gameObject);

        GameObject attach = new("attach") { layer = item.layer };
        attach.transform.SetParent(item.transform, false);
        attach.transform.localPosition = new Vector3(0, size.y * .5f, 0);
        attach.AddComponent<BoxCollider>().size = size;
        return attach.transform;
    }
}
