// Stand-ins for the packages the game ships: Unity.Entities (entities with component data kept
// per entity), the post-processing stack v2 (parameters, property sheets, a recorded blit),
// A* pathfinding (graphs with their settings, Scan, SerializeGraphs) and BepInEx.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace Unity.Entities
{
    public struct Entity { public int Index; }
    public struct EntityArchetype { internal Type[] types; }

    public class World
    {
        static World active;
        public static World Active { get => active ??= new World(); set => active = value; }
        readonly Dictionary<Type, object> managers = new Dictionary<Type, object>();
        public T GetOrCreateManager<T>() where T : class, new()
        {
            if (!managers.TryGetValue(typeof(T), out var m)) managers[typeof(T)] = m = new T();
            return (T)m;
        }
    }

    public class EntityManager
    {
        readonly List<Dictionary<Type, object>> entities = new List<Dictionary<Type, object>>();
        public EntityArchetype CreateArchetype(params Type[] types) => new EntityArchetype { types = types };

        public Entity CreateEntity(EntityArchetype archetype)
        {
            entities.Add((archetype.types ?? new Type[0]).ToDictionary(t => t, t => Activator.CreateInstance(t)));
            // Entities are numbered from 0 by list position and carry no version, so
            // default(Entity) refers to the first entity created. In Unity.Entities, index 0 with
            // version 0 is Entity.Null.
            return new Entity { Index = entities.Count - 1 };
        }

        public void AddComponentData<T>(Entity entity, T data) => entities[entity.Index][typeof(T)] = data;
        public bool HasComponent<T>(Entity entity) => entities[entity.Index].ContainsKey(typeof(T));
        /// <summary>
        /// A missing component throws KeyNotFoundException here, whereas Unity.Entities throws
        /// ArgumentException.
        /// </summary>
        public T GetComponentData<T>(Entity entity) => (T)entities[entity.Index][typeof(T)];

        public void SetComponentData<T>(Entity entity, T data)
        {
            if (!HasComponent<T>(entity)) throw new ArgumentException($"Entity {entity.Index} has no {typeof(T).Name}");
            entities[entity.Index][typeof(T)] = data;
        }
    }

    // Gives its GameObject an entity in the active world.
    public class GameObjectEntity : MonoBehaviour
    {
        Entity? entity;
        public EntityManager EntityManager => World.Active.GetOrCreateManager<EntityManager>();
        public Entity Entity => entity ??= EntityManager.CreateEntity(EntityManager.CreateArchetype());
    }
}

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier { public RenderTargetIdentifier(string name) { } }

    public class CommandBuffer
    {
        public readonly List<(RenderTargetIdentifier source, RenderTargetIdentifier destination, object sheet, int pass)> blits =
            new List<(RenderTargetIdentifier, RenderTargetIdentifier, object, int)>();
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { AfterStack }

    [AttributeUsage(AttributeTargets.Class)]
    public class PostProcessAttribute : Attribute
    {
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true) { }
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;
        public static implicit operator T(ParameterOverride<T> p) => p.value;
    }
    [Serializable] public class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public class FloatParameter : ParameterOverride<float> { }
    [Serializable] public class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public class Vector3Parameter : ParameterOverride<Vector3> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings;
        public virtual void Init() { }
        public virtual DepthTextureMode GetCameraFlags() => DepthTextureMode.None;
        public abstract void Render(PostProcessRenderContext context);
    }

    public class PropertySheet
    {
        public MaterialPropertyBlock properties = new MaterialPropertyBlock();
    }

    public class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();
        public PropertySheet Get(Shader shader)
        {
            if (!sheets.TryGetValue(shader, out var sheet)) sheets[shader] = sheet = new PropertySheet();
            return sheet;
        }
    }

    public class PostProcessRenderContext
    {
        public Camera camera;
        public CommandBuffer command = new CommandBuffer();
        public RenderTargetIdentifier source = new RenderTargetIdentifier("source"), destination = new RenderTargetIdentifier("destination");
        public PropertySheetFactory propertySheets = new PropertySheetFactory();
    }

    public static class RuntimeUtilities
    {
        /// <summary>
        /// Only records the call and draws nothing, while the post-processing stack adds a
        /// fullscreen draw to the command buffer.
        /// </summary>
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet sheet, int pass) =>
            cmd.blits.Add((source, destination, sheet, pass));
    }
}

namespace Pathfinding
{
    public abstract class NavGraph
    {
        public string name;
        public bool scanned;
    }

    public class RecastGraph : NavGraph
    {
        public float cellSize, characterRadius, colliderRasterizeDetail, contourMaxError, maxEdgeLength, maxSlope, minRegionSize, walkableHeight, walkableClimb;
        public int editorTileSize, mask, tileSizeX, tileSizeZ;
        public bool rasterizeColliders, rasterizeMeshes, rasterizeTerrain, useTiles;
        public Vector3 forcedBoundsCenter, forcedBoundsSize = new Vector3(100, 40, 100);
        public int tileXCount, tileZCount;

        // Tiles covering the bounds, from the tile size in cells.
        public void CalculateTransform()
        {
            float tile = (useTiles ? tileSizeX : 1) * cellSize, tileZ = (useTiles ? tileSizeZ : 1) * cellSize;
            tileXCount = Math.Max(1, (int)Math.Ceiling(forcedBoundsSize.x / tile));
            tileZCount = Math.Max(1, (int)Math.Ceiling(forcedBoundsSize.z / tileZ));
        }
    }

    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            graphs = graphs.Append(graph).ToArray();
            return graph;
        }

        // Writes each graph's type and settings, one line per graph.
        public byte[] SerializeGraphs(Serialization.SerializeSettings settings) =>
            Encoding.UTF8.GetBytes(string.Join("\n", graphs.Select(g => g.GetType().Name + " " + string.Join(";",
                g.GetType().GetFields().Where(f => settings.nodes || f.Name != "scanned").Select(f => f.Name + "=" + f.GetValue(g))))));
    }
}

namespace Pathfinding.Serialization
{
    public class SerializeSettings { public bool nodes; }
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public Pathfinding.AstarData data = new Pathfinding.AstarData();
    void Awake() => active = this;
    /// <summary>
    /// Marks each graph as scanned without building any nodes, while A* Pathfinding's Scan computes
    /// the graphs from the scene.
    /// </summary>
    public void Scan() { foreach (var g in data.graphs) g.scanned = true; }
}

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The arguments are dropped, whereas BepInEx keeps them as the plug-in's GUID, Name and
        /// Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { }
    }
}
