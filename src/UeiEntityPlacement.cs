/*
 * Runs a click-to-place session for one entity entry: TryBegin starts it, Tick runs each frame to
 * track the mouse and read input, and a left click on a valid spot passes the entry and world
 * position to the spawn callback. The session records the camera, body, canvas, world camera,
 * network state and scene at start, and Tick cancels as soon as any of them changes or the world
 * stops being usable. Phase goes from AwaitRelease, which waits for the selecting click to be let
 * go, to Aiming. Cancel and a finished spawn both end through Finish with a status alert.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
internal sealed class UeiEntityPlacement
{
    /// <summary>
    /// Tick keeps the session running only when this returns Rejected; any other result ends it.
    /// </summary>
    private readonly Func<UeiEntry, Vector2, UeiPanel.CheatActionResult> _spawn;
    private readonly Action<string> _reportStatus;
    private PlayerCamera _owner;
    private Body _body;
    private Canvas _canvas;
    private Camera _worldCamera;
    private TogetherNetworkState _networkState;
    private int _sceneHandle;
    /// <summary>
    /// Frame on which TryBegin ran; Tick ignores clicks on or before it so the selecting click
    /// cannot also place.
    /// </summary>
    private int _selectionFrame;
    /// <summary>
    /// Stops a second Tick in the same frame from reading the same key-down again.
    /// </summary>
    private int _lastInputFrame = -1;
    private int _lastRaycastFrame = -1;
    private bool _pointerOverUi;
    private bool _selectionReleased;
    /// <summary>
    /// True while the spawn callback runs; Tick returns at once if it is entered again from inside
    /// the callback.
    /// </summary>
    private bool _confirming;

    internal UeiEntityPlacement(
        Func<UeiEntry, Vector2, UeiPanel.CheatActionResult> spawn,
        Action<string> reportStatus = null)
    {
        _spawn = spawn;
        _reportStatus = reportStatus;
    }

    internal UeiEntry Entry { get; private set; }

    internal PlacementPhase Phase { get; private set; }

    internal bool IsActive
    {
        get { return Entry != null; }
    }

    internal bool CanPlace { get; private set; }

    internal bool HasPosition { get; private set; }

    internal Vector2 Position { get; private set; }

    internal bool TryBegin(PlayerCamera camera, UeiEntry entry)
    {
        // Refuses while a session is already active, for non-entity entries, for ids unknown to
        // UeiEntities or failing IsSafeToken, with cheats off, when the world is unusable, or
        // while the player drags an item.
        if (IsActive || entry.Kind != UeiEntryKind.Entity || !UeiEntities.Contains(entry.Id) ||
            !UeiWorldSpawning.IsSafeToken(entry.Id) || !UeiPanel.CheatEnabled() || !CanUseWorld(camera) ||
            camera.dragItem != null)
        {
            return false;
        }

        Entry = entry;
        _owner = camera;
        _body = camera.body;
        _canvas = camera.mainCanvas;
        _worldCamera = Camera.main;
        Type unused, state, tuner;
        // Stored so Tick can cancel once the multiplayer state differs from the one placement
        // started under.
        _networkState = UeiPanel.GetTogetherNetworkState(out unused, out state, out tuner);
        _sceneHandle = SceneManager.GetActiveScene().handle;
        _selectionFrame = Time.frameCount;
        _lastInputFrame = _lastRaycastFrame = -1;
        // True when the button is already up or was released this very frame; otherwise
        // AwaitRelease waits for the release.
        _selectionReleased = !Input.GetKey(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse0);
        Phase = PlacementPhase.AwaitRelease;
        CanPlace = HasPosition = false;
        camera.timeHeldThrow = 0f;
        UeiRuntime.ReleaseTextInputFocus();
        // Keep the selecting click away from the game world.
        UeiInput.CaptureWorldPointerInput();
        camera.radialOpen = false;
        UeiPanel.ClearNativeTooltip();
        if (_reportStatus != null)
        {
            _reportStatus(UeiI18n.Format("placement.started", entry.DisplayName));
        }

        return true;
    }

    internal void Tick(PlayerCamera camera)
    {
        if (!IsActive || _confirming)
        {
            return;
        }

        try
        {
            Type unused, state, tuner;
            if (!CanUseWorld(camera) || !ReferenceEquals(camera, _owner) ||
                !ReferenceEquals(camera.body, _body) || !ReferenceEquals(camera.mainCanvas, _canvas) ||
                !ReferenceEquals(Camera.main, _worldCamera) ||
                SceneManager.GetActiveScene().handle != _sceneHandle || camera.radialOpen ||
                !UeiPanel.CheatEnabled() || !UeiEntities.Contains(Entry.Id) ||
                UeiPanel.GetTogetherNetworkState(out unused, out state, out tuner) != _networkState)
            {
                Cancel("placement.interrupted");
                return;
            }

            // Runs before the per-frame input guard, so Position and CanPlace stay current even on
            // a repeated call in one frame.
            UpdateTarget();
            int frame = Time.frameCount;
            if (_lastInputFrame == frame)
            {
                return;
            }
            _lastInputFrame = frame;

            KeyCode pause = GetBindSafe("pause");
            if (Input.GetKeyDown(KeyCode.Escape) ||
                (pause != KeyCode.None && pause != KeyCode.Mouse0 && Input.GetKeyDown(pause)))
            {
                // When Escape and the pause bind are pressed together, Escape is the key captured.
                UeiInput.CaptureNavigationKey(Input.GetKeyDown(KeyCode.Escape) ? KeyCode.Escape : pause);
                Cancel("placement.cancelled");
                return;
            }
            if (Input.GetKeyDown(KeyCode.Mouse1))
            {
                Cancel("placement.cancelled");
                return;
            }
            KeyCode inventory = GetBindSafe("toggleinventory");
            if (inventory != KeyCode.None && inventory != KeyCode.Mouse0 && Input.GetKeyDown(inventory))
            {
                Cancel("placement.cancelled");
                // Cancel has already run, so after radialOpen is set the next Tick returns at the
                // IsActive check instead of cancelling again.
                if (inventory >= KeyCode.Mouse2 && inventory <= KeyCode.Mouse6)
                {
                    camera.radialOpen = true;
                }
                return;
            }
            // Example: TryBegin on frame 100 means placement clicks are read from frame 101 on.
            if (frame <= _selectionFrame)
            {
                return;
            }
            if (Phase == PlacementPhase.AwaitRelease)
            {
                // The |= keeps a release seen on an earlier frame, so a button held since
                // selection must be let go once before aiming starts.
                _selectionReleased |= !Input.GetKey(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse0);
                if (!_selectionReleased)
                {
                    return;
                }
                Phase = PlacementPhase.Aiming;
            }
            if (!CanPlace || !Input.GetKeyDown(KeyCode.Mouse0))
            {
                return;
            }

            // Copied so the alert below can still name the entry after Finish sets Entry to null.
            UeiEntry selected = Entry;
            Vector2 position = Position;
            // Consume this click so it does not reach the game world.
            UeiInput.CaptureWorldPointerInput();
            _confirming = true;
            UeiPanel.CheatActionResult result;
            // finally resets _confirming even when the callback throws; the outer catch then
            // cancels the session.
            try
            {
                result = _spawn(selected, position);
            }
            finally
            {
                _confirming = false;
            }
            if (result == UeiPanel.CheatActionResult.Rejected)
            {
                // After a rejected spawn the button must be released again before another click
                // counts.
                Phase = PlacementPhase.AwaitRelease;
                _selectionReleased = false;
                Alert(UeiI18n.T("status.cheatEntityFailed"));
                return;
            }
            Finish();
            // A sent request is not a confirmed spawn.
            Alert(result == UeiPanel.CheatActionResult.RequestSent
                ? UeiI18n.T("status.cheatSpawnRequestSent")
                : UeiI18n.Format("status.cheatEntitySpawned", selected.DisplayName));
        }
        catch (Exception exception)
        {
            UeiPlugin.LogWarning("UEI entity placement failed: " + exception.Message);
            Cancel("placement.interrupted");
        }
    }

    internal void Cancel(string statusKey = "placement.cancelled")
    {
        // Does nothing when no session is active, so no second alert is raised.
        if (!IsActive)
        {
            return;
        }
        Finish();
        Alert(UeiI18n.T(statusKey));
    }

    private void Finish()
    {
        UeiInput.CaptureWorldPointerInput();
        Entry = null;
        _owner = null;
        _body = null;
        _canvas = null;
        _worldCamera = null;
        Phase = PlacementPhase.Idle;
        CanPlace = HasPosition = false;
    }

    private void UpdateTarget()
    {
        // Both flags start false, so every early return below leaves this frame unplaceable.
        CanPlace = HasPosition = false;
        Vector3 mouse = Input.mousePosition;
        if (!UeiWorldSpawning.IsFinite(mouse.x) || !UeiWorldSpawning.IsFinite(mouse.y) ||
            mouse.x < 0f || mouse.y < 0f || mouse.x >= Screen.width || mouse.y >= Screen.height)
        {
            return;
        }
        Vector2 point = _worldCamera.ScreenToWorldPoint(mouse);
        if (!UeiWorldSpawning.IsFinite(point.x) || !UeiWorldSpawning.IsFinite(point.y))
        {
            return;
        }
        Position = point;
        HasPosition = true;
        // Query the UI once per frame; only game UI blocks placement.
        if (_lastRaycastFrame != Time.frameCount)
        {
            _lastRaycastFrame = Time.frameCount;
            _pointerOverUi = false;
            foreach (RaycastResult hit in UIUtil.GetEventSystemRaycastResults(null))
            {
                // Only hits from a GraphicRaycaster block placement; hits from other raycaster
                // modules are ignored.
                if (hit.module is GraphicRaycaster)
                {
                    _pointerOverUi = true;
                    break;
                }
            }
        }
        // Also blocked while the pointer is over the mod's own panel or a text field has focus.
        CanPlace = !_pointerOverUi && !UeiRuntime.IsPointerOverPanel && !UeiRuntime.IsTextInputFocused;
    }

    /// <summary>
    /// Checked both at start and on every Tick: the main player camera with a living body, a
    /// focused window, no pause, a closed console, no running minigame and no crafting, trade or
    /// wound panel open.
    /// </summary>
    private static bool CanUseWorld(PlayerCamera camera)
    {
        return camera != null && ReferenceEquals(camera, PlayerCamera.main) && camera.body != null &&
            camera.body.alive && camera.mainCanvas != null && Camera.main != null && Application.isFocused &&
            !PauseHandler.paused && (ConsoleScript.instance == null || !ConsoleScript.instance.active) &&
            (MinigameBase.main == null || !MinigameBase.main.currentMinigame) &&
            !IsOpen(camera.craftingPanel) && !IsOpen(camera.tradeMenu) && !IsOpen(camera.woundView);
    }

    private static bool IsOpen(GameObject panel)
    {
        return panel != null && panel.activeInHierarchy;
    }

    private static KeyCode GetBindSafe(string name)
    {
        // A missing or failing bind reads as None, which callers treat as unbound.
        try { return KeyBinds.GetBind(name); }
        catch { return KeyCode.None; }
    }

    /// <summary>
    /// Each delivery path is wrapped separately so a failure in the status callback still lets the
    /// in-game alert show.
    /// </summary>
    private void Alert(string message)
    {
        try
        {
            if (_reportStatus != null)
            {
                _reportStatus(message);
            }
        }
        catch { }
        try { PlayerCamera.main?.DoAlert(message, false); }
        catch { }
    }

    internal enum PlacementPhase
    {
        Idle,
        AwaitRelease,
        Aiming
    }
}
