/*
 * Trigger zone that gives rigidbodies inside it a bobbing buoyancy and water drag, and puts bubble
 * effects on what enters. OnTriggerEnter spawns bubbles once per object, then records each
 * non-kinematic body that is not on the ignored layer, along with a random phase. FixedUpdate
 * applies forces to the recorded bodies. OnTriggerExit stops tracking them.
 */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class UnderwaterFloatZone : MonoBehaviour
{
    [Header("Water Float Settings")] [Tooltip("How strong the up-and-down force is.")]
    public float floatStrength = 20f;

    [Tooltip("How fast the floating oscillation happens.")]
    public float floatFrequency = 1f;

    [Tooltip("Extra downward force when they reach the top (helps settle motion).")]
    public float dampingFactor = 5f;

    [Header("Water Resistance")] [Range(0f, 1f)]
    public float velocityResistance = 0.5f;

    [Range(0f, 1f)] public float angularResistance = 0.5f;

    [Header("Layer Filter")] [Tooltip("Name of the layer to ignore for floating (but still spawn bubbles).")]
    public string ignoreLayerName = "Map";

    [Header("Bubble Effect")] [Tooltip("Bubble prefab for non-unit rigidbodies (props, debris, etc.)")]
    public GameObject bubbleEffectPrefab;

    [Tooltip("Bubble prefab variant for Units (spawned at head)")]
    public GameObject unitBubbleEffectPrefab;

    [Tooltip("Offset above the Rigidbody’s position to spawn bubbles (for non-units).")]
    public Vector3 bubbleOffset = new(0f, 0.25f, 0f);

    private int ignoreLayer;
    private readonly List<Rigidbody> bodies = [];
    /// <summary>
    /// Each body has its own phase, so bodies that enter together do not bob in step.
    /// </summary>
    private readonly Dictionary<Rigidbody, float> phaseOffset = new();


    private void Start()
    {
        // If no layer has this name, NameToLayer gives -1, which matches no object, so nothing is
        // ignored.
        ignoreLayer = LayerMask.NameToLayer(ignoreLayerName);
        var col = GetComponent<Collider>();
        if (col != null) col.isTrigger = true;
    }

    private void FixedUpdate()
    {
        if (bodies.Count == 0) return;
        var t = Time.time;

        // Iterating backwards lets destroyed bodies be removed during the loop. Kinematic bodies
        // are skipped but stay in the list.
        for (var i = bodies.Count - 1; i >= 0; i--)
        {
            var rb = bodies[i];
            if (rb == null)
            {
                bodies.RemoveAt(i);
                continue;
            }

            if (rb.isKinematic) continue;

            var offset = phaseOffset.TryGetValue(rb, out var storedOffset) ? storedOffset : 0f;
            // The phase is added before the frequency is applied, so the phase shift in radians is
            // offset*floatFrequency.
            var waterForce = Mathf.Sin((t + offset) * floatFrequency) * floatStrength;

            // At the default 5 and a 0.02 step, this adds an acceleration of -0.1·v.
            var frictionDrag = -rb.velocity * dampingFactor * Time.fixedDeltaTime;

            rb.AddForce(Vector3.up * waterForce + frictionDrag, ForceMode.Acceleration);

            // With the default 0.5 resistance and a 0.02 step, velocity is multiplied by 1 -
            // 0.5*0.02*10 = 0.9 every physics step. A factor of 0.1 or more would make this zero
            // or negative.
            rb.velocity *= (float)(1.0 - velocityResistance * Time.fixedDeltaTime * 10.0); // Water drag
            rb.angularVelocity *=
                (float)(1.0 - angularResistance * Time.fixedDeltaTime * 10.0); // Water angular drag
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        var rb = other.attachedRigidbody;
        if (rb == null) return;
        // Anything whose root holds a DepthPressureResistChecker gets no bubbles and no floating.
        if (other.transform.root.GetComponentInChildren<DepthPressureResistChecker>()) return;

        var rootObject = rb.transform.root.gameObject;
        var unit = rootObject.GetComponent<Unit>();

        // For units the marker is searched under the whole root, so one bubble serves every limb.
        // Other bodies are checked only under their own rigidbody.
        if (!(unit != null
                ? rootObject.GetComponentInChildren<SubmergedHaveBubblesBehaviour>() != null
                : rb.GetComponentInChildren<SubmergedHaveBubblesBehaviour>() != null))
        {
            GameObject bubble = null;

            // Units with a head get the unit variant parented to the head, removed when the unit
            // dies. Non-units, and units without a head, fall back to the generic prefab.
            if (unit != null && unit.data != null && unit.data.head != null)
            {
                if (unitBubbleEffectPrefab != null)
                {
                    bubble = Instantiate(unitBubbleEffectPrefab, unit.data.head.position, Quaternion.identity,
                        unit.data.head);
                    bubble.AddComponent<DestroyIfUnitDied>().unit = unit;
                }
            }
            else if (bubbleEffectPrefab != null)
            {
                bubble = Instantiate(bubbleEffectPrefab, rb.transform.position + bubbleOffset, Quaternion.identity,
                    rb.transform);
            }

            if (bubble != null)
                bubble.AddComponent<SubmergedHaveBubblesBehaviour>();
        }

        // Bodies on the ignored layer, and kinematic bodies, still get bubbles above but are never
        // floated.
        if (rb.gameObject.layer == ignoreLayer || rb.isKinematic)
            return;

        if (bodies.Contains(rb)) return;
        bodies.Add(rb);
        // The phase is a random value between 0 and 2π.
        phaseOffset[rb] = Random.Range(0f, Mathf.PI * 2f);
    }

    private void OnTriggerExit(Collider other)
    {
        var rb = other.attachedRigidbody;
        if (rb == null) return;

        // The body is removed whenever any one of its colliders leaves the trigger.
        bodies.Remove(rb);
        phaseOffset.Remove(rb);
    }
}
