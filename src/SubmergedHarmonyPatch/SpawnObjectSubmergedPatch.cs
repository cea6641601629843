/*
 * Harmony postfix that runs after each SpawnObject.Start. When that object's private unit field is
 * still null, it fills the field with the Unit on the object's topmost ancestor.
 */
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.AI;
using UnityEngine;

namespace SubmergedHarmonyPatch
{
    [HarmonyPatch(typeof(SpawnObject), "Start")]
    public class SpawnObjectSubmergedPatch
    {
        private static void Postfix(SpawnObject __instance)
        {
            if (__instance == null) return;

            // Reflection field
            FieldInfo unitField = AccessTools.Field(typeof(SpawnObject), "unit");
            if (unitField == null)
            {
                Debug.LogError("[Harmony] Could not find private field 'unit' on SpawnObject.");
                return;
            }

            // An already assigned unit is never overwritten.
            if (unitField.GetValue(__instance) as Unit != null) return; // Already set

            // Fallback: try to get Unit from root
            var rootUnit = __instance.transform.root.GetComponent<Unit>();
            if (rootUnit != null)
            {
                unitField.SetValue(__instance, rootUnit);
                Debug.Log("[Harmony] Assigned Unit to SpawnObject via reflection.");
            }
            else
            {
                Debug.LogWarning("[Harmony] Could not find Unit on SpawnObject root.");
            }
        }
    }

}
