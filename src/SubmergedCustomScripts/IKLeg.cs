/*
 * Holds per-leg stepping state: the counter grows by frame time whenever stepping is false and
 * pauses while it is true. Nothing in this class resets the counter, changes stepping, or reads
 * cooldown or target, so those are left for whatever drives the leg.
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
    public class IKLeg : MonoBehaviour
    {
        public float cooldown = 0.3f;

        /// <summary>
        /// Hidden from the inspector and set at runtime; while it is true, the counter stays
        /// frozen.
        /// </summary>
        [HideInInspector]
        public bool stepping = false;

        [HideInInspector]
        public float counter;

        public Transform target;

        private void Update()
        {
            // Example: at 60 frames per second with stepping false, the counter gains about 0.0167
            // each frame and passes 0.3 after roughly 18 frames.
            if (!stepping) counter += Time.deltaTime;
        }
    }
}
