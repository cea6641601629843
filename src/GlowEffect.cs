/*
 * Makes a renderer hierarchy glow by desaturating its materials and raising a white emission, both
 * driven by currentValue from 0 to 1. The first Update with a nonzero value calls Init, which
 * collects the material instances and their starting colors. Every later Update recomputes colors
 * from those cached originals, so changes never accumulate. PlayAnimation ramps currentValue up,
 * optionally pulses it, then fires animationEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class GlowEffect : MonoBehaviour
{
    public bool useRoot;
    Material[] materials;
    Color[] originalMaterialColors;
    public float currentValue, maxEmmision, animationTime, animationEndDelay, sinStrength, sinFrequency;
    public UnityEvent animationEnd;
    public bool inited;

    public void Init()
    {
        // useRoot widens the search from this object's children to the whole hierarchy under its
        // root.
        if (!useRoot) materials = GetComponentsInChildren<Renderer>().SelectMany(n => n.materials).ToArray();
        else materials = transform.root.GetComponentsInChildren<Renderer>().SelectMany(n => n.materials).ToArray();
        originalMaterialColors = materials.Select(n => n.color).ToArray();

        foreach (var material in materials)
        {
            material.EnableKeyword("_EMISSION");
        }

        inited = true;
    }

    public void Update()
    {
        // Values set from outside, or by the pulse phase, are clamped here, so anything above 1
        // shows as full glow.
        currentValue = Mathf.Clamp(currentValue, 0, 1);

        if (currentValue != 0 && !inited)
            Init();

        if (!inited)
            return;

        var i = 0;
        foreach (var material in materials)
        {
            Color.RGBToHSV(originalMaterialColors[i], out float h, out float s, out float v);
            // At currentValue 1 the saturation becomes 0, leaving a grey with the original
            // brightness.
            material.color = Color.HSVToRGB(h, Mathf.Lerp(s, 0f, currentValue), v);
            material.SetColor("_EmissionColor", Color.white * currentValue * maxEmmision);
            i++;
        }
    }

    public void PlayAnimation() => StartCoroutine(Animation());

    IEnumerator Animation()
    {
        var elapsedTime = 0f;
        while (elapsedTime < animationTime)
        {
            currentValue = Mathf.Clamp01(elapsedTime / animationTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        currentValue = 1f;

        if (animationEndDelay == 0)
        {
            animationEnd.Invoke();
            yield break;
        }

        elapsedTime = 0f;
        while (elapsedTime < animationEndDelay)
        {
            // The value oscillates around 1, but Update clamps it to 1, so only the dips show.
            // With sinStrength 0.3 the glow runs between 0.7 and full.
            currentValue = 1f + Mathf.Cos(elapsedTime * sinFrequency) * sinStrength;
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        animationEnd.Invoke();
    }
}
