// Stand-in for Unity's UI (RectTransform, Canvas, UnityEngine.UI, UnityEngine.EventSystems) and
// TextMeshPro (TMPro): rectangles laid out from anchors, graphics hit by the pointer, and an event
// system that delivers pointer enter, move, exit and click and keeps the selected input field.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Stand-in only: the rectangle on screen, in pixels from the bottom left. A canvas
        /// covers the screen.</summary>
        public Rect ScreenRect
        {
            get
            {
                Rect area = parent is RectTransform owner && GetComponent<Canvas>() == null
                    ? owner.ScreenRect
                    : new Rect(0f, 0f, Screen.width, Screen.height);
                if (GetComponent<Canvas>() != null)
                {
                    return area;
                }
                float minX = area.x + area.width * anchorMin.x, maxX = area.x + area.width * anchorMax.x;
                float minY = area.y + area.height * anchorMin.y, maxY = area.y + area.height * anchorMax.y;
                float width = maxX - minX + sizeDelta.x, height = maxY - minY + sizeDelta.y;
                float pivotX = minX + (maxX - minX) * pivot.x + anchoredPosition.x;
                float pivotY = minY + (maxY - minY) * pivot.y + anchoredPosition.y;
                return new Rect(pivotX - width * pivot.x, pivotY - height * pivot.y, width, height);
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored and the point is tested against ScreenRect in pixels;
        /// Unity uses the camera to map the point for camera-space and world-space canvases.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera camera) =>
            rect.ScreenRect.Contains(screenPoint);
    }

    /// <summary>
    /// Only the overlay mode exists here; Unity also has ScreenSpaceCamera and WorldSpace.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here; in Unity the event data keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public abstract class BaseRaycaster : MonoBehaviour { }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T>(T handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerMoveHandler> pointerMoveHandler { get; } = (h, d) => h.OnPointerMove((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

        /// <summary>Calls the function on each active handler of that type on the target.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            List<T> handlers = target.Components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            // Handlers are called with no try/catch, so one that throws stops the rest and reaches
            // the caller; Unity catches and logs each handler's exception and goes on.
            foreach (T handler in handlers)
            {
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }

        /// <summary>The target itself or its nearest parent that handles the event.</summary>
        public static GameObject GetEventHandler<T>(GameObject target) where T : IEventSystemHandler
        {
            for (Transform current = target == null ? null : target.transform; current != null; current = current.parent)
            {
                // Any handler component counts here, even a disabled one; Unity's GetEventHandler
                // counts only active and enabled handlers, as Execute above does.
                if (current.gameObject.Components.OfType<T>().Any())
                {
                    return current.gameObject;
                }
            }
            return null;
        }
    }

    public sealed class EventSystem : MonoBehaviour
    {
        private readonly List<GameObject> _hovered = new List<GameObject>();
        private readonly GameObject[] _pressed = new GameObject[3];
        private Vector2 _lastPosition = new Vector2(float.NaN, float.NaN);

        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private void Awake() => current = this;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected)
            {
                return;
            }
            // Selection changes call internal hooks directly; Unity sends OnDeselect and OnSelect
            // through IDeselectHandler and ISelectHandler instead.
            currentSelectedGameObject?.GetComponent<Selectable>()?.OnDeselected();
            currentSelectedGameObject = selected;
            selected?.GetComponent<Selectable>()?.OnSelected();
        }

        /// <summary>Graphics under the pointer on canvases with a raycaster, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (GraphicRaycaster raycaster in GameObject.All.ToArray()
                .Where(g => g != null && !g.IsAsset)
                .Select(g => g.GetComponent<GraphicRaycaster>())
                .Where(r => r != null && r.isActiveAndEnabled)
                .OrderByDescending(r => r.GetComponent<Canvas>()?.sortingOrder ?? 0))
            {
                var graphics = new List<Graphic>();
                raycaster.GetComponentsInChildren(false, graphics);
                for (int index = graphics.Count - 1; index >= 0; index--)
                {
                    Graphic graphic = graphics[index];
                    if (graphic.raycastTarget && graphic.enabled && graphic.rectTransform.ScreenRect.Contains(eventData.position))
                    {
                        raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject, module = raycaster });
                    }
                }
            }
        }

        /// <summary>
        /// The event system reads the mouse itself each frame; in Unity an input module component
        /// does this, and without one no pointer events are sent.
        /// </summary>
        private void Update()
        {
            var data = new PointerEventData(this) { position = Input.mousePosition };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            GameObject top = hits.Count > 0 ? hits[0].gameObject : null;
            var chain = new List<GameObject>();
            for (Transform node = top == null ? null : top.transform; node != null; node = node.parent)
            {
                chain.Add(node.gameObject);
            }
            foreach (GameObject left in _hovered.Where(g => !chain.Contains(g)).ToList())
            {
                ExecuteEvents.Execute(left, data, ExecuteEvents.pointerExitHandler);
            }
            bool moved = data.position != _lastPosition;
            foreach (GameObject entered in chain.Where(g => !_hovered.Contains(g)).Reverse().ToList())
            {
                ExecuteEvents.Execute(entered, data, ExecuteEvents.pointerEnterHandler);
            }
            if (moved)
            {
                foreach (GameObject hovered in chain)
                {
                    ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerMoveHandler);
                }
            }
            _hovered.Clear();
            _hovered.AddRange(chain);
            _lastPosition = data.position;

            for (int button = 0; button < 3; button++)
            {
                KeyCode key = KeyCode.Mouse0 + button;
                GameObject handler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(top);
                if (Input.GetKeyDown(key))
                {
                    _pressed[button] = handler;
                    if (button == 0)
                    {
                        SetSelectedGameObject(top == null ? null : top.GetComponentInParent<Selectable>()?.gameObject);
                    }
                }
                if (Input.GetKeyUp(key))
                {
                    if (handler != null && handler == _pressed[button])
                    {
                        data.button = (PointerEventData.InputButton)button;
                        ExecuteEvents.Execute(handler, data, ExecuteEvents.pointerClickHandler);
                    }
                    _pressed[button] = null;
                }
            }
            if (currentSelectedGameObject != null)
            {
                currentSelectedGameObject.GetComponent<Selectable>()?.OnUpdateSelected();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public sealed class GraphicRaycaster : BaseRaycaster { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        internal virtual void OnSelected() { }
        internal virtual void OnDeselected() { }
        internal virtual void OnUpdateSelected() { }
    }

    public sealed class Button : Selectable, IPointerClickHandler
    {
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && interactable)
            {
                onClick.Invoke();
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Center }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>While selected it has focus and takes the typed text from the event system (Input.inputString, '\b'
    /// erases).</summary>
    public sealed class TMP_InputField : Selectable
    {
        private string _text = string.Empty;

        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }
        public UnityEngine.Events.UnityEvent<string> onValueChanged { get; } = new UnityEngine.Events.UnityEvent<string>();

        public string text
        {
            get => _text;
            set
            {
                if (_text == value)
                {
                    return;
                }
                _text = value ?? string.Empty;
                if (textComponent != null)
                {
                    textComponent.text = _text;
                }
                onValueChanged.Invoke(_text);
            }
        }

        public void DeactivateInputField()
        {
            isFocused = false;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        internal override void OnSelected() => isFocused = true;
        internal override void OnDeselected() => isFocused = false;

        internal override void OnUpdateSelected()
        {
            if (!isFocused || string.IsNullOrEmpty(Input.inputString))
            {
                return;
            }
            string value = _text;
            foreach (char character in Input.inputString)
            {
                value = character == '\b' ? value.Substring(0, Math.Max(0, value.Length - 1)) : value + character;
            }
            text = value;
        }
    }
}
