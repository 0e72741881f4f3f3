/*
 * Gates the game's key and mouse reads while the runtime reports entity placement, a focused text
 * field, or the pointer over a panel. Mouse buttons pressed in such a state are kept in a bitmask
 * and stay blocked until released, even after the pointer leaves the panel. A captured navigation
 * key is likewise blocked until the frame after its release. UpdatePointerCapture refreshes this
 * state lazily, at most once per Time.frameCount, so the blocking property, the key wrappers and
 * PreparePlayerInput can each call it freely.
 */
using UnityEngine;

internal static class UeiInput
{
    /// <summary>
    /// Frame on which UpdatePointerCapture last ran; -1 makes the next call run.
    /// </summary>
    private static int _lastCaptureFrame = -1;
    /// <summary>
    /// Bit i set means Mouse0+i was captured by the UI and stays blocked until released.
    /// </summary>
    private static int _capturedMouseButtons;
    /// <summary>
    /// Captured buttons seen releasing this frame; they leave the capture mask only at the start of
    /// the next frame, so the release frame itself is still blocked.
    /// </summary>
    private static int _releasedMouseButtons;
    private static KeyCode _capturedNavigationKey;
    /// <summary>
    /// Frame on which the captured navigation key was seen released; -1 while it is still held.
    /// </summary>
    private static int _navigationReleaseFrame = -1;

    internal static bool ShouldBlockWorldPointerInput
    {
        get
        {
            // Refresh first so a button pressed over a panel this frame already counts.
            UpdatePointerCapture();
            return UeiRuntime.IsEntityPlacementActive
                || UeiRuntime.IsTextInputFocused
                || UeiRuntime.IsPointerOverPanel
                || _capturedMouseButtons != 0;
        }
    }

    /// <summary>
    /// Placement input is prepared before the capture update. While text is focused, movement,
    /// crouch, jump and throw hold are zeroed so typing does not drive the character, and the pause
    /// or inventory bind drops text focus.
    /// </summary>
    internal static void PreparePlayerInput(PlayerCamera camera)
    {
        UeiRuntime.PrepareEntityPlacementInput(camera);
        UpdatePointerCapture();
        if (camera == null)
        {
            return;
        }

        if (UeiRuntime.IsTextInputFocused)
        {
            if (camera.body != null)
            {
                camera.body.moveDir = Vector2.zero;
                camera.body.crouching = false;
            }
            EndJump(camera);
            camera.timeHeldThrow = 0f;

            if (NavigationKeyPressed("pause") || NavigationKeyPressed("toggleinventory"))
            {
                UeiRuntime.ReleaseTextInputFocus();
            }
            return;
        }

        // A jump bound to a mouse button would otherwise fire through the panel, so the jump is
        // cut while pointer input is blocked.
        if (ShouldBlockWorldPointerInput && IsMouseKey(GetBindSafe("jump")))
        {
            EndJump(camera);
        }
    }

    /// <summary>
    /// GetKey, GetKeyDown and GetKeyUp mirror Input's methods but report false whenever
    /// ShouldBlockKey claims the key for the UI.
    /// </summary>
    internal static bool GetKey(KeyCode key)
    {
        return !ShouldBlockKey(key) && Input.GetKey(key);
    }

    internal static bool GetKeyDown(KeyCode key)
    {
        return !ShouldBlockKey(key) && Input.GetKeyDown(key);
    }

    internal static bool GetKeyUp(KeyCode key)
    {
        return !ShouldBlockKey(key) && Input.GetKeyUp(key);
    }

    internal static void CancelWorldDrag(PlayerCamera camera)
    {
        if (camera == null)
        {
            return;
        }
        if (camera.dragImage != null)
        {
            camera.dragImage.enabled = false;
        }
        camera.dragItem = null;
    }

    internal static void Reset()
    {
        _lastCaptureFrame = -1;
        _capturedMouseButtons = 0;
        _releasedMouseButtons = 0;
        _capturedNavigationKey = KeyCode.None;
        _navigationReleaseFrame = -1;
    }

    /// <summary>
    /// Marks each mouse button that is held, pressed or released this frame as captured, so a click
    /// that began on UI stays out of the world; a button releasing now is queued for removal next
    /// frame.
    /// </summary>
    internal static void CaptureWorldPointerInput()
    {
        UpdatePointerCapture();
        // Mouse0 through Mouse6 are consecutive KeyCode values, so index 0..6 maps to bit 0..6.
        for (int index = 0; index <= 6; index++)
        {
            KeyCode key = KeyCode.Mouse0 + index;
            if (!Input.GetKey(key) && !Input.GetKeyDown(key) && !Input.GetKeyUp(key))
            {
                continue;
            }
            int mask = 1 << index;
            _capturedMouseButtons |= mask;
            if (Input.GetKeyUp(key))
            {
                _releasedMouseButtons |= mask;
            }
        }
    }

