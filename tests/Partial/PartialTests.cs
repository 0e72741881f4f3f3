/*
 * Builds a game world whose resources.assets file is deleted, loads the plugin and pumps frames,
 * at most 2000 with 1 ms pauses, until acquisition leaves Loading, then expects a partial load
 * with no entities.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class PartialTests
{
    [Fact]
    public void AnUnreadableResourceFileLeavesTheSourcesPartial()
    {
        string folder = Path.Combine(Path.GetTempPath(), "uei-partial-" + Guid.NewGuid().ToString("N"));
        World.Build(folder);
        File.Delete(Path.Combine(Application.dataPath, "resources.assets"));
        World.LoadPlugin();
        for (int i = 0; i < 2000 && UeiNativeAcquisition.State == UeiAcquisitionLoadState.Loading; i++)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(1);
        }

        Assert.Equal(UeiAcquisitionLoadState.Partial, UeiNativeAcquisition.State);
        Assert.Empty(UeiEntities.Entries);
    }
}
