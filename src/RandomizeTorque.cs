/*
 * Component whose Start and Update bodies are empty, so attaching it has no effect.
 */
using UnityEngine;

public class RandomizeTorque : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        
    }
}
