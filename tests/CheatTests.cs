/*
 * Drives the cheat panel through TestWorld scripts of keys, clicks, pointer moves and network
 * modes, then checks spawn counts, positions, alerts, status text and sent commands. Each scripted
 * test calls TestWorld.Reload and takes its own spawn count before acting, so the asserts compare
 * against that baseline; the last test calls UeiCheatPolicy directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The cheat mode: giving items, placing entities, and the multiplayer policy.</summary>
public class CheatTests
{
    /// <summary>
    /// First throws if the catalog holds no deer entity entry.
    /// </summary>
    private static UeiEntry Deer() =>
        UeiCatalog.Entries.First(entry => entry.Kind == UeiEntryKind.Entity && entry.Id == "entities/deer");

    [Fact]
    public void ALeftClickGivesAVanillaAndACustomItemAtThePlayersBody()
    {
        TestWorld.Reload();
        int knives = TestWorld.Spawned("knife"), lasers = TestWorld.Spawned("laser");
        // In the tool category tile 0 is the knife and tile 1 the laser cutter, as the spawn
        // counts and alerts show.
        TestWorld.Do("key F2\nclick Cheats\nclick Category.tool\nclick Tile.0\nclick Tile.1");

        Assert.Equal(knives + 1, TestWorld.Spawned("knife"));
        Assert.Equal(lasers + 1, TestWorld.Spawned("laser"));
        Assert.Equal(PlayerCamera.main.body.transform.position, PlayerLoop.Roots.Last(r => r.name == "laser(Clone)").transform.position);
        Assert.Equal(new[] { "Knife given.", "Laser cutter given." }, PlayerCamera.main.alerts);
    }

    [Fact]
    public void AnEntityIsPlacedAtTheClickedPointWithItsPreviewShownWhileAiming()
    {
        TestWorld.Reload();
        TestWorld.LoadSources();
        int deer = TestWorld.Spawned("deer");
        TestWorld.Do("key F2\nclick Cheats\nclick Category.Entity\nclick Tile.0\nmouse 200 300");
        GameObject ghost = PlayerLoop.Roots.Single(r => r.name == "UEI.EntityGhost");
        Assert.True(ghost.activeSelf);
        // Faded, and fainter where the entity can't be placed: over the panel.
        Assert.Equal(0.45f, ghost.GetComponentInChildren<SpriteRenderer>().color.a, 3);
        TestWorld.Do("point Tile.0");
        Assert.Equal(0.2f, ghost.GetComponentInChildren<SpriteRenderer>().color.a, 3);
        TestWorld.Do("mouse 200 300");
        // The ghost sits on the world point under the cursor, and the click below places the deer
        // on that same point.
        Vector3 point = Camera.main.ScreenToWorldPoint(new Vector3(200f, 300f, 0f));
        Assert.Equal(point, ghost.transform.position);

        TestWorld.Do("key Mouse0");

        Assert.Equal(deer + 1, TestWorld.Spawned("deer"));
        Assert.Equal(point, PlayerLoop.Roots.Last(r => r.name == "deer(Clone)").transform.position);
        Assert.False(ghost.activeSelf);
        Assert.False(UeiRuntime.IsEntityPlacementActive);
    }

    [Fact]
    public void OnlineACustomItemIsSentAsACommand()
    {
        TestWorld.Reload();
        Together.Commands.Sent.Clear();
        // As a client admin the laser goes out as a "give laser" command instead of spawning
        // locally.
        TestWorld.Do("net clientadmin\nkey F2\nclick Cheats\nclick Category.tool\nclick Tile.1");

        Assert.Equal(new[] { "give laser" }, Together.Commands.Sent);
        Assert.Equal("Give request sent for Laser cutter.", TestWorld.Text("Status"));
    }

    [Fact]
    public void AClientWithoutTheAdminGrantIsRefused()
    {
        TestWorld.Reload();
        int knives = TestWorld.Spawned("knife");
        TestWorld.Do("net client\nkey F2\nclick Cheats\nclick Category.tool\nclick Tile.0");

        // As a plain client the cheat toggle stays off, so the tile click gives nothing and the
        // status says why.
        Assert.False(UeiPanel.CheatEnabled());
        Assert.Equal("Cheats: off", TestWorld.Text("Cheats"));
        Assert.Equal(knives, TestWorld.Spawned("knife"));
        Assert.Equal("Cheats are not allowed in this session.", TestWorld.Text("Status"));
    }

    [Fact]
    public void ARejectedPlacementWaitsForANewPress()
    {
        TestWorld.Reload();
        TestWorld.LoadSources();
        TestWorld.Do("key F2\nclick Cheats\nkey F2\nmouse 200 300");
        // The placement is built by hand with a callback that counts its calls and always rejects.
        int calls = 0;
        var placement = new UeiEntityPlacement((entry, at) =>
        {
            calls++;
            return UeiPanel.CheatActionResult.Rejected;
        });
        Assert.True(placement.TryBegin(PlayerCamera.main, Deer()));
        // Each frame sets the left button, runs the player loop, then ticks the placement, so a
        // press is seen on the frame the button goes from up to held.
        void Frame(bool held)
        {
            Input.SetKey(KeyCode.Mouse0, held);
            PlayerLoop.RunFrame();
            placement.Tick(PlayerCamera.main);
        }

        Frame(false);
        Frame(true);
        Frame(true);
        Frame(false);
        // Over up, press, hold, release only the press calls the callback, the hold does not
        // retry, and the rejected placement stays active.
        Assert.Equal(1, calls);
        Assert.True(placement.IsActive);
        Frame(true);
        Assert.Equal(2, calls);
    }

    [Fact]
    public void EscapeOrARightClickCancelsAPlacement()
    {
        TestWorld.Reload();
        TestWorld.LoadSources();
        int deer = TestWorld.Spawned("deer");
        TestWorld.Do("key F2\nclick Cheats\nclick Category.Entity\nclick Tile.0\nmouse 200 300\nkey Escape");
        Assert.False(UeiRuntime.IsEntityPlacementActive);
        Assert.Equal("Placement cancelled.", TestWorld.Text("Status"));

        // The right click cancels the new placement, so the left click after it places no deer.
        TestWorld.Do("click Tile.0\nmouse 200 300\nkey Mouse1\nkey Mouse0");
        Assert.False(UeiRuntime.IsEntityPlacementActive);
        Assert.Equal(deer, TestWorld.Spawned("deer"));
    }

    [Fact]
    public void EachSessionGivesAndPlacesByItsOwnRoute()
    {
        // For a server the second argument switches between a local give and a server command;
        // offline and unknown states leave giving unavailable.
        Assert.Equal(UeiGiveRoute.LocalOnline, UeiCheatPolicy.GiveRoute(TogetherNetworkState.Server, false, true));
        Assert.Equal(UeiGiveRoute.ServerCommand, UeiCheatPolicy.GiveRoute(TogetherNetworkState.Server, true, true));
        Assert.Equal(UeiGiveRoute.Unavailable, UeiCheatPolicy.GiveRoute(TogetherNetworkState.Offline, false, false));
        Assert.Equal(UeiGiveRoute.Unavailable, UeiCheatPolicy.GiveRoute(TogetherNetworkState.Unknown, true, true));
        Assert.Equal(UeiGiveRoute.ServerCommand, UeiCheatPolicy.WorldRoute(TogetherNetworkState.Client));
        // With Together not installed access is granted even with null arguments; a server with a
        // null third argument is denied.
        Assert.True(UeiCheatPolicy.HasTogetherAccess(TogetherNetworkState.NotInstalled, null, null));
        Assert.False(UeiCheatPolicy.HasTogetherAccess(TogetherNetworkState.Server, true, null));
    }
}
