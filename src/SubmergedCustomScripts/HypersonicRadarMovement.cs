/*
 * Drives a sonar leap for a paired crab unit. This unit builds up a cooldown scaled by attack
 * speed, and when the target is within range and no leap is running, it starts DoMove. DoMove
 * flashes particles on this unit, fires delayEvent and plays a ping at the target. It then
 * teleports the crab above the midpoint between this unit and the target, waits, teleports it onto
 * the target's starting position, and spawns a team-owned explosion there. The crab comes from the
 * SubJaegerConnectBehaviour found in Start, and moveCoroutine is the shared flag that prevents
 * overlapping leaps.
 */
using BepInEx;
using System;
using System.Collections;
using System.Collections.Generic;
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
    public class HypersonicRadarMovement : MonoBehaviour
    {
        public Unit unit;
        public float counter;
        public float cooldown;
        public Coroutine moveCoroutine;
        public DelayEvent delayEvent;
        public SubJaegerConnectBehaviour subJaegerConnectBehaviour;
        public Unit crabUnit;
        public WeaponHandler weaponHandler;

        public float range;

        public float yOffset;
        public string soundEffect = "SubmergedEffects/SonarPing";
        public float volume = 1;
        public float pitch = 0.8f;
        public float movementDuration;

        public GameObject explosion;

        /// <summary>
        /// Defaults set here: height factor 15, 2.5 seconds airborne, 15 second cooldown, range 20.
        /// </summary>
        public HypersonicRadarMovement()
        {
            yOffset = 15f;
            movementDuration = 2.5f;
            cooldown = 15f;
            range = 20f;
        }

        public void Start()
        {
            unit = transform.root.GetComponentInChildren<Unit>();
            weaponHandler = unit.data.weaponHandler;
            subJaegerConnectBehaviour = unit.GetComponentInChildren<SubJaegerConnectBehaviour>();
            // Taken once; if the connection later points to another crab, this reference is not
            // refreshed.
            crabUnit = subJaegerConnectBehaviour.theCrab;
        }

        public void Update()
        {
            if (unit && unit.data && crabUnit && crabUnit.data && weaponHandler)
            {
                if (!unit.data.Dead && !crabUnit.data.Dead)
                {
                    if (unit.data.targetData)
                    {
                        Unit targetUnit = unit.data.targetData.unit;

                        float distance = Vector3.Distance(unit.data.mainRig.position, targetUnit.data.mainRig.position);

                        // Keeps accumulating past the cooldown while the target is out of range,
                        // so the leap fires as soon as the target comes within range.
                        counter += Time.deltaTime * weaponHandler.attackSpeedMultiplier;

                        if (counter >= cooldown && distance <= range)
                        {
                            // The counter is reset only when a leap actually starts, so while one
                            // is running the ready state is kept.
                            if (moveCoroutine == null)
                            {
                                counter = 0;

                                moveCoroutine = StartCoroutine(DoMove(unit, targetUnit));
                            }
                        }
                    }
                }
                else
                {
                    // Only this unit's death stops a running leap. If just the crab dies, the
                    // coroutine still finishes, but TeleportTo ignores dead units.
                    if (unit.data.Dead)
                    {
                        if (moveCoroutine != null)
                        {
                            StopCoroutine(moveCoroutine);

                            moveCoroutine = null;
                        }
                    }
                }
            }
        }

        public IEnumerator<WaitForSeconds> DoMove(Unit unit, Unit target)
        {
            Vector3 startPosition = unit.data.mainRig.position;
            // Captured once, so the landing spot is where the target stood at launch, not where it
            // is after the wait.
            Vector3 finalPosition = target.data.mainRig.position;

            PlayEffect(0);

            delayEvent.Go();

            PlaySound(target.data.mainRig.position, soundEffect, volume, pitch);

            // Example: a 25 unit gap clamps to 10 and lifts the crab 150 above the midpoint; a 0.5
            // gap clamps to 1 and lifts it 15.
            float distance = Mathf.Clamp(Vector3.Distance(startPosition, finalPosition), 1f, 10f);

            float combinedYOffset = distance * yOffset;

            TeleportTo(crabUnit, Vector3.Lerp(startPosition, finalPosition, 0.5f) + (Vector3.up * combinedYOffset));

            yield return new WaitForSeconds(movementDuration);

            TeleportTo(crabUnit, finalPosition);

            SpawnExplosion(explosion, finalPosition);

            // Clearing the handle lets Update start the next leap.
            moveCoroutine = null;
        }

        public void PlaySound(Vector3 pos, string soundname, float volume = 1f, float pitch = 1f)
        {
            ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(soundname, volume, pos, default, default, pitch);
        }

        public void PlayEffect(int id = 1)
        {
            // Plays the particle id at each rig of this unit, not the crab.
            foreach (var rig in unit.data.allRigs.AllRigs)
            {
                ServiceLocator.GetService<ParticlePlayer>().PlayEffect(id, rig.position, Vector3.up);
            }
        }

        /// <summary>
        /// Teleports unit to a target position
        /// </summary>
        public void TeleportTo(Unit unit, Vector3 targetPosition)
        {
            if (!unit || !unit.data || !unit.data.allRigs || unit.data.allRigs.AllRigs.Length == 0 || unit.data.Dead)
            {
                return;
            }

            // Every rig moves to the same point, so all of the unit's body parts end up stacked
            // there.
            for (int i = 0; i < unit.data.allRigs.AllRigs.Length; i++)
            {
                unit.data.allRigs.AllRigs[i].position = targetPosition;
            }
        }

        private void OnDisable()
        {
            // Update only starts a leap while the handle is null, so clearing it here keeps a
            // stale handle from blocking leaps after re-enabling.
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }

        public GameObject SpawnExplosion(GameObject objectToSpawn, Vector3 spawnPos)
        {
            GameObject gameObject = Instantiate(objectToSpawn, spawnPos, Quaternion.identity, null);

            TeamHolder newTeamHolder = new TeamHolder
            {
                team = unit.Team,
                spawner = unit.gameObject
            };

            TeamHolder.AddTeamHolder(gameObject, unit, newTeamHolder);

            return gameObject;
        }
    }
}
