/*
 * Each physics step, pushes the assigned rigidbody with constant linear and angular acceleration,
 * ignoring its mass.
 */
using UnityEngine;

public class AccelerateUp : MonoBehaviour
{
    public Rigidbody rb;
    public Vector3 forceVector;
    public Vector3 torqueVector;
    void FixedUpdate()
    {
        rb.AddForce(forceVector, ForceMode.Acceleration);
        rb.AddTorque(torqueVector, ForceMode.Acceleration);
    }
}
