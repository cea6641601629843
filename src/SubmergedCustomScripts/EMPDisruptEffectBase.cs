/*
 * Unit effect that, when applied, calls StunAllOfMyMovesFor(5) on every ConditionalEvent under the
 * affected unit. The unit is found from the hierarchy root in Awake, so the effect object must
 * already sit under the affected unit before DoEffect runs. DamageCollisionBehaviour arranges this
 * by instantiating the effect as the victim's child.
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
    public class EMPDisruptEffectBase : UnitEffectBase
    {
        private Unit unit;

        private void Awake()
        {
            // Awake runs when the effect object is instantiated, so the unit bound here is the one
            // it was parented under at that moment.
            unit = transform.root.GetComponentInChildren<Unit>();
        }

        public override void DoEffect()
        {
            if (!unit) return;

            if (!unit.data) return;

            // Covers every ConditionalEvent in the unit's children, including those on weapons or
            // other objects below it.
            foreach (var item in unit.GetComponentsInChildren<ConditionalEvent>())
            {
                item.StunAllOfMyMovesFor(5);
            }
        }

        /// <summary>
        /// Left empty, so a repeat hit that only pings an existing instance neither restarts nor
        /// extends the stun.
        /// </summary>
        public override void Ping()
        {

        }
    }
}
