// Stand-in for UnityEngine's physics, rendering, audio, animation, events and asset bundles.
// Physics moves bodies in the fixed step of Engine.cs; the rest holds state a run can read:
// nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        // Forces wait for the physics step, as in Unity.
        [NonSerialized] Vector3 pendingVelocity, pendingAngularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool isKinematic, useGravity = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// MovePosition and MoveRotation set the transform at once here; Unity applies them during
        /// the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => position = p;
        public void MoveRotation(Quaternion q) => rotation = q;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) pendingVelocity += Change(force, mode); }
        /// <summary>
        /// Torque in Force mode is divided by mass here; Unity divides it by the body's inertia
        /// tensor instead.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) pendingAngularVelocity += Change(torque, mode); }

        Vector3 Change(Vector3 f, ForceMode mode) => f * (mode == ForceMode.Force ? Time.fixedDeltaTime / mass : Time.fixedDeltaTime);

        internal void Simulate(float dt)
        {
            if (isKinematic) return;
            velocity += pendingVelocity; angularVelocity += pendingAngularVelocity;
            pendingVelocity = pendingAngularVelocity = Vector3.zero;
            if (useGravity) velocity += new Vector3(0, -9.81f, 0) * dt;
            velocity *= Mathf.Max(0, 1 - drag * dt);
            angularVelocity *= Mathf.Max(0, 1 - angularDrag * dt);
            position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0) rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * rotation;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class SphereCollider : Collider { }
    public class BoxCollider : Collider { }

    // What the host hands to OnCollisionEnter through SendMessage.
    public class Collision
    {
        public Collision(GameObject other) { gameObject = other; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
    }

    public class Joint : Component { public Rigidbody connectedBody; }
    public class SpringJoint : Joint { public float spring = 10f; }
    public class ConfigurableJoint : Joint { }

    public struct LayerMask
    {
        // Layer names by index; the host names the project's layers.
        public static readonly string[] names = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public class Shader : Object
    {
        // Shaders in the build; the host may add more.
        public static readonly HashSet<string> available = new HashSet<string> { "Standard", "Sprites/Default" };
        public static Shader Find(string name) => available.Contains(name) ? new Shader { name = name } : null;
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) : this(source.shader)
        {
            name = source.name; color = source.color;
            keywords.UnionWith(source.keywords);
            colors = new Dictionary<string, Color>(source.colors);
        }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
    }

    public class Mesh : Object { public int subMeshCount; }
    public class MeshFilter : Component { public Mesh mesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] slots = new Material[0];
        // As in Unity, reading material(s) gives this renderer its own copy of each material it
        // holds, made once, and returns a copy of the array.
        [NonSerialized] readonly HashSet<Material> owned = new HashSet<Material>();
        public Material[] materials
        {
            get
            {
                // Each copy keeps the source's name, where Unity adds " (Instance)" to the name of
                // a copied material.
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i] && !owned.Contains(slots[i])) owned.Add(slots[i] = new Material(slots[i]));
                return (Material[])slots.Clone();
            }
            set => slots = (Material[])value.Clone();
        }
        public Material material
        {
            // Reading material goes through materials, so it copies every slot; Unity's material
            // getter copies only the first one.
            get => materials.FirstOrDefault();
            set { if (slots.Length == 0) slots = new Material[1]; slots[0] = value; }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Color startColor, endColor;
        public float startWidth, endWidth, widthMultiplier = 1f;
        public bool useWorldSpace = true;
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight, fadeTransitionWidth;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public void SetLODs(LOD[] lods) => this.lods = lods;
        /// <summary>
        /// SetLODs keeps the caller's array and GetLODs hands back that same array; Unity copies
        /// the array in both directions.
        /// </summary>
        public LOD[] GetLODs() => lods;
    }

    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, aspect = 16f / 9f;
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * l.z;
            return new Vector3(0.5f + l.x / (h * aspect) / 2, 0.5f + l.y / h / 2, l.z);
        }
    }

    public class MaterialPropertyBlock
    {
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public class AudioClip : Object { public float length { get; set; } }

    public class AudioSource : Behaviour
    {
        public float volume = 1f, pitch = 1f, spatialBlend, panStereo;
        public AudioClip clip;
        // What Play was called with, in order.
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void Play() => played.Add(clip);
    }

    public class AnimationClip : Object { }
    public class Animator : Behaviour { public bool applyRootMotion; }

    // In-process bundle format: the bytes carry a key into this process's table of built bundles.
    public class AssetBundle : Object
    {
        const string Magic = "StandInBundle:";
        static readonly Dictionary<string, Dictionary<string, Object>> built = new Dictionary<string, Dictionary<string, Object>>();
        Dictionary<string, Object> assets;

        // The host's part: packs named objects into bundle bytes.
        public static byte[] Build(Dictionary<string, Object> assets)
        {
            var key = Guid.NewGuid().ToString();
            built[key] = new Dictionary<string, Object>(assets);
            return Encoding.UTF8.GetBytes(Magic + key);
        }

        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;

        /// <summary>
        /// Any number of bundles can be loaded from the same bytes here; Unity gives null when a
        /// bundle with the same contents is already loaded.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var text = Encoding.UTF8.GetString(binary);
            if (!text.StartsWith(Magic) || !built.TryGetValue(text.Substring(Magic.Length), out var assets)) return null;
            return new AssetBundle { assets = assets };
        }

        public string[] GetAllAssetNames() => assets.Keys.ToArray();
        /// <summary>
        /// Names must match a key exactly here; Unity matches asset names without regard to case.
        /// </summary>
        public Object LoadAsset(string name) => assets.TryGetValue(name, out var o) ? o : null;
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal Graph graph;
        internal class Graph { public string name; public bool playing; public readonly List<object> outputs = new List<object>(); }
        public static PlayableGraph Create(string name) => new PlayableGraph { graph = new Graph { name = name } };
        public string GetEditorName() => graph?.name;
        public bool IsPlaying() => graph != null && graph.playing;
        public object GetOutput(int index) => graph.outputs[index];
        public void Play() => graph.playing = true;
        /// <summary>
        /// Connect records no link and always returns true, while Unity links the two playables.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) => true;
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable();
    }

    public struct AnimationMixerPlayable
    {
        internal Mixer mixer;
        internal class Mixer { public double speed = 1; }
        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount) => new AnimationMixerPlayable { mixer = new Mixer() };
        /// <summary>
        /// Input weights and duration are ignored here; in Unity they steer how the mixer blends
        /// its inputs.
        /// </summary>
        public void SetInputWeight(int input, float weight) { }
        public void SetDuration(double value) { }
        public void SetSpeed(double value) => mixer.speed = value;
        public double GetSpeed() => mixer.speed;
    }

    public class AnimationPlayableOutput
    {
        public object source;
        /// <summary>
        /// The output is not bound to the target Animator and the name is dropped, unlike Unity,
        /// where the output drives that Animator.
        /// </summary>
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            var output = new AnimationPlayableOutput();
            graph.graph.outputs.Add(output);
            return output;
        }
        public void SetSourcePlayable<V>(V playable) => source = playable;
    }
}
