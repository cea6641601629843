/*
 * Spawns copies of a prefab at random points within a sphere around this object, in timed batches.
 * Update counts a timer down and calls SpawnBatch each time it runs out. SpawnBatch spawns up to
 * amountPerInterval objects and stops early once the optional total limit is reached.
 */
using UnityEngine;

namespace SubmergedCustomScripts;

public class NavalBombSpawner : MonoBehaviour
{
    [Header("Prefab Settings")]
    [Tooltip("The prefab to spawn.")]
    public GameObject prefabToSpawn;

    [Header("Spawn Area")]
    [Tooltip("Radius of the sphere where objects will spawn.")]
    public float spawnRadius = 50f;

    [Tooltip("If true, spawns will be positioned relative to this transform.")]
    public bool useLocalSpace = true;

    [Header("Spawn Timing")]
    [Tooltip("Time (in seconds) between each spawn interval.")]
    public float spawnInterval = 8f;

    [Tooltip("How many objects to spawn per interval.")]
    public int amountPerInterval = 4;

    [Tooltip("Total number of objects to spawn (-1 for infinite).")]
    public int totalSpawnLimit = -1;

    [Header("Other Settings")]
    [Tooltip("Optional parent for spawned objects.")]
    public Transform spawnParent;

    private int totalSpawned = 0;
    /// <summary>
    /// The timer starts at zero, so the first batch spawns on the first Update.
    /// </summary>
    private float spawnTimer;

    void Update()
    {
        // Any negative limit means no limit, and once the limit is reached Update does nothing
        // more.
        if (prefabToSpawn == null || (totalSpawnLimit >= 0 && totalSpawned >= totalSpawnLimit))
            return;

        spawnTimer -= Time.deltaTime;
        if (spawnTimer <= 0f)
        {
            SpawnBatch();
            spawnTimer = spawnInterval;
        }
    }

    void SpawnBatch()
    {
        for (int i = 0; i < amountPerInterval; i++)
        {
            // The limit is checked per object, so a batch can be cut short: a limit of 10 with 4
            // per interval gives batches of 4, 4 and 2.
            if (totalSpawnLimit >= 0 && totalSpawned >= totalSpawnLimit)
                break;

            SpawnObject();
            totalSpawned++;
        }
    }

    void SpawnObject()
    {
        Vector3 randomOffset = Random.insideUnitSphere * spawnRadius;
        // In local space the offset is also rotated and scaled by this transform; otherwise it is
        // added in world units, so the radius is exact.
        Vector3 spawnPosition = useLocalSpace
            ? transform.TransformPoint(randomOffset)
            : transform.position + randomOffset;

        Instantiate(prefabToSpawn, spawnPosition, Random.rotation, spawnParent);
    }
}
