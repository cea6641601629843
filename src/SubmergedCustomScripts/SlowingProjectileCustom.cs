/*
 * Slows a projectile's MoveTransform each frame. Lerping toward -v*lerpAmount scales v by 1 -
 * dt*(1+lerpAmount): with the default 3 and a dt of 0.02, that is 0.92.
 */
using Landfall.TABS;
using UnityEngine;

namespace SubmergedCustomScripts;

public class SlowingProjectileCustom : MonoBehaviour
{
    public float lerpAmount = 3f;
    private MoveTransform moveTransform;

    public void Update()
    {
        if (!moveTransform) return;
        moveTransform.velocity = Vector3.Lerp(moveTransform.velocity, -moveTransform.velocity * lerpAmount,
            Time.deltaTime);
    }

    public void Start() =>
        moveTransform = GetComponentInChildren<MoveTransform>();
}
