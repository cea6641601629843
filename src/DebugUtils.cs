/*
 * Draws short-lived debug lines and points at runtime. Each line gets a new GameObject with a
 * LineRenderer. Points reuse spheres from a fixed ring of pooled primitives, kept under a parent
 * that survives scene loads. Both kinds hand their lifetime to a RemoveAfterSeconds component and
 * are recorded in runtimeGizmos, and the first draw call creates the pool.
 */
using Landfall.TABS;
using System.Collections.Generic;
using UnityEngine;

public static class DebugUtils
{
    /// <summary>
    /// Number of pooled spheres; once this many points have been drawn, the oldest sphere is moved
    /// to the next point even if it is still showing.
    /// </summary>
    public const int PoolSize = 128;
    private static GameObject parent;
    private static GameObject[] pool;


    private static int _poolPointer = 0;
    private static void Init()
    {
        // Runs once; later calls return at once because isInited stays true.
        if (isInited) return;
        parent = new GameObject("DebugPool");
        // Keeping the parent across scene loads keeps every pooled sphere with it.
        GameObject.DontDestroyOnLoad(parent);
        pool = new GameObject[PoolSize];
        for (int i = 0; i < PoolSize; i++)
        {
            pool[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pool[i].transform.SetParent(parent.transform);
            pool[i].SetActive(false);
        }
        isInited = true;
    }
    /// <summary>
    /// Takes the sphere at the pointer and advances the pointer round the ring. A slot whose sphere
    /// was destroyed gets a new one, stored at the slot just used: with the pointer at 127 it
    /// becomes 0, and the sphere lands at (0 - 1 + 128) % 128 = 127.
    /// </summary>
    private static GameObject GetPool()
    {
        var go = pool[_poolPointer];
        _poolPointer = (_poolPointer+1) % PoolSize;
        if(go == null)
        {
            go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.SetParent(parent.transform);
            pool[(_poolPointer-1+PoolSize)%PoolSize] = go;
        }
        go.SetActive(true);
        var rend = go.GetComponent<Renderer>();
        if (rend != null)
        {
            // Reading material gives this sphere its own copy once, and later uses reuse it, so
            // the color the caller sets applies to this sphere alone.
            rend.material.shader = Shader.Find("Sprites/Default");
        }
        return go;
    }

    public static List<RuntimeGizmo> runtimeGizmos = new List<RuntimeGizmo>();
    public static bool isInited = false;

    
    /// <summary>
    /// Thickness sets both line widths; duration becomes the RemoveAfterSeconds time.
    /// </summary>
    public static void QuickLine(Vector3 from, Vector3 to, Color color, float thickness = 0.5f, float duration = 0.2f)
    {
        Init();
        var gizmo = new RuntimeGizmo {
            firstArgument = from,
            secondArgument = to,
            color = color,
            time = duration,
            gizmoType = DebugUtils.RuntimeGizmo.GizmoType.Line,
            size = thickness
        };
        DrawRuntimeGizmo(gizmo);
        runtimeGizmos.Add(gizmo);
    }
    /// <summary>
    /// Radius becomes the sphere's uniform scale; secondArgument is left at its default.
    /// </summary>
    public static void QuickCircle(Vector3 center, Color color, float radius = 0.5f, float duration = 0.2f)
    {
        Init();
        var gizmo = new RuntimeGizmo
        {
            firstArgument = center,
            
            color = color,
            time = duration,
            gizmoType = DebugUtils.RuntimeGizmo.GizmoType.Point,
            size = radius
        };
        DrawRuntimeGizmo(gizmo);
        runtimeGizmos.Add(gizmo);
    }
    public struct RuntimeGizmo
    {
        public enum GizmoType
        {
            Line,
            Point
        }
        public Vector3 firstArgument;
        public Vector3 secondArgument;
        public float size;
        public Color color;
        public GizmoType gizmoType;
        public GameObject gizmoObject;
        public float time;
    }

    /// <summary>
    /// Lines always build a new object, while points reuse a pooled sphere. Any collider on the
    /// result is destroyed, which removes the one a primitive sphere is created with, so markers
    /// don't collide with anything.
    /// </summary>
    static GameObject DrawRuntimeGizmo(RuntimeGizmo gizmo)
    {
        GameObject gizmoObject = null;
        switch (gizmo.gizmoType)
        {
            case DebugUtils.RuntimeGizmo.GizmoType.Line:
                gizmoObject = new GameObject("DebugRay");
                var lineRenderer = gizmoObject.AddComponent<LineRenderer>();
                lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
                lineRenderer.startColor = gizmo.color;
                lineRenderer.endColor = gizmo.color;
                lineRenderer.startWidth = gizmo.size;
                lineRenderer.endWidth = gizmo.size;
                lineRenderer.SetPosition(0, gizmo.firstArgument);
                lineRenderer.SetPosition(1, gizmo.secondArgument);
                gizmoObject.AddComponent<RemoveAfterSeconds>().seconds = gizmo.time;
                break;
            case DebugUtils.RuntimeGizmo.GizmoType.Point:
                gizmoObject = GetPool();
                gizmoObject.transform.position = gizmo.firstArgument;
                gizmoObject.transform.localScale = Vector3.one * gizmo.size;
                var rend = gizmoObject.GetComponent<Renderer>();
                if (rend != null)
                {
                    rend.material.color = gizmo.color;
                }
                var rm = gizmoObject.GetComponent<RemoveAfterSeconds>();
                if (rm == null)
                {
                    rm = gizmoObject.AddComponent<RemoveAfterSeconds>();
                }
                rm.seconds = gizmo.time;
                // A pooled sphere may already carry a RemoveAfterSeconds from an earlier use, so
                // seconds is set and Reset called every time.
                rm.Reset();
                break;
        }
        if (gizmoObject != null)
        {
            var collider = gizmoObject.GetComponent<Collider>();
            if(collider) GameObject.Destroy(collider);
        }
        return gizmoObject;
    }
}
