/*
 * Makes an object trail another along the path that object has actually travelled. Update records
 * the target's positions newest-first, walks back along them to the point followSpacing behind,
 * and eases toward that point while facing it.
 */
using UnityEngine;
using System.Collections.Generic;

public class SnakeSegment : MonoBehaviour
{
    [Header("Target to Follow")]
    [Tooltip("For the first segment, drag the Head here. For segment 2, drag segment 1, etc.")]
    public Transform targetToFollow;

    [Header("Spacing Settings")]
    [Tooltip("How far behind the target this segment should trail.")]
    public float followSpacing = 0.8f;

    [Tooltip("How fast the segment catches up to the target path.")]
    public float moveSpeed = 5.0f;

    // This list stores the exact positions the target has visited
    private List<Vector3> targetHistory = new List<Vector3>();

    void Update()
    {
        if (targetToFollow == null) return;

        // Record the target's position into our history
        // We only record if the target actually moved to save memory
        if (targetHistory.Count == 0 || Vector3.Distance(targetToFollow.position, targetHistory[0]) > 0.02f)
        {
            targetHistory.Insert(0, targetToFollow.position);
        }

        // Find the point in history that is exactly 'followSpacing' away
        Vector3 pointToReach = targetToFollow.position;
        float accumulatedDistance = 0f;
        bool foundPoint = false;

        for (int i = 0; i < targetHistory.Count - 1; i++)
        {
            float dist = Vector3.Distance(targetHistory[i], targetHistory[i + 1]);
            accumulatedDistance += dist;

            // With points 0.3 apart and spacing 0.8, the sum reaches 0.9 at i=2, so the point 0.2
            // past history[2] toward history[3], 0.8 along the path, is chosen and entries after
            // history[3] are dropped.
            if (accumulatedDistance >= followSpacing)
            {
                pointToReach = Vector3.MoveTowards(targetHistory[i], targetHistory[i + 1], followSpacing - (accumulatedDistance - dist));
                foundPoint = true;

                // Clean up history behind us to prevent memory bloat
                if (i + 2 < targetHistory.Count)
                {
                    targetHistory.RemoveRange(i + 2, targetHistory.Count - (i + 2));
                }
                break;
            }
        }

        // Move and rotate toward that historical point
        if (foundPoint)
        {
            transform.LookAt(pointToReach);
            // With moveSpeed 5 at 60 frames per second, the factor is about 0.42 per frame.
            transform.position = Vector3.Lerp(transform.position, pointToReach, Time.deltaTime * moveSpeed * 5f);
        }
    }
}
