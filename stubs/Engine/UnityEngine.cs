// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Rendering,
// UnityEngine.Events): objects with Unity's null rules, a GameObject and component hierarchy, a
// frame loop that the host runs, input that the host sets, resources that the host registers.
// No rendering: sprites, textures and materials only hold their values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        private bool _destroyed;

        private string _name = string.Empty;

        /// <summary>A component has the name of its GameObject.</summary>
        public string name
        {
            get => this is Component component && component.gameObject is GameObject owner ? owner._name : _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once, so the object, and for a GameObject its children, compare equal to
        /// null as soon as this returns; Unity puts off destruction until after the current frame's
        /// updates.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.OnDestroyed();
            }
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object when another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void OnDestroyed() => _destroyed = true;

        /// <summary>
        /// Takes only a GameObject here; Unity's Instantiate accepts any Object, such as a
        /// component or an asset.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            original.CloneHierarchy(position, rotation);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>Stand-in only: an asset (a registered resource or a host's prefab), not an object
        /// of the scene: it is not updated and not listed.</summary>
        public bool IsAsset { get; set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            List<MonoBehaviour> behaviours = before ? EnabledBehaviours() : null;
            _activeSelf = value;
            if (before == activeInHierarchy)
            {
                return;
            }
            if (before)
            {
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    behaviour.Send("OnDisable");
                }
            }
            else
            {
                foreach (MonoBehaviour behaviour in EnabledBehaviours())
                {
                    behaviour.Activate();
                }
            }
        }

        private List<MonoBehaviour> EnabledBehaviours()
        {
            var list = new List<MonoBehaviour>();
            GetComponentsInChildren(false, list);
            return list.Where(b => b.enabled).ToList();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        private void Attach(Component component)
        {
            component.GameObjectBacking = this;
            Components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.Behaviours.Add(behaviour);
            }
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            transform.GetComponentsInChildren(includeInactive, result);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            transform.GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        internal override void OnDestroyed()
        {
            if (activeInHierarchy)
            {
                foreach (MonoBehaviour behaviour in EnabledBehaviours())
                {
                    behaviour.Send("OnDisable");
                }
                // The children were disabled with it; they must not be disabled again below.
                _activeSelf = false;
            }
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.OnDestroyed();
            }
            foreach (Component component in Components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.Awoken)
                {
                    behaviour.Send("OnDestroy");
                }
                component.MarkDestroyed();
            }
            transform.SetParent(null);
            All.Remove(this);
            base.OnDestroyed();
        }

        /// <summary>Copies this object and its children with their components; references between
        /// objects of the hierarchy are pointed at the copies, as Unity does.</summary>
        internal GameObject CloneHierarchy(Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneInto(map, null);
            copy.name = name + "(Clone)";
            foreach (Component component in map.Values.OfType<Component>())
            {
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                    }
                }
            }
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            foreach (MonoBehaviour behaviour in copy.EnabledBehaviours())
            {
                behaviour.Activate();
            }
            return copy;
        }

        private GameObject CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name) { layer = layer, _activeSelf = _activeSelf };
            copy.Components.Clear();
            map[this] = copy;
            foreach (Component component in Components)
            {
                Component clone = component.CloneFor(copy);
                map[component] = clone;
                copy.Components.Add(clone);
                if (clone is MonoBehaviour behaviour)
                {
                    PlayerLoop.Behaviours.Add(behaviour);
                }
            }
            copy.transform.ParentBacking = null;
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            foreach (Transform child in transform.Children)
            {
                child.gameObject.CloneInto(map, copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject GameObjectBacking;

        public GameObject gameObject => GameObjectBacking;
        public Transform transform => GameObjectBacking.transform;
        public T GetComponent<T>() => GameObjectBacking.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => transform.GetComponentsInChildren(includeInactive, result);

        internal virtual Component CloneFor(GameObject owner)
        {
            // MemberwiseClone is shallow and takes every field, private and non-serialized ones
            // too, so a copy shares lists and arrays with the original; Unity's Instantiate copies
            // only serialized fields and gives the copy its own lists.
            var copy = (Component)MemberwiseClone();
            copy.GameObjectBacking = owner;
            return copy;
        }

        internal void MarkDestroyed() => base.OnDestroyed();

        internal override void OnDestroyed()
        {
            if (this is MonoBehaviour behaviour && behaviour.enabled && gameObject.activeInHierarchy)
            {
                behaviour.Send("OnDisable");
            }
            if (this is MonoBehaviour awoken && awoken.Awoken)
            {
                awoken.Send("OnDestroy");
            }
            gameObject.Components.Remove(this);
            base.OnDestroyed();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();
        internal Transform ParentBacking;

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (Transform)base.CloneFor(owner);
            copy.Children = new List<Transform>();
            return copy;
        }

        public Transform parent => ParentBacking;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => Children.Count;
        public Transform root => ParentBacking == null ? this : ParentBacking.root;
        public Transform GetChild(int index) => Children[index];

        /// <summary>World position: the parents' positions added up (rotation and scale are not
        /// applied).</summary>
        public Vector3 position
        {
            get => ParentBacking == null ? localPosition : ParentBacking.position + localPosition;
            set => localPosition = ParentBacking == null ? value : value - ParentBacking.position;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            ParentBacking?.Children.Remove(this);
            ParentBacking = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }

        /// <summary>
        /// Matches only direct children by exact name; Unity's Find also takes a path such as a/b
        /// down through descendants.
        /// </summary>
        public Transform Find(string childName) => Children.FirstOrDefault(c => c.gameObject.name == childName);

        public new T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = this; current != null; current = current.ParentBacking)
            {
                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public new void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }

        private void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !gameObject.activeInHierarchy)
            {
                return;
            }
            result.AddRange(gameObject.Components.OfType<T>());
            foreach (Transform child in Children)
            {
                child.Collect(includeInactive, result);
            }
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour behaviour && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        behaviour.Activate();
                    }
                    else
                    {
                        behaviour.Send("OnDisable");
                    }
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && this != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;

        internal void Activate()
        {
            if (!Awoken)
            {
                Awoken = true;
                Send("Awake");
            }
            if (enabled && this != null && gameObject.activeInHierarchy)
            {
                Send("OnEnable");
            }
        }

        internal void Send(string message)
        {
            MethodInfo method = null;
            for (Type type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // Only parameterless methods are found, and a returned value is dropped: a Start
                // that returns IEnumerator, which Unity runs as a coroutine, is called here
                // without any of its body running.
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            method?.Invoke(this, null);
        }

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (MonoBehaviour)base.CloneFor(owner);
            copy.Awoken = copy.Started = false;
            return copy;
        }
    }

    /// <summary>Stand-in only: the frame loop that the host runs.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        /// <summary>Runs one frame: advances time and input, then starts and updates every active
        /// behaviour.</summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            Time.unscaledTime += Time.deltaTime;
            Input.Advance();
            Behaviours.RemoveAll(b => b == null);
            // The event system goes first, as in Unity, so what the pointer and keys did is handled
            // before the other updates.
            foreach (MonoBehaviour behaviour in Behaviours.OrderBy(b => b is EventSystems.EventSystem ? 0 : 1).ToArray())
            {
                if (behaviour == null || !behaviour.isActiveAndEnabled || behaviour.transform.root.gameObject.IsAsset)
                {
                    continue;
                }
                if (!behaviour.Started)
                {
                    behaviour.Started = true;
                    behaviour.Send("Start");
                }
                // Only Start and Update are sent; Unity also sends LateUpdate after every
                // behaviour's Update in each frame.
                if (behaviour != null && behaviour.isActiveAndEnabled)
                {
                    behaviour.Send("Update");
                }
            }
            Input.inputString = string.Empty;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Every live object of the scene that has no parent (registered assets are not in
        /// the scene).</summary>
        public static IEnumerable<GameObject> Roots => GameObject.All.Where(g => g != null && !g.IsAsset && g.transform.parent == null);
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Settable and fixed here, and every frame advances unscaledTime by it; in Unity deltaTime
        /// is read-only and measured from each frame's real duration.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 60f;
    }

    public static class Application
    {
        /// <summary>
        /// The host can set dataPath and isFocused here; in Unity both are read-only.
        /// </summary>
        public static string dataPath { get; set; } = string.Empty;
        public static bool isFocused { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity Screen.width and height are read-only and follow the real
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>Keys held are set by the host; down and up are worked out at each frame's start.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Wanted = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();

        /// <summary>
        /// Set by the host here, and RunFrame empties inputString at the end of every frame; in
        /// Unity mousePosition and inputString are read-only and filled by the engine from the
        /// devices.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = string.Empty;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        /// <summary>Stand-in only: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                Wanted.Add(key);
            }
            else
            {
                Wanted.Remove(key);
            }
        }

        internal static void Advance()
        {
            Down.Clear();
            Up.Clear();
            Down.UnionWith(Wanted.Except(Held));
            Up.UnionWith(Held.Except(Wanted));
            Held.Clear();
            Held.UnionWith(Wanted);
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>Assets that the host registers by path; paths ignore case, as Unity's do.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stand-in only: registers an asset under a resource path.</summary>
        public static void Register(string path, Object asset)
        {
            Assets[path] = asset;
            if (asset is GameObject prefab)
            {
                prefab.IsAsset = true;
            }
        }

        /// <summary>Stand-in only: every registered path with its asset, in registration order.</summary>
        public static IEnumerable<KeyValuePair<string, Object>> All => Assets;

        public static T Load<T>(string path) where T : Object =>
            Assets.TryGetValue(path, out Object asset) ? asset as T : null;

        public static ResourceRequest LoadAsync<T>(string path) where T : Object =>
            new ResourceRequest(Load<T>(path), Time.frameCount);
    }

    public class AsyncOperation
    {
        private readonly int _frame;

        internal AsyncOperation(int frame) => _frame = frame;

        /// <summary>Done from the frame after the request was made.</summary>
        public bool isDone => Time.frameCount > _frame;
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        private readonly Object _asset;

        internal ResourceRequest(Object asset, int frame) : base(frame) => _asset = asset;

        /// <summary>
        /// Gives null until the frame after the request; in Unity reading asset before isDone
        /// finishes the load at once and returns the asset.
        /// </summary>
        public Object asset => isDone ? _asset : null;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Settable here; in Unity Camera.main is read-only and finds the enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get; set; }
        public float orthographicSize { get; set; } = 5f;

        /// <summary>An orthographic camera centred on its position.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            float unitsPerPixel = 2f * orthographicSize / Screen.height;
            Vector3 at = transform.position;
            // The result's z is always 0 and the camera's rotation is not applied; in Unity the
            // input z is the distance in front of the camera and sets the result's depth.
            return new Vector3(at.x + (screen.x - Screen.width / 2f) * unitsPerPixel,
                at.y + (screen.y - Screen.height / 2f) * unitsPerPixel, 0f);
        }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point }
    public enum TextureWrapMode { Clamp }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteTileMode { Continuous, Adaptive }
    public enum SpriteSortPoint { Center, Pivot }
    public enum SpriteMaskInteraction { None }

    public sealed class Texture2D : Object
    {
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                _pixels = null;
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };

        /// <summary>Stand-in only: a named sprite with no texture, for host data.</summary>
        public static Sprite Named(string name) => new Sprite { name = name };
    }

    public sealed class Material : Object
    {
        public Material(Material source)
        {
            // Copies only name and color; Unity's copy constructor takes the shader and every
            // property of the source.
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public struct SortingLayer
    {
        public int id { get; set; }
        public int value { get; set; }

        /// <summary>Set by the host; Unity reads them from the project settings.</summary>
        public static SortingLayer[] layers { get; set; } = { new SortingLayer { id = 0, value = 0 } };
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        /// <summary>
        /// Compares each component exactly; Unity's == on vectors is approximate and treats vectors
        /// closer than a very small distance as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => (x, y).GetHashCode();
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##})");
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Exact comparison, unlike Unity's approximate Vector3 equality, so values that differ
        /// only by rounding compare unequal here.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Degrees, applied Z, X, then Y, as Unity does.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double rx = x * Math.PI / 360d, ry = y * Math.PI / 360d, rz = z * Math.PI / 360d;
            double cx = Math.Cos(rx), sx = Math.Sin(rx), cy = Math.Cos(ry), sy = Math.Sin(ry), cz = Math.Cos(rz), sz = Math.Sin(rz);
            return new Quaternion(
                (float)(sx * cy * cz + cx * sy * sz),
                (float)(cx * sy * cz - sx * cy * sz),
                (float)(cx * cy * sz - sx * sy * cz),
                (float)(cx * cy * cz + sx * sy * sz));
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
    }

}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle { get; set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Always a new scene with handle 1; Unity returns the scene that is currently active, with
        /// a handle the engine assigns.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { handle = 1 };
    }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public bool sortAtRoot { get; set; }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action listener) => _listeners.Add(listener);

        public void Invoke()
        {
            foreach (Action listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener) => _listeners.Add(listener);

        public void Invoke(T value)
        {
            foreach (Action<T> listener in _listeners.ToArray())
            {
                listener(value);
            }
        }
    }
}
