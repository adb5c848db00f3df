// Stand-in for BepInEx's Paths (BepInEx.Paths): the config folder, BepInEx/config under the
// current working directory at the time it is asked for.
using System.IO;

namespace BepInEx;

public static class Paths
{
    public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
}
