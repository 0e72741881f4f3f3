/*
 * Forwards pointer clicks on a UI element to the left or right callback given to Init, passing
 * whichever entry Bind last attached. Clicks are ignored while no entry is bound, and buttons
 * other than left and right are never forwarded.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

internal sealed class UeiEntryClickHandler : MonoBehaviour, IPointerClickHandler
{
    private Action<UeiEntry> _leftClick;
    private Action<UeiEntry> _rightClick;

    internal UeiEntry Entry { get; private set; }

    public void Init(Action<UeiEntry> leftClick, Action<UeiEntry> rightClick)
    {
        _leftClick = leftClick;
        _rightClick = rightClick;
    }

    internal void Bind(UeiEntry entry)
    {
        Entry = entry;
    }

    /// <summary>
    /// Entry is read once, so the callback receives the entry bound at the moment of the click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        UeiEntry current = Entry;
        if (current == null)
        {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (_rightClick != null)
            {
                _rightClick(current);
            }
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Left && _leftClick != null)
        {
            _leftClick(current);
        }
    }
}
