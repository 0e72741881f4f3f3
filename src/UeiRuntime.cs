using UnityEngine;

/// <summary>
/// The per-frame part of the plug-in: ticks the acquisition loader, the panel and the entity
/// preview, and answers the input filter from the panel and the placement it owns.
/// </summary>
internal sealed class UeiRuntime : MonoBehaviour
{
    private static UeiRuntime _current;
    private readonly UeiEntityGhost _ghost = new UeiEntityGhost();
    private UeiPanel _panel;
    private UeiEntityPlacement _placement;

    internal static bool IsPointerOverPanel
    {
        get { return _current != null && _current._panel.IsPointerOver; }
    }

    internal static bool IsTextInputFocused
    {
        get { return _current != null && _current._panel.IsTextInputFocused; }
    }

    internal static bool IsEntityPlacementActive
    {
        get { return _current != null && _current._placement.IsActive; }
    }

    internal static void ReleaseTextInputFocus()
    {
        if (_current != null)
        {
            _current._panel.ReleaseTextInputFocus();
        }
    }

    /// <summary>
    /// Called before the game reads input, so a placement click never reaches the world.
    /// </summary>
    internal static void PrepareEntityPlacementInput(PlayerCamera camera)
    {
        if (_current != null)
        {
            _current._placement.Tick(camera);
        }
    }

    internal void Init(KeyCode toggleKey)
    {
        _current = this;
        _panel = new UeiPanel(transform, toggleKey, BeginPlacement);
        _placement = new UeiEntityPlacement(UeiWorldSpawning.SpawnEntity, _panel.SetStatus);
    }

    private void BeginPlacement(UeiEntry entry)
    {
        _placement.TryBegin(PlayerCamera.main, entry);
    }

    private void Update()
    {
        // The loader loads one resource at a time, so the catalog stays usable while it runs.
        UeiNativeAcquisition.Tick();
        _panel.Tick();
        // The preview follows the placement, which the game's input patch ticked this frame.
        if (_placement.IsActive && _placement.HasPosition)
        {
            _ghost.Show(_placement.Entry.Id, _placement.Position, _placement.CanPlace);
        }
        else
        {
            _ghost.Hide();
        }
    }

    private void OnDestroy()
    {
        _placement.Cancel();
        _ghost.Destroy();
        UeiPanel.ClearNativeTooltip();
        if (_current == this)
        {
            _current = null;
        }
    }
}
