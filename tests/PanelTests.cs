/*
 * Drives the catalog panel through TestWorld's scripted input (keys, clicks, right-clicks, typing,
 * pointing) and checks which tiles stay active, what the details and tooltip show, and that a
 * click cancels the game's item drag. Every test calls TestWorld.Reload and opens the panel with
 * F2 before anything else.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The catalog panel as the runtime builds it, driven by the host's actions.</summary>
public class PanelTests
{
    /// <summary>
    /// Scans the 32 tile slots in order and keeps only the active ones, so the names follow
    /// on-screen order and an unused slot never shows up.
    /// </summary>
    private static string[] TileNames() =>
        Enumerable.Range(0, 32).Select(i => TestWorld.Ui("Tile." + i))
            .Where(tile => tile.activeSelf)
            .Select(tile => tile.GetComponent<UeiEntryClickHandler>().Entry.DisplayName).ToArray();

    [Fact]
    public void SearchAndCategoriesNarrowTheTiles()
    {
        TestWorld.Reload();
        TestWorld.Do("key F2\nframe 1");
        Assert.Contains("Apple", TileNames());
        Assert.Contains("Water", TileNames());

        // The mixed-case query still matches only Scrap, so the search ignores case.
        TestWorld.Do("click Search\ntype sCR");
        Assert.Equal(new[] { "Scrap" }, TileNames());

        // Three backspaces empty the query before the category is picked; otherwise the Liquid
        // filter would also be narrowed by the leftover search text.
        TestWorld.Do("click Search\ntype \b\b\b\nclick Category.Liquid");
        Assert.Equal(new[] { "Fuel", "Water" }, TileNames());
        TestWorld.Do("click Category.material");
        Assert.Equal(new[] { "Flint", "Hide", "Scrap" }, TileNames());
    }

    [Fact]
    public void ARightClickPutsAnEntryFirstAndSavesIt()
    {
        TestWorld.Reload();
        // Under the material category, Scrap is the third tile (index 2), after Flint and Hide.
        TestWorld.Do("key F2\nclick Category.material\nrclick Tile.2");
        Assert.Equal(new[] { "Scrap", "Flint", "Hide" }, TileNames());
        Assert.Contains("item:scrap", System.IO.File.ReadAllText(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "uei.catalog.cfg")));

        TestWorld.Do("click Category.Favorites");
        Assert.Equal(new[] { "Scrap" }, TileNames());
        TestWorld.Do("click ClearFavorites");
        Assert.Empty(TileNames());
        Assert.False(TestWorld.Ui("ClearFavorites").activeSelf);
    }

    [Fact]
    public void AnItemsDetailsShowItsCardsSupplementAndRecipes()
    {
        TestWorld.Reload();
        TestWorld.LoadSources();
        TestWorld.Do("key F2\nclick Search\ntype scrap\nclick Tile.0");

        Assert.Equal("Wooden crate", TestWorld.Text("Card.0"));
        Assert.Equal("Break · independent drop", TestWorld.Ui("Card.0").transform.Find("Method").GetComponent<TMPro.TMP_Text>().text);
        Assert.Equal("crate", TestWorld.Ui("Card.0").transform.Find("Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);
        // The old note that a route covers ("Wooden crate") is dropped; the other stays.
        Assert.Equal("Other notes:\nOld mine", TestWorld.Text("Details.Supplement"));
        // The check mark is part of the first recipe's text and is absent from the second.
        Assert.Equal("Used for Knife ✓", TestWorld.Text("Recipe.0"));
        Assert.Equal("Used for Water bottle", TestWorld.Text("Recipe.1"));

        // Hovering a card shows its tooltip in the game's own.
        TestWorld.Do("point Card.1");
        Assert.Equal("Wooden crate", Tooltip.title);
        Assert.StartsWith("Break Wooden crate: 1 random draw(s)", Tooltip.text);
    }

    [Fact]
    public void ALeftClickOnThePanelWhileTheGameDragsAnItemCancelsTheDrag()
    {
        TestWorld.Reload();
        TestWorld.Do("key F2\npoint Tile.0");
        // The drag is set up only after the pointer rests on Tile.0, so the following click lands
        // on the panel.
        PlayerCamera.main.dragItem = new GameObject("Dragged").AddComponent<Item>();
        PlayerCamera.main.dragImage.enabled = true;

        TestWorld.Do("click Tile.0");

        // Unity's == on the Item also counts a destroyed object as null, so the test passes
        // whether the drag is cleared or destroyed.
        Assert.True(PlayerCamera.main.dragItem == null);
        Assert.False(PlayerCamera.main.dragImage.enabled);
    }
}
