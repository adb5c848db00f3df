// Stand-in for Jotunn's main plugin (Jotunn.Main): its GUID, and the two moments of the game it
// hooks: the vanilla prefabs are there (content is registered, requirements resolved), and the
// GUI is created.
using Jotunn.Managers;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
        internal static readonly BepInEx.Logging.ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Jotunn");

        // Called by the game once ObjectDB and ZNetScene hold the vanilla prefabs.
        public static void OnVanillaPrefabsReady()
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            ItemManager.Instance.RegisterAll();
            PieceManager.Instance.RegisterAll();
        }

        // Called by the game when its GUI exists; a headless server has none.
        public static void OnGuiCreated()
        {
            if (GUIManager.IsHeadless()) return;
            GUIManager.CreateFront();
        }
    }
}
