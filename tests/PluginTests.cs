using UnityEngine;
using Xunit;

/// <summary>The plug-in's start through the loader, and its input filter in the game's update.</summary>
public class PluginTests
{
    [Fact]
    public void FavoritesSavedByOneLoadAreThereAfterTheNext()
    {
        TestWorld.Reload();
        TestWorld.Do("key F2\nrclick Tile.0");
        string key = TestWorld.Ui("Tile.0").GetComponent<UeiEntryClickHandler>().Entry.EntryKey;
        Assert.True(UeiFavorites.Contains(key));

        UeiFavorites.Load(string.Empty);
        TestWorld.Reload(keepConfig: true);

        Assert.True(UeiFavorites.Contains(key));
    }

    [Fact]
    public void WhileTheSearchFieldHasFocusTheGameSeesNoMovementOrJump()
    {
        TestWorld.Reload();
        TestWorld.Do("key F2\nclick Search\ndown D\ndown Space\ndown S");
        Body body = PlayerCamera.main.body;
        Assert.True(UeiRuntime.IsTextInputFocused);
        Assert.Equal(Vector2.zero, body.moveDir);
        Assert.False(body.crouching);
        Assert.False(PlayerCamera.main.wantsJumpInput);

        // Escape, the pause bind, gives the focus back, and the held keys reach the game again.
        TestWorld.Do("key Escape\nframe 1");
        Assert.False(UeiRuntime.IsTextInputFocused);
        Assert.Equal(new Vector2(1f, 0f), body.moveDir);
        Assert.True(body.crouching);
    }

    [Fact]
    public void AMousePressThatBeganOverThePanelDoesNotReachTheWorld()
    {
        TestWorld.Reload();
        TestWorld.Do("key F2\npoint Tile.0\ndown Mouse0\nmouse 10 10\nframe 3");
        Assert.False(UeiRuntime.IsPointerOverPanel);
        Assert.Equal(0f, PlayerCamera.main.timeHeldThrow);

        // A press that begins over the world does reach it.
        TestWorld.Do("up Mouse0\ndown Mouse0\nframe 3");
        Assert.True(PlayerCamera.main.timeHeldThrow > 0f);
    }
}
