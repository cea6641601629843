/*
 * Steers a rigidbody's transform toward the target unit's predicted position each frame. Forward
 * speed is tied to the MovementHandler's lerpSpeed, and turn rate is tied to the unit's turn
 * speed. Awake must find a MovementHandler under dataHandler before Speed is read.
 */
using UnityEngine;

public class HomeToTarget : MonoBehaviour
{
    public float speedMultiplier = 2f;
    public float turnSpeedMultiplier = 0.8f;
    public Rigidbody rb;
    public float yBias = 3;
    public float maxYBiasDistance = 8;
    public DataHandler dataHandler;
    MovementHandler movementHandler;
    float Speed => speedMultiplier * movementHandler.lerpSpeed;
    float TurnSpeed => turnSpeedMultiplier * dataHandler.unit.turnSpeed * dataHandler.unit.turnSpeedMultiplier;
    public void Awake()
    {
        movementHandler = dataHandler.GetComponentInChildren<MovementHandler>();
    }
    public void Update()
    {
        if (dataHandler.targetMainRig == null) return;
        var direction = dataHandler.targetData.unit.api.GetPredictedPosition() - rb.position;
        var rotation = Quaternion.LookRotation(direction);
        // The body moves along its current facing, not straight at the target, so the path curves
        // as the rotation catches up.
        rb.transform.position += rb.transform.forward * (Speed * Time.deltaTime);
        // TurnSpeed is used as the Slerp fraction per frame, not scaled by frame time. Slerp
        // clamps it, so a value of 1 or more turns instantly.
        rb.transform.rotation = Quaternion.Slerp(rb.transform.rotation, rotation, TurnSpeed);
    }
}
