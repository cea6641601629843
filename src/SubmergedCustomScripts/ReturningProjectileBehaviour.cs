/*
 * Drives a spear-like projectile that slows to a stop, then flies back to the shooting weapon
 * while drawing a rope to it. Start finds the team, the owning unit, the RangeWeapon, its
 * ShootPosition and the ArrowIdlePosition, then creates the rope. Update works in two phases. The
 * slowing phase damps the velocity until the speed drops below returnTriggerSpeed. The returning
 * phase steers the velocity back toward the shoot position and calls OnReturn within
 * minReturnDistance. OnReturn spawns an indicator, sets the weapon's internalCounter and destroys
 * the projectile. LateUpdate redraws the rope after movement.
 */
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class ReturningProjectileBehaviour : MonoBehaviour
{
    private float returnSpeedMultiplier = 12f;
    private float minReturnDistance = 1f;
    private float slowdownRate = 4.5f;
    private float returnTriggerSpeed = 1f;
    public TeamHolder team;
    public Unit unit;
    private bool returning;
    private RangeWeapon weapon;
    public GameObject returnIndication;
    private MoveTransform moveTransform;
    private bool slowing;
    public GameObject shootPos;

    public void Start()
    {
        team = GetComponentInChildren<TeamHolder>();
        unit = team.spawnerWeapon.transform.root.GetComponentInChildren<Unit>();
        weapon = team.spawnerWeapon.GetComponentInParent<RangeWeapon>();
        rootWeapon = weapon.gameObject;
        // This needs a ShootPosition under the weapon; Update, LateUpdate and the rope all depend
        // on shootPos.
        shootPos = rootWeapon.GetComponentInChildren<ShootPosition>().transform.gameObject;
        moveTransform = GetComponentInChildren<MoveTransform>();
        arrowIdlePosition = GetComponentInChildren<ArrowIdlePosition>();
        slowing = true;
        // The rope takes ropeMaterial when it is created, so the material must be assigned before
        // Start runs.
        AddRope();
    }

    private void StartReturn()
    {
        returning = true;
        if (returnIndication == null) return;
        Spawn(returnIndication, moveTransform.transform.position);
    }

    private void OnReturn()
    {
        if (returnIndication != null) Spawn(returnIndication, shootPos.transform.position);

        // The weapon's internalCounter is set to positive infinity when the projectile arrives
        // back.
        if (weapon != null) weapon.internalCounter = float.PositiveInfinity;

        StopReturn();

        Destroy(gameObject);
    }

    private void StopReturn()
    {
        returning = false;

        if (moveTransform == null) return;
        moveTransform.velocity = Vector3.zero;
        moveTransform.rotationFollowVelocity = false;
    }

    private void Update()
    {
        if (shootPos == null || moveTransform == null) return;
        // The speed is read before this frame's damping, so the return check below uses last
        // frame's velocity.
        var currentVelocity = moveTransform.velocity.magnitude;

        if (slowing && !returning)
        {
            // Slow down the object over time
            moveTransform.velocity = Vector3.Lerp(moveTransform.velocity, Vector3.zero,
                Time.deltaTime * slowdownRate);

            // Check current speed instead of distance to trigger the return
            if (currentVelocity < returnTriggerSpeed)
            {
                slowing = false;
                StartReturn();
            }
        }

        if (!returning) return;
        var vectorToShoot = shootPos.transform.position - moveTransform.transform.position;
        var distanceToShoot = vectorToShoot.magnitude;
        var vectorNormalized = vectorToShoot.normalized;
        var shootPosForward = shootPos.transform.forward;
        // The speed at which the object slows its velocity to face the return direction
        var directionChangeSpeed = 250f;
        var maximumSpeedDistance = 25f;
        var dirForceMul = 0.15f;
        // The heading is mostly the direction to the shoot position, bent 15% toward its forward
        // axis. The target speed runs from 36 (12*3) up close to 300 (12*25) at 15 units or more;
        // at 7.5 units it is 168. MoveTowards limits the change in velocity to 250 units per
        // second, so the projectile turns and speeds up gradually.
        var newVel = Vector3.MoveTowards(moveTransform.velocity,
            Vector3.Slerp(vectorNormalized, shootPosForward, dirForceMul)
                .normalized * Mathf.Lerp(returnSpeedMultiplier * 3f, returnSpeedMultiplier * maximumSpeedDistance,
                    Mathf.Clamp01(distanceToShoot / 15)),
            directionChangeSpeed * Time.deltaTime);
        moveTransform.velocity = newVel;
        moveTransform.rotationFollowVelocity = true;
        // Arriving closer than 1 unit ends the flight; a fast return could pass through that
        // radius in one frame.
        if (distanceToShoot < minReturnDistance) OnReturn();
    }

    public GameObject rootWeapon;
    public ArrowIdlePosition arrowIdlePosition;

    public void Spawn(GameObject objectToSpawn, Vector3 position)
    {
        // The spawned object is given this projectile's unit and team through a TeamHolder, and it
        // always spawns with no rotation.
        TeamHolder.AddTeamHolder(Instantiate(objectToSpawn, position, Quaternion.identity), unit, team);
    }

    // =====================================================================
    // ROPE INIT
    // =====================================================================
    private int ropeSegmentCount = 10;
    /// <summary>
    /// The control point is pushed sideways by at most half of this value, which is reached at 6
    /// units of distance or more.
    /// </summary>
    private float ropeCurveAmount = 2f;
    private float ropeWidth = 0.065f;
    public Material ropeMaterial;
    private LineRenderer ropeLine;

    // =====================================================================
    // ROPE UPDATE
    // =====================================================================
    void UpdateRope()
    {
        if (ropeLine == null || shootPos == null || moveTransform == null) return;

        // The rope runs from the ArrowIdlePosition to the shoot position, so both must exist for
        // the rope to draw.
        Vector3 start = arrowIdlePosition.transform.position; // your positional stop spot
        Vector3 end = shootPos.transform.position; // bow
        float distance = Vector3.Distance(start, end);

        Vector3 mid = (start + end) * 0.5f;

        // --------------------------------------------------
        // Curve strength depends on how far the bow is
        // --------------------------------------------------
        Vector3 side = Vector3.Cross((end - start).normalized, Vector3.up).normalized;

        // More distance → more curve
        float curvePower = Mathf.Clamp01(distance / 6f);

        // At 3 units, curvePower is 0.5, so the midpoint shifts 2*0.5*0.5 = 0.5 units sideways.
        Vector3 ctrl = mid + side * ropeCurveAmount * curvePower * 0.5f;

        for (int i = 0; i < ropeSegmentCount; i++)
        {
            // t runs from 0 to 1 over the points, in steps of 1/9 for 10 points, so the first and
            // last points land exactly on start and end.
            float t = i / (float)(ropeSegmentCount - 1);
            float u = 1f - t;

            // Bezier curve
            Vector3 point = u * u * start + 2 * u * t * ctrl + t * t * end;

            // Flappy waving when returning
            Vector3 wave = Vector3.zero;
            if (returning)
                wave = side * Mathf.Sin(Time.time * 6f + t * 3f) * 0.05f * curvePower;

            ropeLine.SetPosition(i, point + wave);
        }
    }

    void LateUpdate()
    {
        if (shootPos == null || moveTransform == null) return;
        UpdateRope();
    }

    public void AddRope()
    {
        ropeLine = gameObject.AddComponent<LineRenderer>();
        // The positionCount must equal ropeSegmentCount, because UpdateRope writes exactly that
        // many points.
        ropeLine.positionCount = ropeSegmentCount;
        ropeLine.widthMultiplier = ropeWidth;
        ropeLine.material = ropeMaterial;
        ropeLine.startColor = new Color(0, 0, 0);
        ropeLine.endColor = new Color(0.06f, 0.02f, 0.02f);
        ropeLine.useWorldSpace = true;
    }
}
