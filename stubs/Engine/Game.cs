// Stand-in for the game: the types that the plug-in reads, as plain fields and statics that a host
// fills. Where the game acts (the player camera reading input, alerts, its tooltip), it does the
// plainest thing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemInfo
{
    public string fullName = string.Empty;
    public string description = string.Empty;
    public string category = string.Empty;
    public float value;
    public bool untradeable;
    /// <summary>The item's own icon.</summary>
    public Sprite sprite;
}

public class LiquidItemInfo : ItemInfo
{
    public float capacity;
    public List<LiquidStack> defaultContents = new List<LiquidStack>();
}

public class LiquidStack
{
    public string liquidId;
    public float amount;
}

public class LiquidType
{
    public string name = string.Empty;
    public string description = string.Empty;
}

public static class Liquids
{
    public static Dictionary<string, LiquidType> Registry;
}

public class Item : MonoBehaviour
{
    public static Dictionary<string, ItemInfo> GlobalItems;

    public string id = string.Empty;
    public float condition = 1f;

    public static ItemInfo GetItem(string id) => GlobalItems.TryGetValue(id, out ItemInfo info) ? info : null;
}

public static class ItemLootPool
{
    public static Dictionary<string, List<string>> pool;
}

public class ItemDrop
{
    public string id;
    public float chance = 1f;
    public float conditionMin = 1f;
    public float conditionMax = 1f;
}

public class BuildingEntity : MonoBehaviour
{
    public string id = string.Empty;
    public string fullName = string.Empty;
    public string description = string.Empty;
    public bool indestructible;
    public bool animal;
    public ItemDrop[] itemsDropOnDestroy = new ItemDrop[0];
    public ItemDrop[] alwaysDrop = new ItemDrop[0];
    public string[] itemCategoriesToAdd = new string[0];
    public int guaranteedDropAmount;
    public float dropChanceMultiplier = 1f;
}

public class TraderScript : MonoBehaviour
{
    public SpriteRenderer headRender;
    public SpriteRenderer eyes;
    public Sprite[] headSprites = new Sprite[0];
    public Sprite[] eyeSprites = new Sprite[0];
    public int character;
}

public class Recipe
{
    public string result = string.Empty;
    public string[] ingredients = new string[0];
    /// <summary>The player has seen this recipe.</summary>
    public bool discovered;
    /// <summary>The player has made it at least once.</summary>
    public bool madeBefore;
}

public static class Recipes
{
    public static List<Recipe> recipes = new List<Recipe>();
}

public static class KeyBinds
{
    public static readonly Dictionary<string, KeyCode> Binds = new Dictionary<string, KeyCode>();

    public static KeyCode GetBind(string name) => Binds[name];
}

public static class PauseHandler
{
    public static bool paused;
}

public class ConsoleScript : MonoBehaviour
{
    public static ConsoleScript instance;
    public bool active;
}

public class MinigameBase : MonoBehaviour
{
    public static MinigameBase main;
    public bool currentMinigame;
}

public static class UIUtil
{
    public static List<RaycastResult> GetEventSystemRaycastResults(PointerEventData eventData)
    {
        var results = new List<RaycastResult>();
        EventSystem.current?.RaycastAll(eventData ?? new PointerEventData(EventSystem.current) { position = Input.mousePosition }, results);
        return results;
    }
}

public class Body : MonoBehaviour
{
    public Vector2 moveDir;
    public bool crouching;
    public bool endedJump;
    public bool alive = true;
}

/// <summary>The game's own tooltip: what it shows, or nothing.</summary>
public static class Tooltip
{
    public static string title;
    public static string text;
}

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera main;

    public Body body;
    public Canvas mainCanvas;
    public Item dragItem;
    public Image dragImage;
    public GameObject craftingPanel;
    public GameObject tradeMenu;
    public GameObject woundView;
    public bool radialOpen;
    public bool wantsJumpInput;
    public float timeHeldThrow;
    public readonly List<string> alerts = new List<string>();

    public void DoAlert(string message, bool important) => alerts.Add(message);

    /// <summary>Reads the bound keys into the body, and the held left button into the throw.</summary>
    private void Update()
    {
        if (body == null)
        {
            return;
        }
        Vector2 move = Vector2.zero;
        if (Input.GetKey(KeyBinds.GetBind("left")))
        {
            move.x -= 1f;
        }
        if (Input.GetKey(KeyBinds.GetBind("right")))
        {
            move.x += 1f;
        }
        body.moveDir = move;
        body.crouching = Input.GetKey(KeyBinds.GetBind("crouch"));
        if (Input.GetKeyDown(KeyBinds.GetBind("jump")))
        {
            wantsJumpInput = true;
            body.endedJump = false;
        }
        if (Input.GetKeyUp(KeyBinds.GetBind("jump")))
        {
            wantsJumpInput = false;
            body.endedJump = true;
        }
        timeHeldThrow = Input.GetKey(KeyCode.Mouse0) ? timeHeldThrow + Time.deltaTime : 0f;
    }
}
