/*
 * Makes a body segment trail the part it is attached to. During placement the ConfigurableJoint
 * holds it. On entering battle the joint is destroyed and gravity is turned off, and from then on
 * FixedUpdate moves and turns the Rigidbody itself toward connectedPart each physics step. Start
 * must have run before battle starts, since OnEnterBattleState uses rb and joint.
 */
using UnityEngine;
using Landfall.TABS.GameState;

[RequireComponent(typeof(ConfigurableJoint))]
[RequireComponent(typeof(Rigidbody))]
public class SmartDragonSegement : GameStateListener
{
    public Rigidbody connectedPart;
    private ConfigurableJoint joint;
    private Rigidbody rb;

    [Tooltip("this will be overriden if autoDetect is enabled")]
    public float rotationSpeed = 10f;

    [Header("auto-detect rotation speed")]
    [Tooltip("when true compute rotationSpeed automatically from connected part motion")]
    public bool autoDetectRotationSpeed = true;
    [Tooltip("minimum rotation speed when auto detection is enabled")]
    public float minAutoRotationSpeed = 5f;
    [Tooltip("multiplier applied to connected part angular velocity (rad/s) when auto detecting")]
    public float angularVelocityMultiplier = 12f;
    [Tooltip("multiplier applied to connected part linear velocity (units/s) when auto detecting")]
    public float linearVelocityMultiplier = 1.5f;

    [Tooltip("when true the segment follows the connected part (battle mode)")]
    public bool staticFollowing = false;

    [Tooltip("current linear speed copied from connected part")]
    public float velocity;

    public override void OnEnterPlacementState()
    {
        staticFollowing = false;
    }

    public override void OnEnterBattleState()
    {
        staticFollowing = true;
        rb.useGravity = false;
        Destroy(joint);
    }

    public void Start()
    {
        joint = GetComponent<ConfigurableJoint>();
        rb = GetComponent<Rigidbody>();
        // Reading connectedBody here keeps the link after the joint is destroyed in battle.
        if (connectedPart == null && joint != null)
            connectedPart = joint.connectedBody;
    }

    public void FixedUpdate()
    {
        if (!staticFollowing) return;
        if (connectedPart == null) return;

        // grab velocity
        velocity = connectedPart.velocity.magnitude;

        // auto compute rotationSpeed
        if (autoDetectRotationSpeed)
        {
            float connectedAngularSpeed = connectedPart.angularVelocity.magnitude;

            // Example: angular speed 0.5 rad/s and linear speed 10 give 0.5*12 + 10*1.5 = 21,
            // which is above the floor of 5.
            float derived = connectedAngularSpeed * angularVelocityMultiplier +
                            (velocity * linearVelocityMultiplier);

            // then clamp
            rotationSpeed = Mathf.Max(minAutoRotationSpeed, derived);
        }

        // move towards connectedPart's position
        Vector3 dirToConnected = (connectedPart.position - rb.position);
        float distance = dirToConnected.magnitude;

        // Also avoids dividing by zero and a zero LookRotation direction when the segment sits on
        // the part.
        if (distance <= Mathf.Epsilon) return;

        // maintain spacing
        Vector3 dir = dirToConnected / distance;
        // Each step covers the distance the connected part itself travels per step, so while both
        // move alike the current gap roughly holds; the Min stops the segment from passing the
        // part.
        float desiredMove = velocity * Time.fixedDeltaTime;
        float moveAmount = Mathf.Min(desiredMove, distance); // prevent overshooting
        Vector3 movePos = rb.position + dir * moveAmount;
        rb.MovePosition(movePos);

        // orient to face movement
        Vector3 up = connectedPart.transform.up;
        Quaternion targetRot = Quaternion.LookRotation(dir, up);
        // With rotationSpeed 21 and a 0.02 s step, each step turns 42% of the remaining angle.
        Quaternion newRot = Quaternion.Slerp(rb.rotation, targetRot, rotationSpeed * Time.fixedDeltaTime);
        rb.MoveRotation(newRot);
    }
}
