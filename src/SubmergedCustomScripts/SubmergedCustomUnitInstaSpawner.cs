/*
 * Spawns blueprint units next to the root unit when the object starts, and links them to it. Start
 * adds a SubJaegerConnectBehaviour to the root unit with theCrab set. Each Spawn places a unit at
 * the root's main rig plus an offset, on the same team. It gives that unit its own connector and a
 * DestroyIfUnitNullGameListener tied to the root unit.
 */
using System;
using GameplayEvents;
using Landfall.TABS;
using TFBGames;
using UnityEngine;

namespace SubmergedCustomScripts;

public class SubmergedCustomUnitInstaSpawner : MonoBehaviour
{
    private Unit rootUnit;
    public UnitBlueprint unitBlueprint;
    public int amountToSpawn = 1;
    private TeamHolder teamHolder;
    public Vector3 offset = new();

    private void Start()
    {
        teamHolder = GetComponentInParent<TeamHolder>();
        rootUnit = transform.root.GetComponent<Unit>();
        var holder = rootUnit.gameObject.AddComponent<SubJaegerConnectBehaviour>();
        holder.theCrab = rootUnit;
        // Each spawn overwrites theDiver on the root unit's connector, so it keeps only the last
        // unit spawned.
        for (var i = 0; i < amountToSpawn; i++) holder.theDiver = Spawn();
    }

    public Unit Spawn()
    {
        if (!rootUnit) return null;
        try
        {
            // The unit spawns at the root's main rig position, not at this transform, with this
            // transform's rotation.
            unitBlueprint.Spawn(rootUnit.data.mainRig.position + offset, transform.rotation, rootUnit.data.team,
                out Unit spawnedUnit, 1f, false, true, 0, null);
            var connector = spawnedUnit.gameObject.AddComponent<SubJaegerConnectBehaviour>();
            connector.theCrab = rootUnit;
            connector.theDiver = spawnedUnit;
            spawnedUnit.gameObject.AddComponent<DestroyIfUnitNullGameListener>().unit = rootUnit;
            return spawnedUnit;
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            return null;
        }
    }
}
