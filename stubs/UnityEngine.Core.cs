// Stand-in for UnityEngine's object model: Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, ScriptableObject, coroutine yields, attributes, Time, Debug, Input, Application.
// The life cycle and the frame loop that drive them are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model for code run outside the engine. A GameObject owns a component
    /// list whose first entry is its Transform, and each component reaches its object through a
    /// back reference set when it is attached. Activation, enabling, destruction and coroutine
    /// stepping are passed to Engine, which holds the shared object, coroutine and pending-destroy
    /// lists.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        string m_name = "";
        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        // Like Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (ReferenceEquals(b, null) && !a) || (ReferenceEquals(a, null) && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, position, rotation);
        public static void Destroy(Object obj) { if (obj) Engine.pendingDestroy.Add(obj); }
        /// <summary>
        /// Empty in this stub, so nothing marks the object to outlive a scene change, unlike Unity,
        /// which keeps it across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.ActiveObjects().SelectMany(g => g.components).OfType<T>()
                .Where(c => !(c is Behaviour b) || b.enabled).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, so Awake and OnEnable are not called here, unlike Unity's
        /// CreateInstance, which calls them on creation.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            if (before != activeInHierarchy) Engine.Activation(this, !before);
        }

        internal Component Attach(Component c)
        {
            c.m_gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && mb) Engine.Call(mb, methodName, value);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The mesh holds no vertices or triangles, only a name and one submesh, unlike Unity's
            // primitive sphere, which gets built-in geometry.
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString(), subMeshCount = 1 };
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            go.AddComponent<SphereCollider>();
            return go;
        }
    }

    public enum PrimitiveType { Sphere }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type) => Tree(transform, false).SelectMany(t => t.gameObject.components).FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T[] GetComponentsInChildren<T>() => Tree(transform, false).SelectMany(t => t.gameObject.components).Where(c => c).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        // Like Unity's GetComponent(s)InChildren: this object and active descendants.
        internal static IEnumerable<Transform> Tree(Transform t, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy && t.parent != null) yield break;
            yield return t;
            foreach (var child in t.children.ToArray())
                foreach (var d in Tree(child, includeInactive)) yield return d;
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];

        public void SetParent(Transform newParent)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            bool before = gameObject.activeInHierarchy;
            m_parent?.children.Remove(this);
            m_parent = newParent;
            newParent?.children.Add(this);
            // Only world position and rotation are restored after reparenting, and localScale is
            // left as it was, so world scale can change. Unity's SetParent also adjusts scale to
            // keep it.
            position = pos; rotation = rot;
            if (before != gameObject.activeInHierarchy) Engine.Activation(gameObject, !before);
        }

        Vector3 LossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.LossyScale, localScale);

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(LossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = LossyScale; var l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal bool done;
        internal int frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Advance()
        {
            frame = Engine.frameCount;
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                // As in Unity, an exception ends the coroutine and is logged.
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    public class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitForFixedUpdate { }
    public class WaitUntil { internal readonly Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, which gives false when code runs in the editor
        /// outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public enum KeyCode { L }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        // The host presses a key for the next frame.
        public static void Press(KeyCode key) => down.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Writes every public instance field as a quoted string and a UnityEngine.Object field as
        /// its name, unlike Unity, which writes numbers and booleans unquoted, nests serializable
        /// objects, includes private fields marked SerializeField and skips NonSerialized ones.
        /// </summary>
        public static string ToJson(object obj) =>
            "{" + string.Join(",", obj.GetType().GetFields().Where(f => !f.IsStatic)
                .Select(f => $"\"{f.Name}\":\"{(f.GetValue(obj) is Object o ? o.name : f.GetValue(obj))}\"")) + "}";
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class CreateAssetMenuAttribute : Attribute { public string menuName; public string fileName; }
}
