/*
 * Tests the visual helpers: the glow effect and its animation, shader swapping, debug lines and
 * pooled spheres, the impact-frame post effect, the map path scanner, and moving animals with
 * their manager. Materials are read through renderer instances so that changes can be told apart
 * from the assigned material and from an instantiated copy. Effects are driven by setting their
 * public values and stepping the engine; the scanner's output is checked through the files it
 * writes after an L key press.
 */
using System;
using System.IO;
using System.Linq;
using Pathfinding;
using StandIn;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Object = UnityEngine.Object;

public class VisualTests : Scene
{
    /// <summary>
    /// The returned material is the one assigned, so it can later be compared with the renderer's
    /// own material to show glowing leaves it alone.
    /// </summary>
    static Material Painted(Transform parent, string name, Color color)
    {
        var material = new Material(Shader.Find("Standard")) { color = color };
        Obj(name, parent, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material = material;
        return material;
    }

    /// <summary>
    /// Compares only red, green and blue, by the sum of their absolute differences; alpha is
    /// ignored.
    /// </summary>
    static void Same(Color expected, Color actual) =>
        Assert.True(Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b) < 1e-4f, $"expected {expected}, got {actual}");

    [Fact]
    public void GlowEffectGreysItsMaterialsAndGlows()
    {
        var root = new GameObject("unit");
        var glow = Obj("glow", root.transform, typeof(GlowEffect)).GetComponent<GlowEffect>();
        glow.maxEmmision = 2;
        // body sits under the glow object and other only under the root, so a glow without useRoot
        // reaches body but not other.
        var asset = Painted(glow.transform, "body", new Color(0.5f, 0.2f, 0.2f));
        Painted(root.transform, "other", new Color(0, 0, 1));
        // A copy made before any glow runs, to show later glowing does not reach it.
        var twin = Object.Instantiate(root);
        Material Body(GameObject unit, int i = 0) => unit.GetComponentsInChildren<Renderer>()[i].material;
        var body = Body(root); var other = Body(root, 1);
        Engine.Step();
        // Before currentValue is raised the effect is not inited and no emission keyword is set.
        Assert.False(glow.inited);
        Assert.Empty(body.keywords);

        glow.currentValue = 1;
        Engine.Step();
        // At full glow the body turns (0.5, 0.5, 0.5) with emission of maxEmmision 2 on each
        // channel and the _EMISSION keyword, while the other renderer, the twin and the assigned
        // material keep their colours.
        Same(new Color(0.5f, 0.5f, 0.5f), body.color);
        Same(new Color(2, 2, 2), body.GetColor("_EmissionColor"));
        Assert.Contains("_EMISSION", body.keywords);
        Same(new Color(0, 0, 1), other.color);
        Same(new Color(0.5f, 0.2f, 0.2f), Body(twin).color);
        Same(new Color(0.5f, 0.2f, 0.2f), asset.color);

        glow.currentValue = 0.5f;
        Engine.Step();
        // At half glow the colour is halfway from (0.5, 0.2, 0.2) to (0.5, 0.5, 0.5): 0.2 + 0.5 ×
        // 0.3 = 0.35.
        Same(new Color(0.5f, 0.35f, 0.35f), body.color);

        var wide = Obj("wide", root.transform, typeof(GlowEffect)).GetComponent<GlowEffect>();
        // useRoot widens the reach to the whole root, so the blue renderer turns white.
        wide.useRoot = true;
        wide.currentValue = 1;
        Engine.Step();
        Same(new Color(1, 1, 1), other.color);
    }

