// Stand-in for Unity's player loop, the host's part: the object life cycle (Awake, OnEnable, Start,
// OnDisable, OnDestroy), the frame step (FixedUpdate with a simple physics step, Update,
// coroutines, LateUpdate, pending destroys) and Instantiate's copy of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<UnityEngine.Coroutine> coroutines = new List<UnityEngine.Coroutine>();
        internal static int frameCount;
        static float fixedTime;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Live objects that are active in the hierarchy, as a snapshot.
        internal static GameObject[] ActiveObjects() => objects.Where(g => g && g.activeInHierarchy).ToArray();

        // Clears the scene and the clock, for a fresh run.
        public static void Reset()
        {
            foreach (var g in objects) g.destroyed = true;
            objects.Clear(); pendingDestroy.Clear(); coroutines.Clear(); Input.down.Clear();
            frameCount = 0; fixedTime = 0; Time.time = 0; Time.deltaTime = 0;
        }

        // Calls a message by name, public or not, declared on the type or a base type. A returned
        // IEnumerator runs as a coroutine.
        public static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var type = mb.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            object result;
            try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
            return result;
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable");
        }

        // An object's tree became active (Awake, OnEnable) or inactive (OnDisable, coroutines end).
        internal static void Activation(GameObject go, bool nowActive)
        {
            foreach (var t in Live(go.transform).ToArray())
                foreach (var c in t.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (nowActive)
                    {
                        if (!c.awoken) Awaken(c);
                        else if (c.enabled) Call(c, "OnEnable");
                    }
                    else
                    {
                        if (c.enabled && c.awoken) Call(c, "OnDisable");
                        c.StopAllCoroutines();
                    }
                }
        }

        // The object and what under it is active in itself, as Unity only wakes or sends to those.
        static IEnumerable<Transform> Live(Transform t) =>
            t.children.Where(c => c.gameObject.activeSelf).SelectMany(Live).Prepend(t);

        static IEnumerable<MonoBehaviour> Running() =>
            ActiveObjects()
                .SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
                .Where(c => c && c.enabled && c.gameObject.activeInHierarchy);

        static void StartPending()
        {
            foreach (var c in Running().Where(c => !c.started).ToArray())
            {
                c.started = true;
                Call(c, "Start");
            }
        }

        static void Each(string message)
        {
            foreach (var c in Running().ToArray())
                if (c && c.started && c.enabled && c.gameObject.activeInHierarchy) Call(c, message);
        }

        static void ResumeCoroutines(bool fixedStep)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (!fixedStep && c.frame == frameCount) continue;
                bool ready = c.wait switch
                {
                    WaitForFixedUpdate => fixedStep,
                    _ when fixedStep => false,
                    WaitForSeconds => Time.time >= c.resumeAt,
                    WaitUntil u => u.predicate(),
                    UnityEngine.Coroutine other => other.done,
                    _ => true,
                };
                if (ready) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        // One frame of dt seconds.
        public static void Step(float dt = 1f / 60f)
        {
            frameCount++;
            Time.time += dt;
            float frameTime = Time.time;
            StartPending();
            // Runs every fixed step the frame owes, with no limit. Unity caps a frame's catch-up
            // at Time.maximumDeltaTime, but here Step(1f) runs a full second's worth of
            // FixedUpdate calls.
            while (fixedTime + Time.fixedDeltaTime <= frameTime + 1e-6f)
            {
                fixedTime += Time.fixedDeltaTime;
                Time.time = fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Each("FixedUpdate");
                foreach (var rb in ActiveObjects().SelectMany(g => g.components.OfType<Rigidbody>()))
                    rb.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines(true);
            }
            Time.time = frameTime;
            Time.deltaTime = dt;
            StartPending();
            Each("Update");
            ResumeCoroutines(false);
            Each("LateUpdate");
            Input.down.Clear();
            DestroyPending();
        }

        // Steps frames of dt until the given seconds have passed.
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += dt) Step(dt);
        }

        static void DestroyPending()
        {
            var list = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var o in list)
            {
                if (!o) continue;
                if (o is GameObject go) DestroyTree(go);
                else if (o is Component c) DestroyComponent(c);
                else o.destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToArray().Reverse()) DestroyComponent(c);
            go.transform.m_parent?.children.Remove(go.transform);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                mb.StopAllCoroutines();
                Call(mb, "OnDestroy");
            }
            if (!(c is Transform)) c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
    }

    // Instantiate: a GameObject is copied with its children and components, references inside the
    // copy pointing at the copies; a ScriptableObject or other asset is copied field by field.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            if (!(original is GameObject) && !(original is Component))
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, map, all: true);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var source = original as GameObject ?? ((Component)original).gameObject;
            var copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c)
                    CopyFields(c, pair.Value, map, all: c.GetType().Assembly == typeof(Engine).Assembly);
            copy.transform.SetParent(parent);
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = rotation ?? source.transform.rotation;
            if (parent == null) copy.transform.localScale = source.transform.localScale;
            if (copy.activeInHierarchy)
                foreach (var t in Component.Tree(copy.transform, false))
                    foreach (var c in t.gameObject.components.ToArray()) Engine.Awaken(c);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1).Where(c => c))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform.children.ToArray())
            {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_parent = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Engine types copy all their state; a script copies what Unity serializes: public or
        // [SerializeField] fields, not [NonSerialized], of a serializable type.
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool all)
        {
            foreach (var f in Fields(from.GetType()))
            {
                if (f.Attributes.HasFlag(FieldAttributes.NotSerialized) || f.Name == "m_gameObject") continue;
                bool engine = f.DeclaringType.Assembly == typeof(Engine).Assembly;
                if (!all && !engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                if (!engine && f.IsInitOnly) continue;
                if (TryCopy(f.GetValue(from), map, out var value)) f.SetValue(to, value);
            }
        }

        static bool TryCopy(object v, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            switch (v)
            {
                // A null field stays null in the copy. For a script's field of a serializable
                // class, Unity's serializer instead gives the clone a new default instance.
                case null: return true;
                case Object o: result = map.TryGetValue(o, out var c) ? c : o; return true;
                case string: return true;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) { TryCopy(a.GetValue(i), map, out var e); arr.SetValue(e, i); }
                    result = arr; return true;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var l = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) { TryCopy(item, map, out var e); l.Add(e); }
                    result = l; return true;
            }
            var type = v.GetType();
            // Every value type is copied as it is. Unity serializes only primitives, enums, its
            // built-in structs and [Serializable] structs, so in a Unity clone a field of any
            // other struct keeps its initial value.
            if (type.IsValueType) return true;
            if (!type.Attributes.HasFlag(TypeAttributes.Serializable) || v is IDictionary || v is Delegate) return false;
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, map, all: false);
            result = copy; return true;
        }
    }
}
