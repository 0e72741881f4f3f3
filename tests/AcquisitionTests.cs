/*
 * Builds acquisition indexes from a hand-made snapshot and checks the routes, cards, text and note
 * filtering read from them. The Index helper fixes six items, three categories and a liquid list
 * naming only water, so each test varies just the buildings it passes in. Every test is data in
 * and values out, with no scene or host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>The ways of obtaining an entry, from a snapshot to cards and text; no host needed.</summary>
public class AcquisitionTests
{
    /// <summary>
    /// Crate draws twice from the material category, has two alike half-chance scrap drops that the
    /// tests expect as one fixed-drop route of two rolls at 50%, and has one sure flint drop;
    /// contextId doubles as the context name.
    /// </summary>
    private static UeiAcquisitionBuilding Crate(string key = "crate:0", string contextId = "") =>
        new UeiAcquisitionBuilding(key, "crate", "Crate", 2, new[] { "material" },
            new[] { new UeiAcquisitionDrop("scrap", 0.5), new UeiAcquisitionDrop("scrap", 0.5) },
            new[] { new UeiAcquisitionDrop("flint", 1) }, contextId: contextId, contextName: contextId);

    /// <summary>
    /// Item keys compare without case, so a lookup by "SCRAP" still finds scrap; the bottle lists
    /// water twice in different case, plus lava, which the liquid list lacks.
    /// </summary>
    private static UeiAcquisitionIndex Index(params UeiAcquisitionBuilding[] buildings) =>
        UeiAcquisitionIndex.Build(new UeiAcquisitionSnapshot(
            new Dictionary<string, UeiAcquisitionItem>(StringComparer.OrdinalIgnoreCase)
            {
                ["scrap"] = new UeiAcquisitionItem("scrap", "Scrap", 0),
                ["flint"] = new UeiAcquisitionItem("flint", "Flint", 1),
                ["apple"] = new UeiAcquisitionItem("apple", "Apple", 5),
                ["pear"] = new UeiAcquisitionItem("pear", "Pear", 5, untradeable: true),
                ["rifle"] = new UeiAcquisitionItem("rifle", "Rifle", 0, untradeable: true),
                ["bottle"] = new UeiAcquisitionItem("bottle", "Bottle", 3, contents: new[]
                {
                    new UeiAcquisitionLiquidContent("water", 0.5), new UeiAcquisitionLiquidContent("WATER", 0.25),
                    new UeiAcquisitionLiquidContent("lava", 1)
                })
            },
            new Dictionary<string, string[]>
            {
                ["food"] = new[] { "apple", "pear" },
                ["container"] = new[] { "bottle" },
                ["material"] = new[] { "scrap", "flint" }
            },
            new[] { "water" }, buildings));

    [Fact]
    public void AnIndexBuiltFromASnapshotHoldsEveryRoute()
    {
        UeiAcquisitionIndex index = Index(Crate());

        var scrap = index.Get(UeiEntryKind.Item, "SCRAP");
        // Material holds scrap and flint, so one pool draw gives scrap at 0.5 and two draws give 1
        // − 0.5² = 0.75 at least once.
        Assert.Equal(new[] { UeiAcquisitionRouteKind.FixedDrop, UeiAcquisitionRouteKind.RandomPool }, scrap.Select(r => r.Kind));
        Assert.Equal(2, scrap[0].Draws);
        Assert.Equal(0.75, scrap[1].AtLeastOnce, 6);
        Assert.Equal(UeiAcquisitionRouteKind.AlwaysDrop, index.Get(UeiEntryKind.Item, "flint")[0].Kind);
        // Apple and pear both have value 5, but untradeable pear gets no route, while the
        // untradeable rifle of value 0 is expected as a weapon trade.
        Assert.Equal(UeiAcquisitionRouteKind.Trade, index.Get(UeiEntryKind.Item, "apple").Single().Kind);
        Assert.Empty(index.Get(UeiEntryKind.Item, "pear"));
        Assert.Equal(UeiAcquisitionRouteKind.WeaponTrade, index.Get(UeiEntryKind.Item, "rifle").Single().Kind);
        // The bottle's water amounts add across case, 0.5 + 0.25 = 0.75; lava gets no route
        // because the liquid list holds only water.
        UeiAcquisitionRoute water = index.Get(UeiEntryKind.Liquid, "water").Single();
        Assert.Equal("bottle", water.Container.Id);
        Assert.Equal(0.75, water.Amount);
        Assert.Empty(index.Get(UeiEntryKind.Liquid, "lava"));
    }

    [Fact]
    public void CardsShowEachFactAndAFilledContainerByItsOwnRoutes()
    {
        UeiAcquisitionIndex index = Index(Crate());

        UeiAcquisitionCard drop = UeiAcquisitionCard.Build(index, UeiEntryKind.Item, "scrap")[0];
        Assert.Equal("Crate", drop.Title);
        Assert.Equal("Break · independent drop", drop.Method);
        Assert.Equal("2 roll(s) at 50%\ncondition 100%", drop.Facts);
        Assert.Equal("Building", drop.SourceFallback);

        UeiAcquisitionCard water = UeiAcquisitionCard.Build(index, UeiEntryKind.Liquid, "water").Single();
        Assert.Equal(UeiAcquisitionRouteKind.Trade, water.Route.Kind);
        Assert.Equal("bottle", water.ViaContainer.Id);
        // A liquid card rides on its container's route: the bottle is sold by traders, and the
        // badge and tooltip carry the summed 0.75 units.
        Assert.Equal("0.75 units", water.ResultBadge);
        Assert.Equal("Sold by traders\nFilled in Bottle: 0.75", water.Tooltip);
    }

    [Fact]
    public void TextListsTheRoutesThenTheOldNotesNoRouteCovers()
    {
        UeiAcquisitionIndex index = Index(Crate());
        string notes = UeiAcquisition.Extract("Rusty metal.\nSource: Crate / Old mine");

        // Crate is already covered by a route, so only Old mine comes back as the supplement; the
        // partial load state adds the closing line about unread sources.
        string text = UeiAcquisitionText.Compose(index, UeiEntryKind.Item, "scrap", notes, UeiAcquisitionLoadState.Partial, out string supplement);

        Assert.Equal("Old mine", supplement);
        Assert.Equal(
            "Break Crate: 50% per roll, 2 roll(s), condition 100%\n" +
            "Break Crate: 2 random draw(s), 75% at least once, condition 100%\n" +
            "Other notes:\nOld mine\nSome sources could not be read.", text);
    }

    [Fact]
    public void DropsMergeOnlyWhenAlikeAndChancesAreClamped()
    {
        var building = new UeiAcquisitionBuilding("b:0", "b", "B", drops: new[]
        {
            new UeiAcquisitionDrop("scrap", 0.5), new UeiAcquisitionDrop("scrap", 0.25),
            new UeiAcquisitionDrop("scrap", 0.5, double.NaN), new UeiAcquisitionDrop("scrap", 0.5, double.NaN),
            new UeiAcquisitionDrop("flint", 0.4), new UeiAcquisitionDrop("apple", double.NaN)
        }, multiplier: 3);

        // Multiplier 3 lifts flint's 0.4 to 1.2, which is clamped to 1; the NaN-chance apple and
        // the indestructible building add no drop route, leaving apple only its trade.
        UeiAcquisitionIndex index = Index(building, new UeiAcquisitionBuilding("i:0", "i", "I", drops: new[] { new UeiAcquisitionDrop("apple", 1) }, indestructible: true));

        // The four scrap drops stay four routes, even the two with identical arguments whose third
        // is NaN; the last route's condition reads as unknown.
        Assert.Equal(4, index.Get(UeiEntryKind.Item, "scrap").Count);
        Assert.Equal(1, index.Get(UeiEntryKind.Item, "flint").Single(r => r.Kind == UeiAcquisitionRouteKind.FixedDrop).ProbabilityPerDraw);
        Assert.Equal(UeiAcquisitionRouteKind.Trade, index.Get(UeiEntryKind.Item, "apple").Single().Kind);
        Assert.Equal("condition unknown", UeiAcquisitionText.Condition(index.Get(UeiEntryKind.Item, "scrap")[3]));
    }

    [Fact]
    public void CardsOfOneBuildingIdMergeUnderTheContextFreeName()
    {
        // The contextual variant sorts first; the context-free one still becomes the card's route.
        UeiAcquisitionIndex index = Index(Crate("a:1", "mine"), Crate());

        // Both crates share the building id "crate", so one card holds both routes, titled by the
        // context-free Crate and listing the mine variant by its context name.
        UeiAcquisitionCard card = UeiAcquisitionCard.Build(index, UeiEntryKind.Item, "scrap")[0];

        Assert.Equal(2, card.Routes.Count);
        Assert.Equal("Crate", card.Title);
        Assert.Equal("Break Crate: 50% per roll, 2 roll(s), condition 100%\nAlso from:\n• Crate (mine)\n• Crate", card.Tooltip);
    }

    [Fact]
    public void AnEmptyCategoryMakesThePoolChanceUnknown()
    {
        var building = new UeiAcquisitionBuilding("b:0", "b", "B", 3, new[] { "material", "missing" });

        UeiAcquisitionRoute route = Index(building).Get(UeiEntryKind.Item, "scrap").Single();

        Assert.False(route.ProbabilityKnown);
        // 0.25 matches picking one of two categories and then scrap from material's two items;
        // because "missing" names no category, the chance is still marked unknown.
        Assert.Equal(0.25, route.ProbabilityPerDraw);
        Assert.Equal("Break B: 3 random draw(s), chance unknown", UeiAcquisitionText.Format(route));
        Assert.Equal("3 draw(s), chance unknown\ncondition 100%", UeiAcquisitionCard.Build(Index(building), UeiEntryKind.Item, "scrap")[0].Facts);
    }

    [Fact]
    public void OldNotesSplitAtSeparatorsOutsideBrackets()
    {
        UeiAcquisitionIndex index = Index(Crate());

        // A fully covered line stays when uncovered text follows it, and goes when none does.
        Assert.Equal("Old mine\nCrate\nShop", UeiAcquisitionSupplement.Filter(index, UeiEntryKind.Item, "scrap", "Crate / Old mine\nCrate\nShop"));
        Assert.Equal("Old mine", UeiAcquisitionSupplement.Filter(index, UeiEntryKind.Item, "scrap", "Crate / Old mine\nCrate"));
        Assert.Equal("Crate near a river", UeiAcquisitionSupplement.Filter(index, UeiEntryKind.Item, "scrap", "Crate near a river"));
        Assert.Equal("Crate / (Old mine", UeiAcquisitionSupplement.Filter(index, UeiEntryKind.Item, "scrap", "Crate / (Old mine"));
        Assert.Equal("(rare)\nCrate", UeiAcquisitionSupplement.Filter(index, UeiEntryKind.Item, "scrap", "(rare)\nCrate"));
    }

    [Fact]
    public void NotesAreTakenAfterASourceLabel()
    {
        Assert.Equal("Shop", UeiAcquisition.Extract("A tool.\nObtained from: Shop"));
        // The expected value drops the markup tags and the leading bar marks, and leaves out the
        // line after the block.
        Assert.Equal("Crate\nOld mine", UeiAcquisition.Extract("<color=#fc0>Source:\n| Crate\n| Old mine</color>\nNot a source"));
        Assert.Equal("Crate", UeiAcquisition.Extract("Source:\nCrate\nNot a source"));
        // A blank line right after the label gives empty notes, even with text below it.
        Assert.Equal(string.Empty, UeiAcquisition.Extract("Source:\n\nCrate"));
    }
}
