// Stand-in for the game's own types that the plugin calls (entities, player, game manager, events,
// asset database, levels, props, items, inventory), each doing the plain thing its name says.
using System.Collections.Generic;
using UnityEngine;

public class GameEntity : MonoBehaviour
{
    public static List<GameEntity> entities = new List<GameEntity>();
    public float health = 100f, maxHealth = 100f;
    public bool dead;

    protected virtual void Awake() { entities.Add(this); }
    protected virtual void OnDestroy() { entities.Remove(this); }

    public void Kill(string type)
    {
        health = 0f;
        dead = true;
    }

    public void Teleport(Vector3 position) { transform.position = position; }
}

public class AIGameEntity : GameEntity { }

public class Denizen : AIGameEntity { }

public class DEN_Teeth : AIGameEntity
{
    public static DEN_Teeth instance;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public void Despawn() { Destroy(gameObject); }
}

public class Perk
{
    public string id, title;
}

public class ENT_Player : GameEntity
{
    private static ENT_Player player;
    public Camera cam;
    public List<Perk> perks = new List<Perk>();
    public float speed = 5f, sprintSpeed = 8f, crouchSpeed = 2.5f, swimSpeed = 4f, jumpHeight = 1.2f, gravity = 20f, interactDistance = 3f;
    public int extraJumps;
    public Vector3 velocity;

    protected override void Awake()
    {
        base.Awake();
        player = this;
    }

    public static ENT_Player GetPlayer() { return player; }

    public void AddForce(Vector3 force, string source) { velocity += force; }
    public void RemovePerk(string id, bool notify) { perks.RemoveAll(p => p.id == id); }
    public void RemoveAllPerks(bool notify) { perks.Clear(); }
}

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;
    public static readonly Dictionary<string, (bool, string)> flags = new Dictionary<string, (bool, string)>();
    public List<GameEntity> gameEntityPrefabs = new List<GameEntity>();
    public bool lockPlayerInput, isPaused;

    private void Awake() { gMan = this; }

    public static bool isDead()
    {
        ENT_Player p = ENT_Player.GetPlayer();
        return p != null && p.dead;
    }

    public static void SetGameFlag(string flag, bool value, string data, bool save, bool notify) { flags[flag] = (value, data); }
}

public class SessionEvent
{
    public string name;
    public bool showInList = true;
}

public static class CL_EventManager
{
    public static readonly List<SessionEvent> running = new List<SessionEvent>();
    public static void StartEvent(SessionEvent e) { running.Add(e); }
    public static void StopAllEvents() { running.Clear(); }
}

public class WKAssetDatabase
{
    public List<GameObject> denizenPrefabs = new List<GameObject>(), itemPrefabs = new List<GameObject>(), entityPrefabs = new List<GameObject>();
    public List<M_Level.LevelAssetHolder> levelAssets = new List<M_Level.LevelAssetHolder>();
    public List<SessionEvent> sessionEvents = new List<SessionEvent>();
}

public static class CL_AssetManager
{
    public static WKAssetDatabase database;
    public static WKAssetDatabase GetFullCombinedAssetDatabase() { return database; }
}

public class M_Level : MonoBehaviour
{
    public class LevelAssetHolder
    {
        public M_Level level;
    }
}

public class CL_Prop : MonoBehaviour { }

public class Item
{
    public string itemName;
    public Item GetClone(GameObject owner, bool keepState) { return (Item)MemberwiseClone(); }
}

public class Item_Object : GameEntity
{
    public Item itemData;
}

public class Inventory : MonoBehaviour
{
    public static Inventory instance;
    public List<Item> items = new List<Item>();

    private void Awake() { instance = this; }

    public void AddItemToInventoryScreen(Vector3 position, Item item, bool playSound, bool fromWorld, bool last) { items.Add(item); }
    public void ClearInventory() { items.Clear(); }
}

public class WorldLoader : MonoBehaviour { }
public class CL_UIManager : MonoBehaviour { }
public class MenuManager : MonoBehaviour { }
