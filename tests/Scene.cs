using System;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene, with the log captured.
public abstract class Scene : IDisposable
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();

    protected Scene()
    {
        Engine.Reset();
        ServiceLocator.Clear();
        ContentDatabase.Reset();
        Console.SetOut(log);
    }

    public void Dispose() => Console.SetOut(console);

    // A GameObject with the given components, under an optional parent.
    protected static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }
}
