/*
 * Slows every projectile in the scene once. Every scanInterval seconds it finds all
 * ProjectileEntity objects and calls UpdateVelMultiplier on each MoveTransform it has not handled
 * yet. It records that MoveTransform in a set so the multiplier is never applied to it again.
 */
using System.Collections.Generic;
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class UnderwaterProjectileManager : MonoBehaviour
{
    private float timer;
    [Range(0f, 1f)] public float projectileSpeedMultiplier = 0.2f;
    public float scanInterval = 0.1f;
    private readonly HashSet<MoveTransform> modifiedProjectiles = new();

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer < scanInterval) return;
        // Resetting to zero throws away any time past the interval, so scans run at most once per
        // interval.
        timer = 0f;

        // This searches the whole scene, so every projectile is slowed wherever it is, not only
        // those in water.
        var projectiles = FindObjectsOfType<ProjectileEntity>();

        for (var i = 0; i < projectiles.Length; i++)
        {
            var moveTransform = projectiles[i].GetComponent<MoveTransform>();
            if (moveTransform == null || modifiedProjectiles.Contains(moveTransform)) continue;

            moveTransform.UpdateVelMultiplier(projectileSpeedMultiplier);

            modifiedProjectiles.Add(moveTransform);
            Debug.Log("[Water] Slowed projectile: " + projectiles[i].name);
        }
    }
}
