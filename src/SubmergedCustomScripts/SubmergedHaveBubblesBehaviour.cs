/*
 * Empty marker component that UnderwaterFloatZone looks for to avoid adding bubbles twice.
 */
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class SubmergedHaveBubblesBehaviour : MonoBehaviour
{
}
