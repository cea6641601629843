/*
 * Makes an animal wander on its own using physics. Start registers it with MovingAnimalManager and
 * starts the Wander loop. That loop repeatedly picks a random point, pushes the rigidbody toward
 * it with GoTo, stops it and waits. Without a manager the animal neither registers nor moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MovingAnimal : MonoBehaviour
{
    [Header("Animation")]
    public Transform armature;
    public string speciesKey;
    public float speedMultiplier;

    [Header("Movement")]
    public float wanderRadius;
    public float wanderSpeed;
    public float turnSpeed;
    public float baseWanderTime;
    public float randomWanderTime;
    public float minReachDistance;
    public float maxWanderTime;

    [Header("Connections")]
    public Rigidbody rb;

    private Vector3 pointToWanderTo;

    public void Start()
    {
        var manager = MovingAnimalManager.manager;
        if (manager == null)
        {
            Debug.LogError("MovingAnimalManager is missing :( please find");
            return;
        }

        manager.RegisterAnimal(this);
        StartCoroutine(Wander());
    }

    public IEnumerator Wander()
    {
        while (true)
        {
            // The point lies inside a sphere, so it may be above or below the animal as well as
            // beside it.
            pointToWanderTo = transform.position + (Random.insideUnitSphere * wanderRadius);
            yield return GoTo(pointToWanderTo);
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            // The wait is base plus or minus a random amount, floored at 0. Base 2 and random 3
            // give a value between 0 and 5.
            float waitTime = Mathf.Max(0, baseWanderTime + Random.Range(-randomWanderTime, randomWanderTime));
            yield return new WaitForSeconds(waitTime);
        }
    }

    public IEnumerator GoTo(Vector3 target)
    {
        // The direction is fixed when GoTo starts and never recomputed, so drift from forces or
        // collisions is not corrected toward the target.
        var direction = (target - transform.position).normalized;
        var time = 0f;

        // The loop ends on reaching minReachDistance or after maxWanderTime seconds. A
        // maxWanderTime of 0 skips it entirely.
        while (Vector3.Distance(transform.position, target) > minReachDistance && maxWanderTime > time)
        {
            if (direction != Vector3.zero)
            {
                var targetRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, turnSpeed * Time.deltaTime);
                rb.AddForce(transform.forward * wanderSpeed, ForceMode.Acceleration);
            }

            // After the first iteration this runs in the physics step, where Time.deltaTime is the
            // fixed time step.
            time += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
    }

    public void OnDrawGizmos()
    {
        if (!Application.isPlaying) return;
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(pointToWanderTo, 0.3f);

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, pointToWanderTo);
    }
}
