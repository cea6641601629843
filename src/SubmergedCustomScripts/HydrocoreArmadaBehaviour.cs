/*
 * Fires a ship cannon on its own timer. Every cooldown seconds, scaled by the unit's attack speed,
 * it spawns a muzzle indicator, plays a sound at the shoot position, and picks one of two
 * projectiles by distance to the current target. Targets within rangeChangeMin get the close
 * projectile plus an extra push toward them; farther targets get the far projectile. Both go
 * through ShootProjectile, which spawns via the ProjectilesSpawnManager, tags the projectile with
 * this unit's team and points it at the target.
 */
using BepInEx;
using System;
using I2.Loc;
using Landfall.Modding;
using Landfall.TABS;
using Landfall.TABS.AI;
using Landfall.TABS.AI.Components;
using Landfall.TABS.GameState;
using UnityEngine.Rendering.PostProcessing;
using Landfall.TABS.GameMode.Interactables;
using Landfall.TABS.Environment;
using Landfall.TABS.Environment.Props;
using Landfall.TABS.Revolver;
using Landfall.TABS.Workshop;
using System.Linq;
using UnityEngine.U2D;
using UnityEngine.VFX;
using Object = UnityEngine.Object;
using Landfall.TABS.Configuration;
using Landfall.TABS.DevTools;
using Landfall.TABS.Modding.Steam;
using Landfall.TABS.Netcode;
using Landfall.Assets;
using Landfall.TABS.Flags;
using Landfall.TABS.Powerups;
using Landfall.TABS.Spells;
using Sabresaurus.SabreCSG;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using HarmonyLib;
using Landfall.TABS.Spectating;
using Landfall.TABS.WorkShop;
using Landfall.TABS.AI.Navigation;
using Landfall.TABS.Environment.Weather.Storm_and_Snow;
using Landfall.TABS.GameMenu;
using Com.LuisPedroFonseca.ProCamera2D;
using static RootMotion.Demos.FingerJoystick;
using Landfall.TABS.UI;
using TFBGames;
using System.Linq.Expressions;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameMode.Stats;
using Landfall.TABS.Environment.Weather;
using ShootPosition = Landfall.TABS.ShootPosition;
using WeaponHandler = Landfall.TABS.WeaponHandler;

namespace SubmergedCustomScripts
{
    public class HydrocoreArmadaBehaviour : MonoBehaviour
    {
        public Unit rootUnit;

        public GameObject projectileFar;
        public GameObject projectileClose;
        public GameObject shootIndication;

        public string soundEffect = "Effects/HammerExplosion";
        public float pitch = 0.8f;
        public float volume = 1;
        public float rangeChangeMin = 15f; // Distance to replace far from close shooting
        public float cooldown = 3f;
        public float closeProjectileForce = 5000f;

        public ProjectilesSpawnManager m_spawnManager;
        public ShootPosition shootPosition;
        public float counter;

        public WeaponHandler weaponHandler;

        public void Start()
        {
            shootPosition = transform.root.GetComponentInChildren<ShootPosition>();
            rootUnit = transform.root.GetComponentInChildren<Unit>();
            // Read once here, so the attack speed multiplier comes from this handler for the
            // component's lifetime.
            weaponHandler = rootUnit.data.weaponHandler;

            if(m_spawnManager == null)
            {
                // A manager assigned in the inspector takes priority; otherwise the game's shared
                // one is fetched.
                m_spawnManager = ServiceLocator.GetService<ProjectilesSpawnManager>();
            }
        }

        public void Update()
        {
            if (!rootUnit || !rootUnit.data || rootUnit.data.Dead || !rootUnit.data.targetData || !shootPosition) return;

            var targetUnit = rootUnit.data.targetData.unit;

            // Example: a cooldown of 3 with attackSpeedMultiplier 1.5 fires every 2 seconds. The
            // counter only advances while the unit is alive, has a target and has a shoot
            // position.
            counter += Time.deltaTime * weaponHandler.attackSpeedMultiplier;

            float distance = Vector3.Distance(rootUnit.data.mainRig.position, targetUnit.data.mainRig.position);

            var shootWorldPosition = shootPosition.transform.position;

            if (counter >= cooldown)
            {
                // Reset to zero, so any overshoot past the cooldown is dropped.
                counter = 0;

                Instantiate(shootIndication, shootWorldPosition, Quaternion.identity, null);

                ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(soundEffect, volume, shootWorldPosition, default, default, pitch);

                // The boundary is inclusive: a target exactly 15 away counts as close.
                if (distance <= rangeChangeMin)
                {
                    // Direction from the muzzle to the target's main rig, taken before spawning.
                    // Multiplied by closeProjectileForce (5000 by default), it becomes the added
                    // force.
                    Vector3 vector = (targetUnit.data.mainRig.position - shootWorldPosition).normalized;

                    var proj = ShootProjectile(projectileClose, targetUnit, shootWorldPosition);

                    proj.GetComponentInChildren<Rigidbody>().AddForce(vector * closeProjectileForce);
                }
                else
                {
                    ShootProjectile(projectileFar, targetUnit, shootWorldPosition);
                }
            }
        }

        /// <summary>
        /// Shoots projectile
        /// </summary>
        public GameObject ShootProjectile(GameObject proj, Unit target, Vector3 spawnPos)
        {
            TFBGames.Projectile argProj = null;

            // Spawned at spawnPos with identity rotation and aimed at the target's main rig
            // position and rigidbody; the rotation is set below.
            var projectile = m_spawnManager.SpawnProjectile(
            proj,
            spawnPos, Quaternion.identity, rootUnit, 0,
            Vector3.zero, target.data.mainRig.position, target.data.mainRig,
            Vector3.zero, ref argProj, false, null);

            TeamHolder newTeamHolder = new TeamHolder
            {
                team = rootUnit.Team,
                spawner = rootUnit.gameObject
            };

            TeamHolder.AddTeamHolder(projectile, rootUnit, newTeamHolder);

            // Turns the projectile toward the target's main rig using world up, replacing the
            // identity rotation it was spawned with.
            projectile.transform.LookAt(target.data.mainRig.position, Vector3.up);

            return projectile;
        }
    }
}
