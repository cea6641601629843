/*
 * Pushes a rigidbody back toward zero roll and/or pitch while leaving its yaw alone. Each physics
 * step it takes the rotation from the current pose to the target pose as an angle and axis. It
 * then applies a torque that springs toward the target and is damped by the angular velocity.
 */
using UnityEngine;

namespace SubmergedCustomScripts;

public class RotationStabilizerBehaviour : MonoBehaviour
{
    public float stabilizationStrength = 0.0f;
    public bool lockRoll = true;
    public bool lockPitch = false;

    public Rigidbody rb;
    public float stabilizationDamping;

    private void Awake()
    {
        if (rb != null) return;
        rb = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        var currentEuler = rb.rotation.eulerAngles;
        var targetX = lockPitch ? 0f : currentEuler.x;
        var targetZ = lockRoll ? 0f : currentEuler.z;

        var targetRotation = Quaternion.Euler(targetX, currentEuler.y, targetZ);

        // This delta rotates the current rotation onto the target.
        var deltaRotation = targetRotation * Quaternion.Inverse(rb.rotation);
        deltaRotation.ToAngleAxis(out var angle, out var axis);

        // ToAngleAxis gives 0 to 360 degrees; values above 180 are turned into negatives so the
        // torque takes the shorter way.
        if (angle > 180) angle -= 360f;

        // With the default strength of 0, only the damping term acts, and no torque at all is
        // applied within 0.01 degrees of the target.
        if (Mathf.Abs(angle) > 0.01f)
            rb.AddTorque(axis * (angle * Mathf.Deg2Rad * stabilizationStrength) -
                         rb.angularVelocity * stabilizationDamping,
                ForceMode.Acceleration);
    }
}
