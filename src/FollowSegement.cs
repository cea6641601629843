/*
 * Makes an object trail another by replaying the followed transform's recorded poses in order,
 * like a body segment behind a head. Update records a new pose whenever follow has moved more than
 * 0.1 from the last recorded one. Only while farther than minDistance does the segment ease toward
 * the oldest pose, dropping it once within 0.2.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowSegement : MonoBehaviour
{
    public Transform follow;
    public float minDistance = 2.6f;
    public float moveSpeed = 5f;
    public float rotationSpeed = 5f;

    /// <summary>
    /// The two lists are always added to and removed from together, so index 0 is the same pose in
    /// both.
    /// </summary>
    List<Vector3> positionHistory = new List<Vector3>();
    List<Quaternion> rotationHistory = new List<Quaternion>();

    void Update()
    {
        if (!follow)
            return;

        if (positionHistory.Count == 0 || Vector3.Distance(follow.position, positionHistory[positionHistory.Count - 1]) > 0.1f)
        {
            positionHistory.Add(follow.position);
            rotationHistory.Add(follow.rotation);
        }

        float distance = Vector3.Distance(transform.position, follow.position);

        if (distance > minDistance && positionHistory.Count > 0)
        {
            // The lerp fraction depends on frame time: at 60 fps it closes about 5 × 1/60 ≈ 0.083
            // of the remaining gap per frame.
            transform.position = Vector3.Lerp(transform.position, positionHistory[0], Time.deltaTime * moveSpeed);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotationHistory[0], Time.deltaTime * rotationSpeed);

            if (Vector3.Distance(transform.position, positionHistory[0]) < 0.2f)
            {
                positionHistory.RemoveAt(0);
                rotationHistory.RemoveAt(0);
            }
        }
    }
}
