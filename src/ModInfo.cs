/*
 * The mod's name and version string as compile-time constants.
 */
namespace VikingBalloon
{
    internal static class ModInfo
    {
        public const string Name = "VikingBalloon";
        public const string Version = "0.9.0";
    }
}
