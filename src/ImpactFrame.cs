/*
 * Adds an impact-frame full-screen effect to the Post Processing Stack v2, drawn after the rest of
 * the stack. The settings class holds the tunable values and turns the effect off when
 * impactWeight is near zero. The renderer finds the shader by name once and asks the camera for a
 * depth texture. Each frame it converts the impact point from world to viewport space and copies
 * all settings into the shader before one fullscreen blit. Raising impactWeight above 0.001 is
 * what makes the effect run.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

// The settings class
[Serializable]
[PostProcess(typeof(ImpactFrameRenderer), PostProcessEvent.AfterStack, "Custom/Impact Frame", true)]
public sealed class ImpactFrameCustomEffect : PostProcessEffectSettings
{
    /// <summary>
    /// Range attributes only limit the inspector sliders; values set from code reach the shader as
    /// they are.
    /// </summary>
    [Header("Impact Settings")]
    [Range(0f, 1f)]
    public FloatParameter threshold = new FloatParameter { value = 0.4f };
    [Range(0f, 1f)]
    public FloatParameter softness = new FloatParameter { value = 0.4f };
    [Range(0f, 1f)]
    public FloatParameter invert = new FloatParameter { value = 0.0f };
    [Range(0f, 1f)]
    public FloatParameter impactWeight = new FloatParameter { value = 1.0f };

    [Header("Impact Center (World Space)")]
    [Tooltip("Target Transform for the impact center. Overrides World Position if assigned.")]
    public Vector3Parameter impactTarget = new Vector3Parameter { value = Vector3.zero };
    [Tooltip("World position for the impact point if no Target Transform is set.")]
    public Vector3Parameter worldImpactPosition = new Vector3Parameter { value = Vector3.zero };

    [Header("Distortion & Outlines")]
    [Range(0f, 10f)]
    public FloatParameter edgeIntensity = new FloatParameter { value = 4.0f };
    [Range(0.1f, 10f)]
    public FloatParameter edgeThreshold = new FloatParameter { value = 2.0f };
    [Range(0f, 1f)]
    public FloatParameter zoomDistortion = new FloatParameter { value = 0.3f };

    [Header("Cool Wavy")]
    [Range(0f,200f)]
    public FloatParameter waveFrequency = new FloatParameter { value = 20f };
    [Range(0f, 2f)]
    public FloatParameter waveStrength = new FloatParameter { value = 0.1f };
    [Range(0f, 5000f)]
    public FloatParameter waveSpeed = new FloatParameter { value = 3f };

    [Header("Gay")]
    public ColorParameter flashColor = new ColorParameter { value = Color.white };
    public ColorParameter backgroundColor = new ColorParameter { value = Color.black };

    /// <summary>
    /// Returning false skips Render entirely, so a weight of 0.001 or less costs nothing per frame.
    /// </summary>
    public override bool IsEnabledAndSupported(PostProcessRenderContext context)
    {
        return enabled.value && impactWeight.value > 0.001f;
    }
}

// The renderer class
public sealed class ImpactFrameRenderer : PostProcessEffectRenderer<ImpactFrameCustomEffect>
{
    private Shader shader;

    public override void Init()
    {
        // If the shader is not found this stays null, and Render returns without drawing.
        shader = Shader.Find("Hidden/Custom/ImpactFramePPv2");
    }

    public override DepthTextureMode GetCameraFlags()
    {
        // Requests the camera depth texture so the shader can sample scene depth.
        return DepthTextureMode.Depth;
    }

    public override void Render(PostProcessRenderContext context)
    {
        if (shader == null) return;

        // Determine where the impact center is
        Vector3 worldPos = settings.worldImpactPosition.value;

        // If impactTarget is set (anything but its default, zero), use that position instead!
        if (settings.impactTarget.value != Vector3.zero)
        {
            worldPos = settings.impactTarget.value;
        }

        // Viewport coordinates run from 0 to 1 across the screen, and z is the distance in front
        // of the camera. A point straight ahead lands at (0.5, 0.5).
        Vector3 centerViewport = context.camera.WorldToViewportPoint(worldPos);

        // If behind camera, move to center
        if (centerViewport.z < 0)
        {
            centerViewport = new Vector3(0.5f, 0.5f, 0f);
        }

        // Set Properties
        var sheet = context.propertySheets.Get(shader);
        // These property names must match the shader's exactly, including spelling. A name the
        // shader lacks is set without error and has no effect.
        sheet.properties.SetFloat("_Softness", settings.softness);
        sheet.properties.SetFloat("_Threshold", settings.threshold);
        sheet.properties.SetFloat("_Invert", settings.invert);
        sheet.properties.SetFloat("_ImpactWeight", settings.impactWeight);

        sheet.properties.SetFloat("_EdgeIntensity", settings.edgeIntensity);
        sheet.properties.SetFloat("_EdgeThreshold", settings.edgeThreshold);
        sheet.properties.SetFloat("_ZoomDistortion", settings.zoomDistortion);

        // Only x and y are passed, so the shader receives the center in viewport units.
        sheet.properties.SetVector("_Center", new Vector4(centerViewport.x, centerViewport.y, 0, 0));
        sheet.properties.SetColor("_FlashColor", settings.flashColor);
        sheet.properties.SetColor("_BGColor", settings.backgroundColor);

        sheet.properties.SetFloat("_WaveFrequncy", settings.waveFrequency);
        sheet.properties.SetFloat("_WaveStrength", settings.waveStrength);
        sheet.properties.SetFloat("_WaveSpeed", settings.waveSpeed);


        // Render
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
