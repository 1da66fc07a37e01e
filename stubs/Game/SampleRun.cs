// Stand-in for the game's content and the start of a run: made-up prefab assets, a level, session
// events, and the scene a run starts with (game manager, console, floor, wall, player, inventory,
// and a few live denizens).
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SampleRun
{
    /// <summary>Ends the run before, if any, and starts a new one.</summary>
    public static void Start()
    {
        End();
        if (CL_AssetManager.database == null) CL_AssetManager.database = LoadAssets();
        if (CommandConsole.instance == null) Object.DontDestroyOnLoad(new GameObject("Console").AddComponent<CommandConsole>());

        GameObject gm = Live("Game Manager", Vector3.zero, typeof(CL_GameManager));
        gm.GetComponent<CL_GameManager>().gameEntityPrefabs.AddRange(new[] { "Rat", "Vent", "Flare" }.Select(n => Asset(n).GetComponent<GameEntity>()));
        Box(Live("Floor", Vector3.zero), new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
        Box(Live("Wall", Vector3.zero), new Vector3(0f, 5f, 10.5f), new Vector3(200f, 10f, 1f));
        Live("Inventory", Vector3.zero, typeof(Inventory));

        GameObject body = Box(Live("Player", Vector3.zero, typeof(ENT_Player)), new Vector3(0f, 1f, 0f), new Vector3(0.6f, 2f, 0.6f));
        ENT_Player player = body.GetComponent<ENT_Player>();
        GameObject eye = new GameObject("Main Camera");
        eye.transform.SetParent(body.transform, false);
        eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        player.cam = eye.AddComponent<Camera>();
        player.perks.Add(new Perk { id = "quick_hands", title = "Quick Hands" });
        player.perks.Add(new Perk { id = "iron_grip", title = "Iron Grip" });

        Place("Rat", new Vector3(-1f, 0.2f, 4f));
        Place("Rat", new Vector3(1f, 0.2f, 4f));
        Place("Teeth", new Vector3(-3f, 1f, 7f));
        Place("Vent", new Vector3(3f, 0.1f, 6f));
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    /// <summary>Unloads the run's scene: every object but those kept across loads.</summary>
    public static void End()
    {
        foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null && g.scene.IsValid() && !g.kept).ToList())
            Object.Destroy(g);
    }

    private static GameObject Live(string name, Vector3 position, params Type[] parts)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        foreach (Type t in parts) go.AddComponent(t);
        return go;
    }

    private static void Place(string prefab, Vector3 position)
    {
        GameObject go = Object.Instantiate(Asset(prefab), position, Quaternion.identity);
        go.name = prefab;
    }

    private static GameObject Asset(string name)
    {
        WKAssetDatabase db = CL_AssetManager.database;
        return db.denizenPrefabs.Concat(db.itemPrefabs).Concat(db.entityPrefabs).First(g => g.name == name);
    }

    private static GameObject Box(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return go;
    }

    /// <summary>A prefab: an asset root when it has no parent, else a part of its parent.</summary>
    private static GameObject Prefab(string name, Transform parent, params Type[] parts)
    {
        GameObject go = new GameObject(name);
        if (parent == null) go.MarkAsset();
        else go.transform.SetParent(parent, false);
        foreach (Type t in parts) go.AddComponent(t);
        return go;
    }

    private static GameObject Item(string name)
    {
        GameObject go = Box(Prefab(name, null, typeof(Item_Object)), Vector3.zero, new Vector3(0.2f, 0.2f, 0.4f));
        go.GetComponent<Item_Object>().itemData = new Item { itemName = name };
        return go;
    }

    private static WKAssetDatabase LoadAssets()
    {
        var db = new WKAssetDatabase();
        db.denizenPrefabs.Add(Box(Prefab("Rat", null, typeof(Denizen), typeof(Rigidbody), typeof(Animator)), Vector3.zero, new Vector3(0.5f, 0.4f, 0.8f)));
        db.denizenPrefabs.Add(Box(Prefab("Rat King", null, typeof(Denizen)), Vector3.zero, new Vector3(1f, 1f, 1.5f)));
        db.denizenPrefabs.Add(Box(Prefab("Teeth", null, typeof(DEN_Teeth)), Vector3.zero, new Vector3(1f, 2f, 1f)));
        db.itemPrefabs.AddRange(new[] { Item("Flare"), Item("Piton"), Item("Rope Coil"), Item("Battery"), Item("Chalk"), Item("Lantern") });
        db.entityPrefabs.Add(Prefab("Vent", null, typeof(GameEntity)));
        Box(Prefab("Crate", null, typeof(CL_Prop), typeof(Rigidbody)), Vector3.zero, Vector3.one);
        foreach (string prop in new[] { "Ladder", "Plank", "Toolbox", "Bucket" }) Box(Prefab(prop, null, typeof(CL_Prop)), Vector3.zero, Vector3.one);
        Prefab("Spark FX", null, typeof(Renderer)).GetComponent<Renderer>().localBounds = new Bounds(Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        Prefab("HUD Canvas", null, typeof(RectTransform));

        GameObject level = Prefab("Level Silo", null, typeof(M_Level));
        Box(Prefab("Crab", Prefab("Wrapper", level.transform).transform, typeof(Denizen)), Vector3.zero, new Vector3(0.6f, 0.3f, 0.6f));
        Box(Prefab("Barrel", level.transform, typeof(CL_Prop)), Vector3.zero, new Vector3(0.6f, 1f, 0.6f));
        Box(Prefab("Crate", level.transform, typeof(CL_Prop), typeof(Rigidbody)), Vector3.zero, Vector3.one);
        db.levelAssets.Add(new M_Level.LevelAssetHolder { level = level.GetComponent<M_Level>() });

        db.sessionEvents.Add(new SessionEvent { name = "Blackout" });
        db.sessionEvents.Add(new SessionEvent { name = "Gas Leak" });
        db.sessionEvents.Add(new SessionEvent { name = "Night Shift", showInList = false });
        return db;
    }
}
