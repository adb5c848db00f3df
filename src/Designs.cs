/*
 * Collects custom envelope pictures named *.livery.png from the mod's config folder, keyed by
 * their lowercased title, and turns one into an envelope material on demand. Find runs first and
 * rejects names the caller reports as taken. Next cycles through the sorted names. Cloth loads and
 * caches a copy of the plain material with the picture as its texture, falling back to the plain
 * material when a picture is missing or unusable. That failure is cached as null, so the warning
 * is logged once per name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace VikingBalloon;

// The envelope files in BepInEx/config/VikingBalloon — names, never paths.
internal static class Designs
{
    // name -> path, kept sorted so the designs come in the same order to everybody
    private static readonly SortedDictionary<string, string> Files =
        new SortedDictionary<string, string>(StringComparer.Ordinal);
    private static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();
    private const string Folder = "VikingBalloon";
    private const string FileEnding = ".livery.png";
    private const int MaxSize = 2048;

    internal static int Count => Files.Count;
    internal static IEnumerable<string> Names => Files.Keys;
    internal static bool Has(string name) => Files.ContainsKey(name);

    internal static void Find(Func<string, bool> taken)
    {
        try
        {
            string folder = Path.Combine(Paths.ConfigPath, Folder);
            if (!Directory.Exists(folder)) return;
            foreach (string file in Directory.GetFiles(folder, "*" + FileEnding))
            {
                // Example: Red.Stripes.livery.png becomes red.stripes; files whose titles differ
                // only in case map to one key, and the later one in GetFiles order wins.
                string name = Title(file).ToLowerInvariant();
                if (name.Length == 0 || taken(name))
                    Plugin.Log.LogWarning(Path.GetFileName(file) + ": this name can't be used, please rename the picture");
                else Files[name] = file;
            }
        }
        catch (Exception error) { Plugin.Log.LogWarning("Own designs could not be searched: " + error.Message); }
        if (Count > 0) Plugin.Log.LogInfo(Count + " own designs: " + string.Join(", ", Files.Keys));
    }

    internal static string Title(string nameOrFile)  // what's written in the piece description
    {
        // Accepts either a stored key, which is looked up to its path, or a path or file name used
        // as it is.
        string file = Path.GetFileName(Files.TryGetValue(nameOrFile, out string path) ? path : nameOrFile);
        return file.EndsWith(FileEnding, StringComparison.OrdinalIgnoreCase)
            ? file.Substring(0, file.Length - FileEnding.Length)
            : file;
    }

    // The next design after this one, and its place
    internal static string Next(string current, out int number)
    {
        List<string> names = new List<string>(Files.Keys);
        // Wraps around, and an unknown name gives −1 + 1 = 0, the first design; with [a, b, c] and
        // current c, it returns a with number 1.
        int at = (names.IndexOf(current) + 1) % names.Count;
        number = at + 1;
        return names[at];
    }

    internal static Material Cloth(string name, Material plain)
    {
        if (!Materials.TryGetValue(name, out Material material))
        {
            Texture2D texture = Load(name);
            // A failed load is cached as null, so the file isn't read again.
            material = texture == null ? null : new Material(plain) { name = "VB_Envelope_" + name, mainTexture = texture };
            Materials[name] = material;
        }
        return material != null ? material : plain;
    }

    private static Texture2D Load(string name)
    {
        if (!Files.TryGetValue(name, out string file))
        {
            Plugin.Log.LogWarning("Design " + name + " isn't in BepInEx/config/" + Folder + ", the airship looks unpainted here");
            return null;
        }
        try
        {
            Texture2D texture = AssetUtils.LoadImage(File.ReadAllBytes(file));
            // Pictures over 2048 pixels on either side are refused and their texture destroyed.
            if (texture == null || texture.width > MaxSize || texture.height > MaxSize)
            {
                Plugin.Log.LogWarning(Path.GetFileName(file) + ": not a picture, or larger than " + MaxSize + " pixels");
                if (texture != null) UnityEngine.Object.Destroy(texture);
                return null;
            }
            texture.name = "VB_Envelope_" + name;
            texture.wrapMode = TextureWrapMode.Repeat;
            // Compressed only when both sides are multiples of 4, since block compression works on
            // 4×4 blocks.
            if (texture.width % 4 == 0 && texture.height % 4 == 0) texture.Compress(true);
            // Uploads without mipmaps and drops the CPU-side copy of the pixels.
            texture.Apply(false, true);
            return texture;
        }
        catch (Exception error)
        {
            Plugin.Log.LogWarning(Path.GetFileName(file) + " could not be loaded: " + error.Message);
            return null;
        }
    }
}
