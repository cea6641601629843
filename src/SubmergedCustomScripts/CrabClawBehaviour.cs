/*
 * Gives a unit damaging claws. At start ClawDamageBehaviour finds every collider under the unit
 * whose parent object is named with "Hand" or "Claw", and attaches a DamageCollisionBehaviour to
 * that parent, copying its own sound and effect settings into it. Each attached behaviour then
 * damages living enemies on contact, at most once every 0.2 seconds, spawns an optional team-owned
 * object at the hit point, and applies or refreshes a unit effect on the victim. That copy in
 * Start is the only link between the two classes, so changing ClawDamageBehaviour's fields after
 * Start does not reach the claws.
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
using Landfall.TABS.AI.Behaviours;
using Unity.Mathematics;
using static UnityEngine.EventSystems.EventTrigger;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameMode.Stats;
using Landfall.TABS.Environment.Weather;
using ShootPosition = Landfall.TABS.ShootPosition;
using WeaponHandler = Landfall.TABS.WeaponHandler;
using Random = UnityEngine.Random;
using static SubmergedCustomScripts.ClawDamageBehaviour;
using Unity.Entities;

namespace SubmergedCustomScripts
{
    public class ClawDamageBehaviour : MonoBehaviour
    {
        public Unit unit;
        public float timer = 0.1f;
        private float counter;
        public UnitEffectBase unitEffectBase;
        public GameObject explosionToSpawn;
        public string soundEffect = "SubmergedEffects/CrabClawSnap";
        public float volume = 1f;
        public float pitch = 1f;

        public void Start()
        {
            // Searching from the root lets this component sit anywhere in the unit's hierarchy;
            // without a Unit, nothing is wired up.
            unit = transform.root.GetComponentInChildren<Unit>();

            if (!unit) return;

            foreach (Collider collider in unit.GetComponentsInChildren<Collider>())
            {
                // Colliders at the top of the hierarchy have no parent and are skipped.
                if (collider.transform.parent)
                {
                    // A parent holding several colliders is visited once per collider, so this
                    // check keeps it at a single DamageCollisionBehaviour.
                    if (!collider.transform.parent.gameObject.TryGetComponent(out DamageCollisionBehaviour existingBehaviour))
                    {
                        GameObject obj = collider.transform.parent.gameObject;

                        string name = obj.name;

                        // The match is a case-sensitive substring test, so "LeftHand" or "ClawTip"
                        // qualify but "hand" does not.
                        if (name.Contains("Hand") || name.Contains("Claw"))
                        {
                            DamageCollisionBehaviour damageCollisionBehaviour = obj.AddComponent<DamageCollisionBehaviour>();
                            // With randomness 150, each hit deals between 500 and 650, since the
                            // damage is drawn from damage to damage plus damageRandomness.
                            damageCollisionBehaviour.damage = 500;
                            damageCollisionBehaviour.damageRandomness = 150;
                            damageCollisionBehaviour.EffectPrefab = unitEffectBase;
                            damageCollisionBehaviour.objectToSpawn = explosionToSpawn;

                            damageCollisionBehaviour.soundEffect = soundEffect;
                            damageCollisionBehaviour.volume = volume;
                            damageCollisionBehaviour.pitch = pitch;
                        }
                    }
                }
            }
        }

        public void Update()
        {
            counter += Time.deltaTime;
        }
    }

    public class DamageCollisionBehaviour : MonoBehaviour
    {
        public Unit unit;
        public UnitEffectBase EffectPrefab;
        public GameObject objectToSpawn;

        public float volume = 1f;
        public float pitch = 1f;

        public string soundEffect = "Effect/WizardExplosion";

        public float damage = 10f;
        public float damageRandomness = 10f;

        private float counter;
        private float timer = 0.2f;

        private void OnCollisionEnter(Collision collision)
        {
            // The counter starts at zero, so no hit lands during the first 0.2 seconds. It is
            // reset on every accepted hit, giving at most one hit per 0.2 seconds across all
            // targets.
            if (collision.gameObject != null && counter >= timer)
            {
                Unit unit = collision.transform.root.GetComponentInChildren<Unit>();
                Vector3 pos = collision.transform.position;

                // Rejects allies, the owner itself, and units without data, so touching its own
                // body or a teammate never hurts.
                if (unit && unit.Team != this.unit.Team && unit != this.unit && unit.data)
                {
                    if (!unit.data.Dead)
                    {
                        counter = 0;
                        ServiceLocator.GetService<SoundPlayer>().PlaySoundEffect(soundEffect, volume, pos, default, default, pitch);

                        // Example: with damage 10 and randomness 10, the hit is a float between 10
                        // and 20, and the owner unit is passed as the attacker.
                        unit.data.healthHandler.TakeDamage(Random.Range(damage, damage + damageRandomness), pos, this.unit);

                        if (objectToSpawn)
                        {
                            GameObject gameObject = Instantiate(objectToSpawn, pos, Quaternion.identity, null);

                            // Tagging the spawned object with this unit's team and spawner marks
                            // it as coming from this unit.
                            TeamHolder newTeamHolder = new TeamHolder
                            {
                                team = this.unit.Team,
                                spawner = this.unit.gameObject
                            };

                            TeamHolder.AddTeamHolder(gameObject, this.unit, newTeamHolder);
                        }

                        if (!EffectPrefab) return;

                        Type type = EffectPrefab.GetType();

                        // Looks for an effect of the same concrete type already on the victim, so
                        // repeated hits do not stack a second copy.
                        UnitEffectBase unitEffectBase = (UnitEffectBase)unit.transform.GetComponentInChildren(type);

                        if (unitEffectBase == null)
                        {
                            // Parented to the victim so the effect follows it and is found by the
                            // lookup above on later hits.
                            GameObject gameObject = Instantiate(EffectPrefab.gameObject, unit.transform);

                            gameObject.transform.position = unit.data.mainRig.position;

                            if (!gameObject.GetComponentInChildren<UnitEffectBase>()) return;

                            // A new effect gets Ping then DoEffect, while an existing one only
                            // gets Ping. An effect with an empty Ping therefore acts only on the
                            // first hit.
                            gameObject.GetComponentInChildren<UnitEffectBase>().Ping();
                            gameObject.GetComponentInChildren<UnitEffectBase>().DoEffect();
                        }
                        else
                        {
                            unitEffectBase.Ping();
                        }
                    }
                }
            }
        }

        private void Start()
        {
            unit = transform.root.GetComponentInChildren<Unit>();
        }

        public void Update()
        {
            counter += Time.deltaTime;
        }
    }
}
