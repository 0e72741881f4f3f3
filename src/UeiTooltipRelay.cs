using UnityEngine;
using UnityEngine.EventSystems;

internal sealed class UeiTooltipRelay : MonoBehaviour, IPointerExitHandler, IPointerMoveHandler,
    IPointerEnterHandler
{
    private string _tipName = string.Empty;
    private string _tipDesc = string.Empty;
    private bool _hovering;

    public void Init(string tipName, string tipDesc)
    {
        // The same relay is reused as tiles scroll through the grid. Avoid
        // pushing an identical tooltip on each layout pass.
        if (tipName == null)
        {
            tipName = string.Empty;
        }
        if (tipDesc == null)
        {
            tipDesc = string.Empty;
        }
        // Compared after nulls become empty strings, so null and "" count as unchanged.
        if (_tipName == tipName && _tipDesc == tipDesc)
        {
            return;
        }
        _tipName = tipName;
        _tipDesc = tipDesc;
        // Refresh while hovered; a stationary pointer gets no new OnPointerEnter.
        if (_hovering)
        {
            PushTooltip();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _hovering = true;
        PushTooltip();
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        if (_hovering)
        {
            PushTooltip();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hovering = false;
        UeiPanel.ClearNativeTooltip();
    }

    /// <summary>
    /// Being disabled while hovered gives no exit event, so the tooltip is cleared here instead of
    /// being left open.
    /// </summary>
    private void OnDisable()
    {
        if (!_hovering)
        {
            return;
        }
        _hovering = false;
        UeiPanel.ClearNativeTooltip();
    }

    private void PushTooltip()
    {
        // Name/description are normalized by the initializer.
        UeiPanel.SetNativeTooltip(_tipName, _tipDesc);
    }
}
