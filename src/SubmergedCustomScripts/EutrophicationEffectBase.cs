/*
 * Unit effect that, on a short fixed interval, lowers the timing counters on every ranged weapon,
 * melee weapon and conditional ability of the unit it is attached to, and scales down the velocity
 * of all that unit's rigidbodies. DoEffect and Ping both lead into Start, which binds the unit and
 * its DataHandler from the hierarchy root. Update does nothing until that binding exists and the
 * unit is alive and has a target.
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
    using WeaponHandler = Landfall.TABS.WeaponHandler;
    public class EutrophicationEffectBase : UnitEffectBase
    {
        /// <summary>
        /// Minimum seconds between ticks. With 0.05, the body runs at most about 20 times a second,
        /// and once per frame when frames are slower than that.
        /// </summary>
        public float cooldown = 0.05f;
        private float counter;

        public float reduceAmount = 0.02f;
        public float velocitySlowAmount = 0.1f;

        private Unit unit;
        private DataHandler dataHandler;

        public override void DoEffect()
        {
            Ping();
        }

        public override void Ping()
        {
            // Rebinds the unit and data handler each time. Unity also calls Start once itself, so
            // the binding happens even without a ping.
            Start();
        }

        private void Update()
        {
            counter += Time.deltaTime;

            // Ticks only while the unit is alive and has a target with a main rig. The counter
            // keeps accumulating regardless, so after a pause the next qualifying frame ticks at
            // once.
            if (!unit || !dataHandler || dataHandler.Dead || !dataHandler.targetData ||
                !dataHandler.targetData.mainRig || !dataHandler.allRigs || dataHandler.allRigs.AllRigs == null ||
                counter < cooldown)
                return;

            // Reset to zero rather than reduced by the cooldown, so leftover time is discarded.
            counter = 0f;

            Rigidbody targetRig = dataHandler.targetData.mainRig;

            // Reduce ranged weapon cooldown
            foreach (RangeWeapon rangeWeapon in unit.GetComponentsInChildren<RangeWeapon>())
                rangeWeapon.internalCounter -= reduceAmount;

            // Reduce melee weapon cooldown
            foreach (MeleeWeapon meleeWeapon in unit.GetComponentsInChildren<MeleeWeapon>())
                meleeWeapon.internalCounter -= reduceAmount;

            // Reduce abilities cooldown
            foreach (ConditionalEvent conditionalEvent in unit.GetComponentsInChildren<ConditionalEvent>())
            {
                foreach (ConditionalEventInstance conditionalEventInstance in conditionalEvent.events)
                {
                    foreach (EventCondition eventCondition in conditionalEventInstance.conditions)
                    {
                        // Each tick subtracts reduceAmount. At the defaults that is 0.02 about 20
                        // times a second, roughly 0.4 per second on every condition counter.
                        eventCondition.counter -= reduceAmount;
                    }
                }
            }

            // Slow down all rigidbodies in allRigs
            var allRigs = dataHandler.allRigs.AllRigs;
            for (int i = 0; i < allRigs.Length; i++)
            {
                // Each tick removes velocitySlowAmount of the speed: with 0.1, a tick leaves 90
                // percent, about 20 times a second whatever the frame rate.
                allRigs[i].velocity *= 1f - velocitySlowAmount;
                allRigs[i].angularVelocity *= 1f - velocitySlowAmount;
            }
        }

        private void Start()
        {
            unit = transform.root.GetComponentInChildren<Unit>();

            if (!unit) return;

            dataHandler = unit.data;
        }
    }
}
