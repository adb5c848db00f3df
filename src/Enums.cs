/*
 * Three enums whose members take the values zero upward in their declared order.
 */
namespace VikingBalloon
{
    internal enum Altitude
    {
        Off,
        Vent,
        Hold,
        Burner
    }

    internal enum EngineSounds
    {
        Motor,
        Hum,
        Off
    }

    internal enum UpgradeMode
    {
        Craft,
        Included,
        Off
    }
}
