/*
 * Fills the game's static registries and scene by hand, so the plug-in finds a small world: two
 * liquids, items and their prefabs, loot pools, a crate, a deer and a trader, two recipes, key
 * binds, a canvas and a player camera, and items added through both optional mods. Build must run
 * before LoadPlugin, because the plug-in's base constructor already reads Paths to place its
 * config file. Items are made by AddItem, which pairs a registry entry with a prefab from Prefab
 * carrying an Item through WithItem; each prefab is drawn by a sprite of its own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's part: a small world with items, liquids, loot pools, a building, an animal and a
/// trader, two recipes, key binds and a player; its data folder; and loading the plug-in as the
/// loader does.
/// </summary>
public static class World
{
    /// <summary>Builds the world once; the loader's log and config go to the folder.</summary>
    public static void Build(string folder)
    {
        // Set first: BaseUnityPlugin's constructor builds its config path from this root, giving
        // folder/config/<GUID>.cfg, and the log goes to folder/LogOutput.log.
        Paths.BepInExRootPath = folder;
        Application.dataPath = Path.Combine(folder, "Game_Data");
        // UIUtil raycasts through EventSystem.current, and GameCanvas carries a GraphicRaycaster
        // for pointer hits.
        new GameObject("EventSystem", typeof(EventSystem));
        var cameraObject = new GameObject("Main Camera");
        Camera.main = cameraObject.AddComponent<Camera>();

        Liquids.Registry = new Dictionary<string, LiquidType>
        {
            { "water", new LiquidType { name = "Water", description = "Clean water." } },
            { "fuel", new LiquidType { name = "Fuel", description = "Burns well." } }
        };
        // Item ids ignore case here, so "Apple" finds the "apple" entry.
        Item.GlobalItems = new Dictionary<string, ItemInfo>(StringComparer.OrdinalIgnoreCase);
        AddItem("apple", "Apple", "food", 5f, "A crisp apple.");
        AddItem("knife", "Knife", "tool", 12f, "A sharp knife.");
        AddItem("flint", "Flint", "material", 1f, "A sharp stone.");
        AddItem("hide", "Hide", "material", 2f, "An animal's hide.");
        // Scrap's description carries an extra "Source:" line after a line break, and its value is
        // 0.
        AddItem("scrap", "Scrap", "material", 0f, "Rusty metal.\nSource: Wooden crate / Old mine");
        AddItem("rifle", "Rifle", "weapon", 200f, "A hunting rifle.");
        // The bottle is a liquid container holding half its capacity of 1 in water by default;
        // "water" is a key of Liquids.Registry above.
        Item.GlobalItems["bottle"] = new LiquidItemInfo
        {
            fullName = "Water bottle", category = "container", value = 3f, description = "Holds a litre.", sprite = Sprite.Named("bottle"),
            capacity = 1f, defaultContents = new List<LiquidStack> { new LiquidStack { liquidId = "water", amount = 0.5f } }
        };
        Resources.Register("items/bottle", Prefab("bottle").WithItem("bottle"));
        // Each category names the item ids that can be drawn from it; "material" holds three ids.
        ItemLootPool.pool = new Dictionary<string, List<string>>
        {
            { "food", new List<string> { "apple" } },
            { "tool", new List<string> { "knife" } },
            { "container", new List<string> { "bottle" } },
            { "material", new List<string> { "flint", "hide", "scrap" } }
        };

        GameObject crate = Prefab("crate");
        BuildingEntity building = crate.AddComponent<BuildingEntity>();
        building.id = "crate";
        building.fullName = "Wooden crate";
        // The crate has two separate scrap drops at 0.5 chance each, one flint that always drops,
        // and one guaranteed draw from the "material" pool of flint, hide and scrap.
        building.itemsDropOnDestroy = new[] { new ItemDrop { id = "scrap", chance = 0.5f }, new ItemDrop { id = "scrap", chance = 0.5f } };
        building.alwaysDrop = new[] { new ItemDrop { id = "flint" } };
        building.guaranteedDropAmount = 1;
        building.itemCategoriesToAdd = new[] { "material" };
        Resources.Register("buildings/crate", crate);

        GameObject deer = Prefab("deer");
        BuildingEntity animal = deer.AddComponent<BuildingEntity>();
        animal.id = "deer";
        animal.fullName = "Deer";
        animal.description = "A shy animal.";
        // Marked as an animal, the deer drops its hide always, with a condition between 0.5 and 1.
        animal.animal = true;
        animal.alwaysDrop = new[] { new ItemDrop { id = "hide", conditionMin = 0.5f, conditionMax = 1f } };
        Resources.Register("entities/deer", deer);

        GameObject trader = Prefab("trader");
        BuildingEntity traderEntity = trader.AddComponent<BuildingEntity>();
        traderEntity.id = "trader";
        traderEntity.fullName = "Trader";
        // The trader can't be destroyed and drops nothing; its head sprite renderer sits on a
        // child one unit above the trader's origin, with one sprite to choose from.
        traderEntity.indestructible = true;
        TraderScript script = trader.AddComponent<TraderScript>();
        var head = new GameObject("Head");
        head.transform.SetParent(trader.transform, false);
        head.transform.localPosition = new Vector3(0f, 1f, 0f);
        script.headRender = head.AddComponent<SpriteRenderer>();
        script.headSprites = new[] { Sprite.Named("trader_head") };
        Resources.Register("entities/trader", trader);
        Resources.Register("icons/crate", Sprite.Named("crate_icon"));

        // Knife is discovered and made before; bottle is discovered but not yet made.
        Recipes.recipes = new List<Recipe>
        {
            new Recipe { result = "knife", ingredients = new[] { "flint", "scrap" }, discovered = true, madeBefore = true },
            new Recipe { result = "bottle", ingredients = new[] { "scrap" }, discovered = true }
        };
        // PlayerCamera.Update reads left, right, crouch and jump through KeyBinds.GetBind, which
        // indexes the dictionary, so removing any of these four binds makes every frame throw.
        KeyBinds.Binds["left"] = KeyCode.A;
        KeyBinds.Binds["right"] = KeyCode.D;
        KeyBinds.Binds["jump"] = KeyCode.Space;
        KeyBinds.Binds["crouch"] = KeyCode.S;
        KeyBinds.Binds["pause"] = KeyCode.Escape;
        KeyBinds.Binds["toggleinventory"] = KeyCode.Tab;

        var gameCanvas = new GameObject("GameCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        var dragImage = new GameObject("DragImage", typeof(RectTransform));
        dragImage.transform.SetParent(gameCanvas.transform, false);
        var body = new GameObject("Player");
        body.transform.position = new Vector3(2f, 1f, 0f);
        var player = new GameObject("PlayerCamera");
        PlayerCamera camera = player.AddComponent<PlayerCamera>();
        camera.body = body.AddComponent<Body>();
        camera.mainCanvas = gameCanvas.GetComponent<Canvas>();
        camera.dragImage = dragImage.AddComponent<Image>();
        // The drag image must not take pointer hits, or it would sit under the pointer and block
        // the UI below it while an item is dragged.
        camera.dragImage.raycastTarget = false;
        // Set by hand, since the camera stub never assigns main itself.
        PlayerCamera.main = camera;

        // The optional mods register their items the way the game loads them.
        var laser = new CUCoreLib.Data.CustomItemInfo { id = "laser", icon = Sprite.Named("laser"), prefab = Prefab("laser").WithItem("laser") };
        laser.info = new ItemInfo { fullName = "Laser cutter", category = "tool", value = 50f, description = "Cuts anything." };
        // Goes through each mod's own registry, as the item would at game load.
        CUCoreLib.Registries.ItemRegistry.Register(laser);
        ScavPrototypeSexMod.Registers.ItemRegistry.Register("charm",
            new ItemInfo { fullName = "Lucky charm", category = "tool", value = 8f, description = "Brings luck." },
            Sprite.Named("charm"), Prefab("charm").WithItem("charm"));

        // Runs last, once every registry above is filled.
        GameInstall.Write(Application.dataPath);
    }

    /// <summary>Loads the plug-in from the host's folder, as the loader does.</summary>
    public static BaseUnityPlugin LoadPlugin() =>
        Chainloader.Load(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Uei.dll")));

    private static void AddItem(string id, string name, string category, float value, string description)
    {
        // A repeated id overwrites the earlier entry; the sprite, prefab and resource path
        // "items/<id>" all reuse the id.
        Item.GlobalItems[id] = new ItemInfo { fullName = name, category = category, value = value, description = description, sprite = Sprite.Named(id) };
        Resources.Register("items/" + id, Prefab(id).WithItem(id));
    }

    /// <summary>A prefab drawn by one sprite of its name.</summary>
    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<SpriteRenderer>().sprite = Sprite.Named(name);
        prefab.IsAsset = true;
        return prefab;
    }

    /// <summary>
    /// Returns the same prefab so calls can chain, as in Prefab("apple").WithItem("apple").
    /// </summary>
    private static GameObject WithItem(this GameObject prefab, string id)
    {
        prefab.AddComponent<Item>().id = id;
        return prefab;
    }
}
