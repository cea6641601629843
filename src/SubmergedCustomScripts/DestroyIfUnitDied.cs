/*
 * Removes the GameObject it sits on once a watched unit dies, by checking the unit's death flag
 * every frame.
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
    public class DestroyIfUnitDied : MonoBehaviour
    {
        /// <summary>
        /// This class never looks the unit up, so it must be assigned from outside. While it is
        /// null or has no data, the object is kept indefinitely.
        /// </summary>
        public Unit unit;

        public void Update()
        {
            if (unit && unit.data)
            {
                // While the unit lives, this returns early. On the first frame Dead is true, the
                // whole GameObject is destroyed, not just this component.
                if (!unit.data.Dead) return;

                Destroy(gameObject);
            }
        }
    }
}
