/*
 * Makes a scenery prop drift around a fixed anchor using physics. Each physics step pushes its
 * rigidbody in a random direction that changes every wanderChangeInterval seconds, pulls it back
 * once it strays beyond maxDriftDistance, and eases its rotation toward a randomly jittered
 * version of the anchor rotation. The anchor is taken once in Start, from anchorOverride or from
 * the object's own starting pose.
 */
using System;
using System.Linq;
using BepInEx;
using I2.Loc;
using Landfall.Assets;
using Landfall.Modding;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.AI.Components;
using Landfall.TABS.Configuration;
using Landfall.TABS.DevTools;
using Landfall.TABS.Environment;
using Landfall.TABS.Environment.Props;
using Landfall.TABS.Environment.Weather;
using Landfall.TABS.Environment.Weather.Storm_and_Snow;
using Landfall.TABS.Flags;
using Landfall.TABS.GameMenu;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameMode.Interactables;
using Landfall.TABS.GameMode.Stats;
using Landfall.TABS.GameState;
using Landfall.TABS.Netcode;
using Landfall.TABS.Powerups;
using Landfall.TABS.Revolver;
using Landfall.TABS.Spectating;
using Landfall.TABS.Spells;
using Landfall.TABS.UI;
using Landfall.TABS.Workshop;
using Landfall.TABS.WorkShop;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace SubmergedCustomScripts
{
    public class LivingPropBehaviour : MonoBehaviour
    {
        [Header("Anchor Settings")]
        [Tooltip("If left empty, the anchor will be set to this object's start position and rotation.")]
        public Transform anchorOverride;

        [Header("Movement Settings")]
        [Tooltip("How far it can drift from its anchor.")]
        public float maxDriftDistance = 1.2f;

        [Tooltip("How much random wandering force is applied.")]
        public float wanderForce = 0.5f;

        [Tooltip("How strongly it returns to its anchor position.")]
        public float returnForce = 0.4f;

        [Tooltip("How strongly it returns to its anchor rotation.")]
        public float rotationReturnSpeed = 0.1f;

        [Tooltip("How much random rotation variation it can have.")]
        public float rotationWobble = 80f;

        [Header("Randomization Settings")]
        [Tooltip("Time between random direction changes.")]
        public float wanderChangeInterval = 2f;

        private Vector3 anchorPosition;
        private Quaternion anchorRotation;
        private Vector3 wanderDirection;
        private float wanderTimer;
        private Rigidbody rb;

        private void Awake()
        {
            // A Rigidbody on the same object is required. Gravity is turned off and drag raised so
            // the prop floats and its wandering stays slow.
            rb = GetComponent<Rigidbody>();
            rb.useGravity = false;
            rb.drag = 1f;
            rb.angularDrag = 2f;
        }

        private void Start()
        {
            if (anchorOverride != null)
            {
                anchorPosition = anchorOverride.position;
                anchorRotation = anchorOverride.rotation;
            }
            else
            {
                anchorPosition = transform.position;
                anchorRotation = transform.rotation;
            }

            // Picks the first wander direction, but because wanderTimer starts at zero, the first
            // FixedUpdate replaces it immediately.
            wanderDirection = UnityEngine.Random.insideUnitSphere.normalized;
        }

        private void FixedUpdate()
        {
            wanderTimer -= Time.fixedDeltaTime;
            if (wanderTimer <= 0f)
            {
                wanderTimer = wanderChangeInterval;
                wanderDirection = UnityEngine.Random.insideUnitSphere.normalized;
            }

            rb.AddForce(wanderDirection * wanderForce, ForceMode.Acceleration);

            Vector3 toAnchor = transform.position - anchorPosition;
            if (toAnchor.magnitude > maxDriftDistance)
            {
                // The pull grows with distance: 2 units out gives 0.4 × 2 = 0.8 toward the anchor,
                // beating the 0.5 wander push, while at 1.3 units it is 0.52, only slightly
                // stronger.
                rb.AddForce(-toAnchor.normalized * (returnForce * toAnchor.magnitude), ForceMode.Acceleration);
            }

            // A new random offset of up to ±80 degrees per axis is drawn every physics step, so
            // the jitter largely averages out around the anchor rotation.
            Quaternion targetRotation = anchorRotation * Quaternion.Euler(
                UnityEngine.Random.Range(-rotationWobble, rotationWobble),
                UnityEngine.Random.Range(-rotationWobble, rotationWobble),
                UnityEngine.Random.Range(-rotationWobble, rotationWobble)
            );

            // Moves only a small fraction of the way each step: at a 0.02 second step the fraction
            // is 0.1 × 0.02 = 0.002.
            Quaternion smoothTarget = Quaternion.Slerp(transform.rotation, targetRotation, rotationReturnSpeed * Time.fixedDeltaTime);
            rb.MoveRotation(smoothTarget);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            // Drawn around anchorOverride or the current position rather than the stored anchor,
            // so without an override the sphere moves with the drifting prop.
            Gizmos.DrawWireSphere(anchorOverride != null ? anchorOverride.position : transform.position, maxDriftDistance);
        }
    }
}
