/*
 * Spawns one unit of the given blueprint and team at this object's position, with no rotation,
 * cooldown seconds after the component starts.
 */
using Landfall.TABS;
using System.Collections;
using UnityEngine;

public class SpawnUnitAwake : MonoBehaviour
{
    public UnitBlueprint blueprint;
    public Team team;
    public float cooldown;
    IEnumerator Start()
    {
        yield return new WaitForSeconds(cooldown);
        blueprint.Spawn(transform.position, Quaternion.identity, team);
    }
}
