/*
 * Makes the hands of the unit that holds this weapon follow the weapon's hand targets. Start finds
 * the owning unit, the weapon parts, the weapon's rigidbody and both hand rigidbodies once. Update
 * then runs each frame, and only while the weapon rigidbody is kinematic and the unit is alive. In
 * that state it moves each hand rigidbody straight to the matching hand target from the holdable
 * data.
 */
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class MoreWeaponHandling : MonoBehaviour
{
    public enum WeaponType
    {
        Ranged,
        Melee,
        Hybrid
    }

    public Unit unit;
    private RangeWeapon rangeWeapon;
    private MeleeWeapon meleeWeapon;
    public WeaponType weaponType;
    private Rigidbody weaponRig;
    private Rigidbody leftHandRig;
    private Rigidbody rightHandRig;
    private Holdable holdable;

    private void Start()
    {
        unit = transform.root.GetComponentInChildren<Unit>();
        holdable = GetComponentInChildren<Holdable>();
        rangeWeapon = GetComponentInChildren<RangeWeapon>();
        meleeWeapon = GetComponentInChildren<MeleeWeapon>();

        // Both weapon kinds give Hybrid, and only a RangeWeapon gives Ranged. Every other case
        // gives Melee, including a weapon that has neither component.
        weaponType = rangeWeapon != null && meleeWeapon != null
            ? WeaponType.Hybrid
            : rangeWeapon != null
                ? WeaponType.Ranged
                : WeaponType.Melee;

        // This takes the first Rigidbody found under this object, which the kinematic check in
        // Update then relies on.
        weaponRig = GetComponentInChildren<Rigidbody>();

        if (unit != null && unit.data != null)
        {
            Transform leftHand = unit.data.leftHand;
            leftHandRig = leftHand != null ? leftHand.GetComponentInChildren<Rigidbody>() : null;

            Transform rightHand = unit.data.rightHand;
            rightHandRig = rightHand != null ? rightHand.GetComponentInChildren<Rigidbody>() : null;
        }
    }

    private void Update()
    {
        // Get connected to left and right hand.
        if (weaponRig != null && holdable && holdable.holdableData != null && weaponRig.isKinematic &&
            unit != null && unit.data != null && !unit.data.Dead)
        {
            Debug.LogError("Weapon not connected to hands yet, connecting...");
            Debug.LogError("HandLeftPos: " + leftHandRig?.position);

            // If the holdable has no left-hand target, this stays at the hand's own position and
            // the hand stays where it is.
            Vector3 leftHandTargetPos = leftHandRig != null ? leftHandRig.position : Vector3.zero;
            Transform leftHand = holdable.holdableData.leftHand;
            if (leftHand != null)
                leftHandTargetPos = leftHand.transform.position;

            if (leftHandRig != null)
                leftHandRig.position = leftHandTargetPos;

            Debug.LogError("HandLeftSupposedToBe: " + leftHandTargetPos);
            Debug.LogError("HandRightPos: " + rightHandRig?.position);

            // The right hand uses the same fallback: with no target, it stays where it is.
            Vector3 rightHandTargetPos = rightHandRig != null ? rightHandRig.position : Vector3.zero;
            Transform rightHand = holdable.holdableData.rightHand;
            if (rightHand != null)
                rightHandTargetPos = rightHand.transform.position;

            if (rightHandRig != null)
                rightHandRig.position = rightHandTargetPos;

            Debug.LogError("HandRightSupposedToBe: " + rightHandTargetPos);
        }
    }
}