    [Theory]
    [InlineData(0.25f)]
    [InlineData(0f)]
    public void GlowAnimationRampsPulsesThenEndsOnce(float delay)
    {
        var glow = Obj("glow", null, typeof(GlowEffect)).GetComponent<GlowEffect>();
        glow.animationTime = 0.5f; glow.animationEndDelay = delay; glow.sinStrength = 0.3f; glow.sinFrequency = 10;
        int ended = 0;
        glow.animationEnd = new UnityEvent();
        glow.animationEnd.AddListener(() => ended++);
        glow.PlayAnimation();
        // Over the 0.5 s ramp the value is near half at 0.25 s; the end event fires by 0.55 s only
        // without delay and by 0.85 s in both cases, exactly once, with the value then in the
        // pulse band 0.7 to 1.
        Engine.Run(0.25f);
        Assert.InRange(glow.currentValue, 0.4f, 0.6f);
        Engine.Run(0.3f);
        Assert.Equal(delay == 0 ? 1 : 0, ended);
        Engine.Run(0.3f);
        Assert.Equal(1, ended);
        Assert.InRange(glow.currentValue, 0.7f, 1f);
        Engine.Run(1);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void ChangeShaderSwapsEveryMaterial()
    {
        var go = new GameObject("mesh");
        go.SetActive(false);
        var shared = new Material((Shader)null);
        // The first material is also on another renderer, which keeps its null shader: the swap
        // touches only this renderer's own copies.
        go.AddComponent<MeshRenderer>().materials = new[] { shared, new Material((Shader)null) };
        go.AddComponent<ChangeShader>().shaderName = "Sprites/Default";
        var other = Obj("other", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        other.material = shared;
        go.SetActive(true);
        Engine.Step();
        Assert.All(go.GetComponent<MeshRenderer>().materials, m => Assert.Equal("Sprites/Default", m.shader.name));
        Assert.Null(other.material.shader);
    }

    [Fact]
    public void DebugUtilsDrawsLinesAndPooledPoints()
    {
        // The line is 0.3 wide, full red at its end, and lasts 0.5 s: still there at 0.4 s, gone
        // by 0.6 s.
        DebugUtils.QuickLine(Vector3.zero, new Vector3(0, 1, 0), Color.red, 0.3f, 0.5f);
        var line = Assert.Single(Object.FindObjectsOfType<LineRenderer>());
        Assert.Equal((new Vector3(0, 1, 0), 0.3f, 0.3f, 1f), (line.GetPosition(1), line.startWidth, line.endWidth, line.endColor.r));
        Engine.Run(0.4f);
        Assert.True(line);
        Engine.Run(0.2f);
        Assert.False(line);

        GameObject Sphere(float x) => Object.FindObjectsOfType<MeshRenderer>().Single(r => r.transform.position.x == x).gameObject;
        // A circle is a pooled sphere under DebugPool, scaled to the given size 2 on every axis,
        // coloured, and without a collider.
        DebugUtils.QuickCircle(new Vector3(1, 0, 0), Color.cyan, 2, 0.3f);
        Engine.Step();
        var first = Sphere(1);
        Assert.Equal(Vector3.one * 2, first.transform.localScale);
        Assert.Equal(Color.cyan.g, first.GetComponent<Renderer>().material.color.g);
        Assert.Null(first.GetComponent<Collider>());
        Assert.Equal("DebugPool", first.transform.parent.name);

        // Filling the rest of the pool and asking for one more reuses the first sphere.
        for (int i = 2; i <= DebugUtils.PoolSize; i++) DebugUtils.QuickCircle(new Vector3(i, 0, 0), Color.cyan, 1, 0.3f);
        DebugUtils.QuickCircle(new Vector3(500, 0, 0), Color.cyan, 1, 0.3f);
        Assert.Same(first, Sphere(500));
        Engine.Run(0.4f);
        // Spheres given 0.3 s are destroyed by 0.4 s, not merely hidden.
        Assert.False(first);
        DebugUtils.QuickCircle(new Vector3(7, 0, 0), Color.cyan, 1, 0.3f);
        var seven = Sphere(7);
        Assert.True(seven.activeSelf);
        // The new sphere fills the slot just used, so it comes round again after a full ring.
        for (int i = 1; i < DebugUtils.PoolSize; i++) DebugUtils.QuickCircle(new Vector3(1000 + i, 0, 0), Color.cyan, 1, 0.3f);
        Assert.Same(seven, Sphere(7));
        DebugUtils.QuickCircle(new Vector3(2000, 0, 0), Color.cyan, 1, 0.3f);
        Assert.Same(seven, Sphere(2000));
    }

    [Fact]
    public void ImpactFrameRendersOnlyAboveItsWeightThreshold()
    {
        var settings = ScriptableObject.CreateInstance<ImpactFrameCustomEffect>();
        var context = new PostProcessRenderContext { camera = new GameObject("camera").AddComponent<Camera>() };
        // Weight 0.001 leaves the effect off, 0.5 turns it on, and the enabled flag overrides
        // both.
        settings.impactWeight.value = 0.001f;
        Assert.False(settings.IsEnabledAndSupported(context));
        settings.impactWeight.value = 0.5f;
        Assert.True(settings.IsEnabledAndSupported(context));
        settings.enabled.value = false;
        Assert.False(settings.IsEnabledAndSupported(context));

        var renderer = new ImpactFrameRenderer { settings = settings };
        // The renderer asks for a depth texture, and before its shader is available Init and
        // Render issue no blit.
        Assert.Equal(DepthTextureMode.Depth, renderer.GetCameraFlags());
        renderer.Init();
        renderer.Render(context);
        Assert.Empty(context.command.blits);

        // Once the shader is known, a second Init makes Render issue one blit with 13 properties,
        // and with the impact point straight ahead the centre x is 0.5.
        Shader.available.Add("Hidden/Custom/ImpactFramePPv2");
        renderer.Init();
        settings.worldImpactPosition.value = new Vector3(0, 0, 10);
        renderer.Render(context);
        var sheet = (PropertySheet)Assert.Single(context.command.blits).sheet;
        var values = sheet.properties.values;
        Assert.Equal(13, values.Count);
        Assert.Equal(0.5f, values["_ImpactWeight"]);
        Assert.Equal(0.5f, ((Vector4)values["_Center"]).x, 4);

        // A target to the right moves the centre past 0.6 and one behind the camera returns it to
        // 0.5; every render appends to the same command, three blits in all.
        settings.impactTarget.value = new Vector3(3, 0, 10);
        renderer.Render(context);
        Assert.True(((Vector4)values["_Center"]).x > 0.6f);
        settings.impactTarget.value = new Vector3(3, 0, -10);
        renderer.Render(context);
        Assert.Equal(0.5f, ((Vector4)values["_Center"]).x);
        Assert.Equal(3, context.command.blits.Count);
    }

    [Fact]
    public void MapPathScannerWritesTwoScannedGraphsOnL()
    {
        var astar = Obj("astar", null, typeof(AstarPath)).GetComponent<AstarPath>();
        // An old graph is added to show it survives until L is pressed and is then replaced.
        astar.data.AddGraph(typeof(RecastGraph)).name = "Old";
        Obj("scanner", null, typeof(MapPathScanner));
        Directory.CreateDirectory("C:");
        // The base64 file is deleted so its absence before the key press shows nothing is written
        // until then.
        File.Delete("C:/pathfindingbase64.txt");
        Engine.Step();
        Assert.Equal("Old", Assert.Single(astar.data.graphs).name);
        Assert.False(File.Exists("C:/pathfindingbase64.txt"));

        // Pressing L builds two tiled recast graphs on layer mask 1 << 9, rasterising colliders
        // but not meshes, each with its own radius, tile and height settings, then writes the
        // graphs serialised with nodes to the level file and the same bytes as base64 text.
        Input.Press(KeyCode.L);
        Engine.Step();
        var graphs = astar.data.graphs.Cast<RecastGraph>().ToArray();
        Assert.Equal(new[] { "Humanoid", "Large Units" }, graphs.Select(g => g.name));
        Assert.All(graphs, g => Assert.True(g.scanned && g.useTiles && g.mask == 1 << 9 && g.rasterizeColliders && !g.rasterizeMeshes));
        Assert.Equal((0.4f, 45, 1.75f), (graphs[0].characterRadius, graphs[0].tileSizeX, graphs[0].walkableHeight));
        Assert.Equal((1.5f, 50, 0.5f), (graphs[1].characterRadius, graphs[1].tileSizeZ, graphs[1].walkableClimb));
        var bytes = File.ReadAllBytes("C:/01_Lvl1_Sparta_pathfind.bytes");
        Assert.Equal(astar.data.SerializeGraphs(new Pathfinding.Serialization.SerializeSettings { nodes = true }), bytes);
        Assert.Equal(Convert.ToBase64String(bytes), File.ReadAllText("C:/pathfindingbase64.txt"));
    }

    MovingAnimal Animal(string key, bool armature)
    {
        var go = new GameObject("fish");
        go.SetActive(false);
        var animal = go.AddComponent<MovingAnimal>();
        animal.rb = go.GetComponent<Rigidbody>();
        animal.rb.useGravity = false;
        // The armature, when given, is where the animator is placed.
        if (armature) animal.armature = Obj("armature", go.transform).transform;
        animal.speciesKey = key; animal.speedMultiplier = 2;
        // A radius far above the reach distance: a wander point already within reach, which ends the walk at once, is then a 1 in 10^6 chance.
        animal.wanderRadius = 50; animal.wanderSpeed = 10; animal.turnSpeed = 5;
        animal.baseWanderTime = 1; animal.minReachDistance = 0.5f; animal.maxWanderTime = 2;
        go.SetActive(true);
        return animal;
    }

    [Fact]
    public void MovingAnimalRegistersPlaysItsClipAndWanders()
    {
        var manager = Obj("manager", null, typeof(MovingAnimalManager)).GetComponent<MovingAnimalManager>();
        // Creating the manager sets the static manager reference to it.
        Assert.Same(manager, MovingAnimalManager.manager);
        var species = ScriptableObject.CreateInstance<AnimalSpecies>();
        species.key = "fish"; species.animationClip = new AnimationClip();
        manager.animalSpeciesDatabase.Add(species);
        var animal = Animal("fish", true);
        Engine.Step();

        // The fish is registered with its species, an animator with root motion on the armature,
        // and a playing graph named from the key and index whose mixer runs at speedMultiplier 2.
        var record = Assert.Single(manager.registeredAnimals);
        Assert.Same(species, record.species);
        Assert.True(record.animator.applyRootMotion);
        Assert.Same(animal.armature.gameObject, record.animator.gameObject);
        Assert.Equal("MovingAnimalfish0", record.playableGraph.GetEditorName());
        Assert.True(record.playableGraph.IsPlaying());
        var output = (AnimationPlayableOutput)record.playableGraph.GetOutput(0);
        Assert.Equal(2, ((AnimationMixerPlayable)output.source).GetSpeed());

        // The fish moves within 0.3 s, then stops within 200 frames away from the start, rests for
        // at least 0.9 s and moves again within a further 0.3 s.
        Engine.Run(0.3f);
        Assert.True(animal.rb.velocity.magnitude > 0);
        for (int i = 0; i < 200 && animal.rb.velocity != Vector3.zero; i++) Engine.Step();
        var rest = animal.transform.position;
        Assert.True(rest.magnitude > 0.1f);
        Engine.Run(0.9f);
        Assert.Equal(rest, animal.transform.position);
        Engine.Run(0.3f);
        Assert.NotEqual(rest, animal.transform.position);

        // An unknown key is still registered, with a null species, and still wanders, logging the
        // no-species message.
        var shark = Animal("shark", true);
        Engine.Run(0.3f);
        Assert.Null(manager.registeredAnimals[1].species);
        Assert.Same(shark, manager.registeredAnimals[1].movingAnimal);
        Assert.NotEqual(Vector3.zero, shark.transform.position);
        Assert.Contains("NO SPECIES FOUND FOR ANIMAL WITH KEY:shark", log.ToString());
    }

    [Fact]
    public void MovingAnimalWithoutAManagerStaysPut()
    {
        // With the manager reference cleared, the animal logs that the manager is missing and
        // never moves.
        MovingAnimalManager.manager = null;
        var animal = Animal("fish", false);
        Engine.Run(0.5f);
        Assert.Contains("MovingAnimalManager is missing", log.ToString());
        Assert.Equal(Vector3.zero, animal.transform.position);
    }
}
