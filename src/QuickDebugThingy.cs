/*
 * Writes one fixed line to the Unity log when the component starts.
 */
using UnityEngine;

public class QuickDebugThingy : MonoBehaviour
{
    void Start ()
    {
        Debug.Log("Diddy is here to help!");
    }
}