    /// <summary>
    /// If the key is already releasing this frame, that frame is recorded so the block ends on the
    /// next one.
    /// </summary>
    internal static void CaptureNavigationKey(KeyCode key)
    {
        _capturedNavigationKey = key;
        _navigationReleaseFrame = Input.GetKeyUp(key) ? Time.frameCount : -1;
    }

    /// <summary>
    /// The navigation capture is updated before any early return so it can expire. Text focus then
    /// blocks any key, and mouse keys follow pointer blocking.
    /// </summary>
    private static bool ShouldBlockKey(KeyCode key)
    {
        if (_capturedNavigationKey != KeyCode.None)
        {
            int frame = Time.frameCount;
            // Release was seen on an earlier frame, so the capture ends: released on frame 100, it
            // is cleared when checked on frame 101.
            if (_navigationReleaseFrame >= 0 && _navigationReleaseFrame < frame)
            {
                _capturedNavigationKey = KeyCode.None;
            }
            else if (
                Input.GetKeyUp(_capturedNavigationKey)
                || (
                    !Input.GetKey(_capturedNavigationKey)
                    && !Input.GetKeyDown(_capturedNavigationKey)
                )
            )
            {
                // Key is up or releasing: this frame stays blocked and the block lifts on the
                // next.
                _navigationReleaseFrame = frame;
            }

            if (key == _capturedNavigationKey)
            {
                return true;
            }
        }

        if (UeiRuntime.IsTextInputFocused)
        {
            return true;
        }

        return IsMouseKey(key) && ShouldBlockWorldPointerInput;
    }

    private static bool IsMouseKey(KeyCode key)
    {
        return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
    }

    private static void UpdatePointerCapture()
    {
        int frame = Time.frameCount;
        if (_lastCaptureFrame == frame)
        {
            return;
        }
        _lastCaptureFrame = frame;

        // Buttons released last frame are dropped now, having been blocked through their release
        // frame.
        _capturedMouseButtons &= ~_releasedMouseButtons;
        _releasedMouseButtons = 0;

        bool shouldCapture = UeiRuntime.IsEntityPlacementActive
            || UeiRuntime.IsPointerOverPanel
            || UeiRuntime.IsTextInputFocused;
        // Nothing to capture and nothing held, so the per-button scan is skipped.
        if (!shouldCapture && _capturedMouseButtons == 0)
        {
            return;
        }

        for (int index = 0; index <= 6; index++)
        {
            KeyCode key = KeyCode.Mouse0 + index;
            int mask = 1 << index;
            if ((_capturedMouseButtons & mask) != 0)
            {
                // A captured button neither held nor releasing was released unseen and is dropped
                // at once.
                if (!Input.GetKey(key) && !Input.GetKeyUp(key))
                {
                    _capturedMouseButtons &= ~mask;
                }
            }
            else if (shouldCapture && Input.GetKeyDown(key))
            {
                // Only fresh presses are captured, so a button already held when a panel appears
                // stays with the world.
                _capturedMouseButtons |= mask;
            }

            if ((_capturedMouseButtons & mask) != 0 && Input.GetKeyUp(key))
            {
                _releasedMouseButtons |= mask;
            }
        }
    }

    private static bool NavigationKeyPressed(string bind)
    {
        KeyCode key = GetBindSafe(bind);
        // Only Escape, Tab and F1–F15 count, so a letter bound to pause or inventory can still be
        // typed.
        bool navigationKey = key == KeyCode.Escape
            || key == KeyCode.Tab
            || (key >= KeyCode.F1 && key <= KeyCode.F15);
        return navigationKey && Input.GetKeyDown(key);
    }

    /// <summary>
    /// Any exception from KeyBinds.GetBind yields KeyCode.None, which matches neither the
    /// navigation keys nor the mouse range.
    /// </summary>
    private static KeyCode GetBindSafe(string bind)
    {
        try
        {
            return KeyBinds.GetBind(bind);
        }
        catch
        {
            return KeyCode.None;
        }
    }

    private static void EndJump(PlayerCamera camera)
    {
        camera.wantsJumpInput = false;
        if (camera.body != null)
        {
            camera.body.endedJump = true;
        }
    }
}
