/*
 * Drives a flying unit that hunts the densest enemy group during battle. Each frame GetCrowdTarget
 * bins enemies into a grid centred on the unit, weighted by size and distance, and returns the
 * centre of the heaviest cell. Update smooths that point and then does one of three things: sends
 * the unit toward it through CustomTargetType, circles it with FollowPath, or starts a dive. Start
 * must run before the battle state begins, because OnEnterBattleState reads teamSystem, and
 * GetCrowdTarget depends on the enemy list and density grid that OnEnterBattleState builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.AI.Systems;


[RequireComponent(typeof(CustomTargetType))]
public class DragonBehavior : GameStateListener
{

    [Header("Grid Settings")]
    public int gridResolution;
    public int xPreBake;
    public int yPreBake;
    // 2D grid of crowd density
    public List<List<float>> densityMap;
    public Vector3 smoothTarget;

    [Header("Circleing")]
    public float range;
    public FollowPath followPath;

    [Header("Diving")]
    public float startDiveCooldown;
    public float diveCooldown;

    [Header("Other")]
    public Unit me;
    public MovementHandler movementHandler;
    public float movementSpeed;
    public float pauseTime;
    public CustomTargetType customTargetType;
    private List<Unit> enemiesList;
    private TeamSystem teamSystem;
    // This list keeps track of all cells that have been modified
    // this iteration so it can quickly clean up before going throug all enemies again
    public List<(int, int)> dirtyCells;


    public override void OnEnterPlacementState()
    {

    }

    public override void OnEnterBattleState()
    {
        enemiesList = teamSystem.GetTeamUnits(TeamUtlity.GetOtherTeam(me.Team));

        // Rebuilt with fresh zeros each time battle begins; grid indexes stay in range because
        // GetGridPosition clamps to these sizes.
        densityMap = new List<List<float>>(xPreBake);
        for (int i = 0; i < xPreBake; i++)
        {
            densityMap.Add(new List<float>(yPreBake));
            for (int o = 0; o < yPreBake; o++)
            {
                densityMap[i].Add(0f);
            }
        }
    }

    public void Start()
    {
        diveCooldown = startDiveCooldown;
        // Remembers the starting speed so it can be restored after the unit stops to circle.
        movementSpeed = movementHandler.multiplier;
        followPath.CreateSprings();
        followPath.enabled = false;
        me = me ? me : GetComponent<Unit>();
        customTargetType = customTargetType ? customTargetType : GetComponent<CustomTargetType>();
        dirtyCells = new List<(int, int)>();
        teamSystem = Unity.Entities.World.Active.GetOrCreateManager<TeamSystem>();
    }
    public void Update()
    {
        if (me?.data?.mainRig == null || me.data.targetData == null) return;
        var currentCrowdTarget = GetCrowdTarget();
        // A zero vector means no cell scored above 0, so nothing else runs this frame;
        // GetCrowdTarget has already switched the unit to idle targeting.
        if (currentCrowdTarget == Vector3.zero) return;

        // to make turns smoother
        smoothTarget = Vector3.Lerp(smoothTarget, currentCrowdTarget, Time.deltaTime * 5);
        followPath.center = smoothTarget;

        var isInRange = Vector3.Distance(me.data.mainRig.position, this.smoothTarget) < range;

        // After a dive, pauseTime keeps FollowPath running and skips the range checks until it
        // counts down.
        if (pauseTime > 0)
        {
            pauseTime -= Time.deltaTime;
            followPath.enabled = true;
            return; // Exit the method here. Skip the rest of the logic.
        }

        if (isInRange)
        {
            // Stop movement
            movementHandler.multiplier = 0;

            // Wait before diving
            if (diveCooldown > 0)
            {
                followPath.currentState = FollowPath.CurrentState.Circle;
                diveCooldown -= Time.deltaTime;
                followPath.enabled = true;
            }
            else
            {
                // Once cooldown is over, will dive once then reset cooldown
                followPath.diveDirection = (smoothTarget - me.data.mainRig.position).normalized;
                followPath.time = 0;
                diveCooldown = startDiveCooldown;
                followPath.currentState = FollowPath.CurrentState.Dive;
                // The pause scales with range; for example, a range of 40 gives 10 seconds before
                // the next decision.
                pauseTime = range / 4;
                followPath.enabled = true;
            }
        }
        else
        {
            // Reset speed
            movementHandler.multiplier = movementSpeed;

            followPath.enabled = false;


            customTargetType.GoToTarget(smoothTarget);
        }
    }



    public Vector3 GetCrowdTarget()
    {
        // Every call switches targeting to StayIdle; GoIdle returns early if the unit is already
        // idle.
        customTargetType.GoIdle();
        //time to recalculate for unwelcome guests
        foreach ((int, int) dirtyCell in dirtyCells)
        {
            SetDensityAtGridPosition(dirtyCell, 0f);
        }
        dirtyCells.Clear();

        // highest valeus to begin with
        var maxDensity = 0f;
        (int, int) maxDensityGridPosition = (0, 0);
        // Stays false unless some cell scores above 0, so cells with zero or negative totals are
        // never chosen.
        bool isInitialized = false;

        var myWorldPosition = me.data.mainRig.position;

        for (int enemyIndex = 0; enemyIndex < enemiesList.Count; enemyIndex++)
        {
            if (enemiesList[enemyIndex] == null || enemiesList[enemyIndex].data?.mainRig == null) continue;
            // Find each enemies grid cell
            var enemyWorldPosition = enemiesList[enemyIndex].data.mainRig.position;
            // Capped at 0.5 and below zero past 49.5 units: an enemy 10 units away adds 0.5 times
            // its size, and one 60 units away adds -10 times its size.
            var distanceFalloffFactor = Mathf.Min(50 - Vector3.Distance(myWorldPosition, enemyWorldPosition), 0.5f);
            var enemyGridPosition = GetGridPosition(enemyWorldPosition, myWorldPosition);
            var alpha = enemiesList[enemyIndex].unitBlueprint.sizeMultiplier * distanceFalloffFactor;
            AddDensityAtGridPosition(enemyGridPosition, alpha);
            // Fetch density of current grid
            var gridDensityScore = GetDensityAtGridPosition(enemyGridPosition);
            // if current density score is high then previous high score
            // update with that and save corrosponding gridPosition
            if (gridDensityScore > maxDensity)
            {
                maxDensity = gridDensityScore;
                maxDensityGridPosition = enemyGridPosition;
                isInitialized = true;
            }
            // Add dirty grid to list for the quick cleanup treatment
            if (!dirtyCells.Contains(enemyGridPosition))
            {
                dirtyCells.Add(enemyGridPosition);
            }
        }

        if (isInitialized)
        {
            // Convert maxDensityGridPosition back to a world position
            // This time from the grid
            var worldPosition = ConvertGridToWorldPosition(maxDensityGridPosition, myWorldPosition);
            return worldPosition;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Example with xPreBake 20 and gridResolution 5: an enemy 12 units along +x gives 12/5 = 2.4,
    /// rounded to 2, plus centre 10 gives column 12. Enemies beyond the grid are clamped into the
    /// edge cells.
    /// </summary>
    public (int, int) GetGridPosition(Vector3 enemyWorldPosition, Vector3 myWorldPosition)
    {
        // Find the difference from the center
        // this has the result that we analyse aroud the dragon in world pos
        float relativeX = enemyWorldPosition.x - myWorldPosition.x;
        float relativeZ = enemyWorldPosition.z - myWorldPosition.z;

        // Map world position to grid coordinates based on gridResolution
        int centerX = xPreBake / 2;
        int centerY = yPreBake / 2;

        int gridX = Mathf.RoundToInt(relativeX / gridResolution);
        int gridY = Mathf.RoundToInt(relativeZ / gridResolution);
        // The prebake wants this value
        int tgridX = centerX + gridX;
        int tgridY = centerY + gridY;

        tgridX = Mathf.Clamp(tgridX, 0, xPreBake - 1);
        tgridY = Mathf.Clamp(tgridY, 0, yPreBake - 1);

        return (tgridX, tgridY);
    }

    /// <summary>
    /// Inverse of GetGridPosition for the same unit position: column 12 with centre 10 and
    /// resolution 5 maps back to 10 units along +x, the cell centre rather than the enemy's exact
    /// spot.
    /// </summary>
    public Vector3 ConvertGridToWorldPosition((int, int) gridPosition, Vector3 myWorldPosition)
    {
        // Find the center of the grid in 2D list coordinates
        int centerX = xPreBake / 2;
        int centerY = yPreBake / 2;

        // Get offset from center in 2D list grid
        int relativeX = gridPosition.Item1 - centerX;
        int relativeY = gridPosition.Item2 - centerY;

        // Convert grid offsets to world coordinates based on gridResolution
        float worldX = myWorldPosition.x + relativeX * gridResolution;
        float worldZ = myWorldPosition.z + relativeY * gridResolution;

        // Return the world position for this grid cell
        // Assuming the same Y position as Dragon
        return new Vector3(worldX, myWorldPosition.y, worldZ);
    }
    public float GetDensityAtGridPosition((int, int) gridPosition)
    {
        // Retrieve the density at the given grid cell (gridPosition is (int, int))
        return densityMap[gridPosition.Item1][gridPosition.Item2];
    }
    public void AddDensityAtGridPosition((int, int) gridPosition, float value)
    {
        // Add a value to the density at the given grid cell (gridPosition is (int, int))
        densityMap[gridPosition.Item1][gridPosition.Item2] += value;
    }
    public void SetDensityAtGridPosition((int, int) gridPosition, float value)
    {
        // Set the density at the given grid cell (gridPosition is (int, int))
        densityMap[gridPosition.Item1][gridPosition.Item2] = value;
    }
}
