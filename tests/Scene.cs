using System;
using System.IO;
using Landfall.TABS;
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

    // A test whose log may hold an exception says so here; any other exception fails it.
    protected bool exceptionExpected;

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.True(exceptionExpected || !log.ToString().Contains("Exception: "), "Unexpected exception in the log:\n" + log);
    }

    // A unit as the game builds one: data, main rig, api, health and a rig holder on its root.
    protected static Unit MakeUnit(string name, Team team, Vector3 position)
    {
        var go = Obj(name, null, typeof(Unit), typeof(DataHandler), typeof(Rigidbody), typeof(UnitAPI), typeof(HealthHandler));
        go.transform.position = position;
        var unit = go.GetComponent<Unit>();
        var data = unit.data = go.GetComponent<DataHandler>();
        unit.api = go.GetComponent<UnitAPI>();
        unit.api.unit = data.unit = unit;
        data.mainRig = go.GetComponent<Rigidbody>();
        data.mainRig.useGravity = false;
        data.healthHandler = go.GetComponent<HealthHandler>();
        data.allRigs = go.AddComponent<RigidbodyHolder>();
        data.team = team;
        return unit;
    }

    protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-4f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    // A GameObject with the given components, under an optional parent.
    protected static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }
}
