/*
 * Scales the flight force and rotation torque of every Wings component under this object once, at
 * Start; multipliers of 1 leave them unchanged.
 */
using Landfall.TABS;
using UnityEngine;

public class WingsForceMultiplier : MonoBehaviour
{
    public float forceMultiplier = 1f;
    public float rotationMultiplier = 1f;

    public void Start()
    {
        Wings[] wingsArray = GetComponentsInChildren<Wings>();
        foreach(Wings wing in wingsArray)
        {
            wing.flightForce *= forceMultiplier;
            wing.rotationTorque *= rotationMultiplier;
        }
    }
}
