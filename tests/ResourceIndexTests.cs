/*
 * Checks how UeiResourceIndex.Read turns a data folder's globalgamemanagers container into
 * resource paths, and that the full load feeds the acquisition index and the entity list. Install
 * writes a resources.assets with three objects and a globalgamemanagers whose container entries
 * point at them by file id and path id, across format versions with and without type trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game's resource index: read from its data folder, then loaded into the sources.</summary>
public class ResourceIndexTests
{
    private static string Folder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "uei-index-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>resources.assets with a GameObject (1), a Sprite (2) and a GameObject (3), and the
    /// container that points into it.</summary>
    private static string Install(int version, bool typeTrees, params (string path, int fileId, long pathId)[] container)
    {
        string folder = Folder();
        // Path ids follow list order from 1, so 1 and 3 are the GameObjects and 2 is the Sprite;
        // no object has path id 9.
        var objects = new List<(int, byte[])> { (1, new byte[3]), (213, new byte[9]), (1, new byte[16]) };
        File.WriteAllBytes(Path.Combine(folder, "resources.assets"), GameInstall.SerializedFile(version, typeTrees, objects, new string[0]));
        File.WriteAllBytes(Path.Combine(folder, "globalgamemanagers"), GameInstall.SerializedFile(version, typeTrees,
            new List<(int, byte[])> { (49, new byte[5]), (147, GameInstall.ResourceManager(container)) }, new[] { "C:/build/Data/resources.assets" }));
        return folder;
    }

    [Fact]
    public void TheGamesResourcesBecomeAnItemsSourcesAndTheEntityList()
    {
        TestWorld.Reload();
        TestWorld.LoadSources();

        Assert.Equal(UeiAcquisitionLoadState.Complete, UeiNativeAcquisition.State);
        UeiAcquisitionRoute drop = UeiNativeAcquisition.Index.Get(UeiEntryKind.Item, "scrap")[0];
        Assert.Equal(UeiAcquisitionRouteKind.FixedDrop, drop.Kind);
        Assert.Equal("crate", drop.Building.Id);
        Assert.Equal(2, drop.Draws);
        Assert.Equal(new[] { "buildings/crate", "entities/deer", "entities/trader" }, UeiEntities.Entries.Select(e => e.ResourcePath));
    }

    [Fact]
    public void OnlyGameObjectPathsAreListedOnce()
    {
        // Only b/prefab (a GameObject) and c/other survive. The Sprite targets, the entry with
        // path id 9 that matches no object, and B/PREFAB, which differs from b/prefab only in
        // case, are all left out.
        string folder = Install(22, false, ("b/prefab", 1, 1), ("b/prefab", 1, 2), ("B/PREFAB", 1, 3), ("a/icon", 1, 2), ("c/other", 1, 3), ("d/none", 1, 9));

        UeiResourceIndex.Result result = UeiResourceIndex.Read(folder);

        Assert.Equal(new[] { "b/prefab", "c/other" }, result.Paths);
        Assert.Empty(result.UnavailableFiles);
    }

    [Fact]
    public void AFileThatCannotBeReadIsNamedAndItsPathsLeftOut()
    {
        // File id 1 names resources.assets through the external list. c/self uses file id 0, yet
        // it is not listed either once that file is deleted.
        string folder = Install(22, false, ("b/prefab", 1, 1), ("c/self", 0, 1));
        File.Delete(Path.Combine(folder, "resources.assets"));

        UeiResourceIndex.Result result = UeiResourceIndex.Read(folder);

        Assert.Equal(new[] { "resources.assets" }, result.UnavailableFiles);
        Assert.Empty(result.Paths);
        // A folder with no data files at all throws instead of returning an empty result.
        Assert.ThrowsAny<Exception>(() => UeiResourceIndex.Read(Folder()));
    }

    [Theory]
    [InlineData(21, false)]
    [InlineData(18, true)]
    [InlineData(21, true)]
    public void EachFormatVersionIsRead(int version, bool typeTrees)
    {
        string folder = Install(version, typeTrees, ("b/prefab", 1, 3), ("a/icon", 1, 2));

        Assert.Equal(new[] { "b/prefab" }, UeiResourceIndex.Read(folder).Paths);
    }
}
