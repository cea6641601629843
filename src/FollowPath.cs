/*
 * Drives a chain of rigidbodies along scripted paths by pinning each one to a kinematic anchor
 * with a SpringJoint and then moving the anchors. CreateSprings must run once before anything
 * else, because OnEnable, OnDisable and Update only act on the anchors and joints it builds. While
 * in Circle or Dive state, Update places every anchor around center at its own phase, and the
 * joints pull the rigs after them. Disabling the component detaches the joints so the rigs move
 * freely.
 */
using System.Collections.Generic;
using UnityEngine;

public class FollowPath : MonoBehaviour
{
    public Vector3 center;
    public RigidbodyHolder rigidbodyHolder;
    public DataHandler dataHandler;

    public CurrentState currentState = CurrentState.Normal;
    public enum CurrentState
    {
        Normal, Circle, Dive
    }
    public float range = 5f;
    public float speedMultiplier = 0.5f;
    /// <summary>
    /// springs and offsets are keyed by the rig's index in AllRigs. connectedBodies records which
    /// rig each joint belongs to, so the joint can be reattached after a disable.
    /// </summary>
    public Dictionary<int, GameObject> springs = new Dictionary<int, GameObject>();
    public Dictionary<int, float> offsets = new Dictionary<int, float>();
    public Dictionary<SpringJoint, Rigidbody> connectedBodies = new Dictionary<SpringJoint, Rigidbody>();
    /// <summary>
    /// These are per-rig steps: each following rig starts offset later in phase and spring weaker
    /// in strength than the one before it.
    /// </summary>
    public float offset = 2.5f;
    public float startOffset = 30;
    public float spring = 30;
    public float startSpring = 250;
    public float time;
    bool createdSprings;

    public void CreateSprings()
    {
        // Runs only once. A second pass would add the same index keys again, and Dictionary.Add
        // would throw.
        if (createdSprings) return;

        springs = new Dictionary<int, GameObject>(rigidbodyHolder.AllRigs.Length);
        offsets = new Dictionary<int, float>(rigidbodyHolder.AllRigs.Length);
        connectedBodies = new Dictionary<SpringJoint, Rigidbody>(rigidbodyHolder.AllRigs.Length);
        var forward = rigidbodyHolder.AllRigs[0].position + rigidbodyHolder.AllRigs[0].transform.forward;
        // center is captured here and again in OnEnable, so the path does not move with mainRig
        // between those calls.
        center = dataHandler.mainRig.position;

        float currentOffset = startOffset;
        float currentSpring = startSpring;
        // With the defaults, rig 0 gets phase 30 and strength 250, rig 1 gets 27.5 and 220, and
        // rig 2 gets 25 and 190.
        for (int i = 0; i < rigidbodyHolder.AllRigs.Length; i++)
        {
            AddSpring(i, currentOffset, currentSpring);
            currentOffset -= offset;
            currentSpring -= spring;
        }

        createdSprings = true;
    }
    public void OnEnable()
    {
        if (dataHandler?.mainRig != null)
        {
            center = dataHandler.mainRig.position;
        }
        // The dictionary is empty until CreateSprings has run, so enabling before that only
        // updates center.
        foreach (var pair in connectedBodies)
        {
            if (pair.Value != null)
            {
                // The anchor is snapped to one unit in front of its rig before reconnecting, so
                // the joint does not yank the rig toward wherever the anchor was left.
                pair.Key.transform.position = pair.Value.transform.position + pair.Value.transform.forward;
                pair.Key.connectedBody = pair.Value;
            }
        }
    }

    public void OnDisable()
    {
        foreach (var pair in connectedBodies)
        {
            // Clearing connectedBody lets the rigs move under their own physics while the anchors
            // stay in the scene.
            pair.Key.connectedBody = null;
        }
        Debug.Log("Disabled");
    }
    public void AddSpring(int i, float offset, float strength)
    {
        GameObject spring = new GameObject("Spring" + i);
        spring.transform.position = rigidbodyHolder.AllRigs[i].transform.position + rigidbodyHolder.AllRigs[i].transform.forward;
        // The anchor is kinematic so only Update moves it and the joint cannot pull it back.
        spring.AddComponent<Rigidbody>().isKinematic = true;

        var springJoint = spring.AddComponent<SpringJoint>();
        springJoint.spring = strength;
        springJoint.connectedBody = rigidbodyHolder.AllRigs[i];
        springs.Add(i, spring);
        offsets.Add(i, offset);
        connectedBodies.Add(springJoint, rigidbodyHolder.AllRigs[i]);
    }
    private void Update()
    {
        Vector3 average = Vector3.zero;
        // In Normal state the anchors stay put and time does not advance, so switching back to
        // Circle or Dive resumes at the same phase.
        if (currentState == CurrentState.Normal) return;

        foreach (var pair in springs)
        {
            Vector3 targetPosition = Vector3.zero;

            switch (currentState)
            {
                case CurrentState.Circle:
                    // Each anchor samples the path at its own phase. With offset 2.5, neighbouring
                    // rigs trail each other by 2.5 units of t.
                    targetPosition = GetCircleOffset(time + offsets[pair.Key]);
                    break;
                case CurrentState.Normal:
                    return;

                case CurrentState.Dive:
                    targetPosition = GetDiveOffset(time + offsets[pair.Key]);
                    break;

            }

            springs[pair.Key].transform.position = center + targetPosition;
        }
        // t advances by speedMultiplier per second, which is 0.5 per second at the default.
        time += Time.deltaTime * speedMultiplier;
    }

    public Vector3 diveDirection;
    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(center, range);
    }

    /// <summary>
    /// Traces a circle of radius range in the XZ plane around the origin, with a vertical wobble
    /// five times faster and a fifth as tall. With range 5, t = 0 gives (0, 0, 5), and y stays
    /// between -1 and 1.
    /// </summary>
    public Vector3 GetCircleOffset(float t)
    {
        var position = new Vector3()
        {
            x = Mathf.Sin(t),
            y = Mathf.Sin((t) * 5f) / 5f,
            z = Mathf.Cos(t),
        } * range;
        return position;
    }

    public Vector3 GetDiveOffset(float t)
    {
        // PingPong runs from 0 to 2 and back every 4 units of t, so the point slides out along
        // diveDirection and returns. At t = 3 the result is diveDirection * 1, lowered by about
        // 0.68 from the sine term.
        var mirroredT = Mathf.PingPong(t, 2);
        var divePosition = diveDirection * mirroredT;

        divePosition += Vector3.up * -Mathf.Sin(t / 4);

        return divePosition;
    }
}
