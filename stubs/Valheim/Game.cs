// Stand-in for the game's start (Valheim): the world (sea level 30, land with its ground at 32 m
// for x < 0, sea with its floor at 10 m for x >= 0, the Ashlands beyond z 1000), the vanilla
// prefabs the mod uses (items, the hammer and its stations, the Karve), the moments Jotunn hooks,
// the ship HUD, and the local player's spawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static Game instance;
    private GameObject _prefabs;

    private static readonly (string name, float weight, int stack)[] Items =
    {
        ("Wood", 2f, 50), ("FineWood", 2f, 50), ("TrollHide", 2f, 50), ("WolfPelt", 1f, 50), ("LeatherScraps", 0.5f, 50),
        ("Resin", 0.3f, 100), ("Guck", 1f, 50), ("Coal", 2f, 50), ("IronNails", 0.5f, 100), ("SurtlingCore", 1f, 50),
        ("DragonTear", 0.5f, 50), ("BlackMetal", 12f, 30), ("LinenThread", 0.2f, 50), ("YagluthDrop", 0.5f, 50),
        ("Wisp", 0.1f, 100), ("Eitr", 0.1f, 100), ("YggdrasilWood", 2f, 50), ("CeramicPlate", 1f, 50), ("AskHide", 2f, 50),
        ("FlametalNew", 12f, 30), ("BoneFragments", 0.5f, 50), ("Raspberry", 0.1f, 50), ("Blueberries", 0.1f, 50),
        ("QueensJam", 1f, 10), ("TrophyGoblinKing", 2f, 20), ("Tar", 1f, 50), ("MeadBaseTasty", 1f, 1), ("Hammer", 2f, 1)
    };

    private static readonly string[] Stations = { "piece_workbench", "forge", "piece_magetable", "blackforge", "piece_MeadCauldron" };

    // The world, the vanilla prefabs, Jotunn's moments and the local player, in the game's order.
    public static Player StartGame(IEnumerable<string> serverPlugins)
    {
        var main = new GameObject("_GameMain");
        instance = main.AddComponent<Game>();
        ZNet.instance = new ZNet();
        ZNet.instance.m_serverPlugins.UnionWith(serverPlugins);
        WorldGenerator.instance = new WorldGenerator();
        main.AddComponent<ZoneSystem>();
        main.AddComponent<EnvMan>();
        main.AddComponent<MaterialMan>();
        var mist = new GameObject("Mist");
        mist.SetActive(false);
        new GameObject("MistParticles").AddComponent<ParticleSystem>().transform.SetParent(mist.transform);
        mist.AddComponent<ParticleMist>();
        mist.SetActive(true);
        Ground("Land", -2500f, 32f);
        Ground("SeaFloor", 2500f, 10f);

        instance._prefabs = new GameObject("_VanillaPrefabs");
        instance._prefabs.SetActive(false);
        ObjectDB db = main.AddComponent<ObjectDB>();
        ZNetScene scene = main.AddComponent<ZNetScene>();
        var hammerTable = instance.Prefab("_HammerPieceTable").AddComponent<PieceTable>();
        foreach (var (name, weight, stack) in Items)
        {
            GameObject item = instance.Prefab(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = new ItemDrop.SharedData { m_name = "$item_" + name.ToLowerInvariant(), m_weight = weight, m_maxStackSize = stack, m_buildPieces = name == "Hammer" ? hammerTable : null };
            drop.m_itemData.m_dropPrefab = item;
            item.AddComponent<LODGroup>();
            Model(item.transform, "model", PrimitiveType.Cube, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f), WoodMaterial());
            db.m_items.Add(item);
            scene.m_prefabs.Add(item);
        }
        foreach (string name in Stations)
        {
            // Every crafting station here costs only 10 Wood. In the game most stations need other
            // materials too, such as the forge's stone, coal and copper.
            GameObject station = instance.Piece(name, "Wood", 10);
            station.AddComponent<CraftingStation>().m_name = "$" + name;
            hammerTable.m_pieces.Add(station);
        }
        hammerTable.m_pieces.Add(instance.Piece("wood_floor", "Wood", 2));
        scene.m_prefabs.AddRange(hammerTable.m_pieces);
        scene.m_prefabs.Add(instance.Karve());

        Jotunn.Main.OnVanillaPrefabsReady();
        if (!Application.isBatchMode)
        {
            instance.ShipHud();
            Jotunn.Main.OnGuiCreated();
        }

        var playerObject = new GameObject("Player");
        playerObject.transform.position = new Vector3(-10f, 32f, 0f);
        Player player = Player.m_localPlayer = playerObject.AddComponent<Player>();
        player.OnSpawned();
        return player;
    }

    private void LateUpdate() => ZInput.EndFrame();

    // Where a player walking to x, z stands.
    public static Vector3 GroundAt(float x, float z) =>
        Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, 2000f, LayerMask.GetMask("terrain"))
            ? hit.point : new Vector3(x, ZoneSystem.instance.m_waterLevel, z);

    private static void Ground(string name, float x, float top)
    {
        var ground = new GameObject(name) { layer = LayerMask.NameToLayer("terrain") };
        ground.transform.position = new Vector3(x, top - 50f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(5000f, 100f, 20000f);
    }

    private GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(_prefabs.transform, false);
        return go;
    }

    private static Material _wood;
    private static Material WoodMaterial() => _wood ??= new Material(Shader.Find("Standard")) { name = "wood", color = new Color(0.55f, 0.4f, 0.25f) };

    private static GameObject Model(Transform parent, string name, PrimitiveType shape, Vector3 position, Vector3 scale, Material material)
    {
        var model = new GameObject(name) { layer = parent.gameObject.layer };
        model.transform.SetParent(parent, false);
        model.transform.localPosition = position;
        model.transform.localScale = scale;
        model.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(shape);
        model.AddComponent<MeshRenderer>().sharedMaterial = material;
        return model;
    }

    private GameObject Piece(string name, string cost, int amount)
    {
        GameObject go = Prefab(name);
        go.layer = LayerMask.NameToLayer("piece");
        go.AddComponent<ZNetView>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = "$" + name;
        piece.m_resources = new[] { new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab(cost).GetComponent<ItemDrop>(), m_amount = amount } };
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 2f);
        go.AddComponent<WearNTear>();
        return go;
    }

    // The small boat: hull colliders at ship/smallboat_colliders, a float collider, the helm, a
    // chest and its health.
    private GameObject Karve()
    {
        GameObject karve = Prefab("Karve");
        karve.layer = LayerMask.NameToLayer("vehicle");
        karve.AddComponent<ZNetView>();
        Rigidbody body = karve.AddComponent<Rigidbody>();
        body.mass = 1000f;
        Ship ship = karve.AddComponent<Ship>();
        karve.AddComponent<ZSyncTransform>();
        karve.AddComponent<WearNTear>().m_health = 1000f;
        // This Piece is given no m_resources, so the boat needs nothing to build here. The game's
        // Karve has a list of build materials.
        Piece piece = karve.AddComponent<Piece>();
        piece.m_name = "$ship_karve";
        Transform hull = Model(karve.transform, "ship", PrimitiveType.Cube, Vector3.zero, Vector3.one, WoodMaterial()).transform;
        GameObject colliders = Child(hull, "smallboat_colliders", Vector3.zero);
        Child(colliders.transform, "keel", new Vector3(0f, -0.2f, 0f)).AddComponent<BoxCollider>().size = new Vector3(2.4f, 0.6f, 8f);
        Child(colliders.transform, "bow", new Vector3(0f, 0.3f, 3.6f)).AddComponent<BoxCollider>().size = new Vector3(1.6f, 0.6f, 0.8f);
        GameObject floater = Child(karve.transform, "FloatCollider", new Vector3(0f, 0.1f, 0f));
        ship.m_floatCollider = floater.AddComponent<BoxCollider>();
        ship.m_floatCollider.size = new Vector3(2.4f, 0.6f, 8f);
        ship.m_floatCollider.isTrigger = true;
        GameObject helm = Child(karve.transform, "controls", new Vector3(0f, 0.8f, -3f));
        helm.AddComponent<BoxCollider>().isTrigger = true;
        ShipControlls controls = helm.AddComponent<ShipControlls>();
        controls.m_ship = ship;
        controls.m_attachPoint = Child(helm.transform, "attach", new Vector3(0f, 0.2f, -0.5f)).transform;
        Container chest = Child(karve.transform, "piece_chest", new Vector3(0f, 0.5f, 2.5f)).AddComponent<Container>();
        chest.m_width = 2;
        chest.m_height = 2;
        ship.m_ashdamageEffects = Child(karve.transform, "AshDamageEffects", Vector3.zero);
        ship.m_ashdamageEffects.SetActive(false);
        return karve;
    }

    private static GameObject Child(Transform parent, string name, Vector3 position)
    {
        var child = new GameObject(name) { layer = parent.gameObject.layer };
        child.transform.SetParent(parent, false);
        child.transform.localPosition = position;
        return child;
    }

    // The ship HUD's speed markers; the fast-forward marker shows three arrows.
    private void ShipHud()
    {
        var root = new GameObject("ShipHud", typeof(RectTransform));
        Hud hud = root.AddComponent<Hud>();
        hud.m_shipHudRoot = Marker(root.transform, "ShipHudRoot", 0f, 0);
        hud.m_rudderBackward = Marker(hud.m_shipHudRoot.transform, "RudderBackward", -24f, 1);
        hud.m_rudderStop = Marker(hud.m_shipHudRoot.transform, "RudderStop", 0f, 0);
        hud.m_rudderSlow = Marker(hud.m_shipHudRoot.transform, "RudderSlow", 12f, 1);
        hud.m_rudderForward = Marker(hud.m_shipHudRoot.transform, "RudderForward", 24f, 2);
        hud.m_rudderFastForward = Marker(hud.m_shipHudRoot.transform, "RudderFastForward", 36f, 3);
    }

    private static GameObject Marker(Transform parent, string name, float y, int arrows)
    {
        var marker = new GameObject(name, typeof(RectTransform));
        marker.transform.SetParent(parent, false);
        var rect = (RectTransform)marker.transform;
        rect.localPosition = new Vector3(0f, y, 0f);
        rect.sizeDelta = new Vector2(24f, 12f * Mathf.Max(1, arrows));
        for (int i = 0; i < arrows; i++)
        {
            var arrow = new GameObject("Arrow", typeof(RectTransform));
            arrow.transform.SetParent(marker.transform, false);
            arrow.transform.localPosition = new Vector3(0f, 12f * i - 6f * (arrows - 1), 0f);
            ((RectTransform)arrow.transform).sizeDelta = new Vector2(24f, 10f);
            arrow.AddComponent<Image>();
        }
        marker.SetActive(false);
        return marker;
    }
}
