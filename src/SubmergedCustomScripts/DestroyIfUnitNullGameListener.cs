/*
 * Cleans up an object during placement: each frame it destroys its GameObject once the referenced
 * unit no longer exists. When the game enters battle it removes only itself, so the GameObject
 * survives the battle with no further checks.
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
using SubmergedCustomScripts;
using ShootPosition = Landfall.TABS.ShootPosition;
using WeaponHandler = Landfall.TABS.WeaponHandler;

namespace SubmergedCustomScripts
{
    public class DestroyIfUnitNullGameListener : GameStateListener
    {
        public Unit unit;

        /// <summary>
        /// Calls the base Awake so GameStateListener's own setup still runs; dropping this call
        /// would bypass it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        public void Update()
        {
            // Unity's overloaded null test also treats a destroyed unit as missing, so removing
            // the unit during placement removes this object too. An unassigned reference triggers
            // destruction on the first frame.
            if (unit) return;

            Destroy(gameObject);
        }

        public override void OnEnterBattleState()
        {
            Destroy(this);
        }

        /// <summary>
        /// Returning to placement does nothing here. Once battle has started the component is gone,
        /// so the per-frame check does not resume.
        /// </summary>
        public override void OnEnterPlacementState()
        {

        }
    }
}
