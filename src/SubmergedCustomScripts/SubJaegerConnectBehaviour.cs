/*
 * Holds the theDiver/theCrab pair that SubmergedCustomUnitInstaSpawner links together.
 */
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class SubJaegerConnectBehaviour : MonoBehaviour
{
    public Unit theDiver;
    public Unit theCrab;
}
