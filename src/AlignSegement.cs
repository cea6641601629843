/*
 * Applies a damped spring torque each physics step that turns the object's up axis toward
 * targetUp.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class AlignSegement : MonoBehaviour
{
    [SerializeField] private float torqueForce = 100f;
    [SerializeField] private float damping = 15f;

    // controls where the segment should align
    public Vector3 targetUp = Vector3.up;

    private Rigidbody rig;

    private void Awake()
    {
        rig = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        // Its length is the sine of the tilt: 1 at 90°, 0 when aligned.
        Vector3 torqueDirection = Vector3.Cross(transform.up, targetUp);

        Vector3 torque = torqueDirection * torqueForce - rig.angularVelocity * damping;

        // Acceleration mode ignores the Rigidbody's mass.
        rig.AddTorque(torque, ForceMode.Acceleration);
    }
}
