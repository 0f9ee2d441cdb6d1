/*
 * Fades out a set of renderers by raising the shader cutoff on their materials over time. Awake
 * caches each material with its rendering mode at that moment. OnEnable switches the materials to
 * the cutout mode and sets the cutoff to zero. Update then moves through a wait phase, a fade
 * phase and a hold phase, raises dissolved and disables itself. Re-enabling restarts the sequence,
 * and ResetMaterials restores the cached modes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Dissolves the model linked to this script.
/// </summary>
public class DissolveRenderers : MonoBehaviour {
    [Tooltip("Delay before dissolving.")]
    [FormerlySerializedAs("delay")]
    public float delayBefore = 1f;
    [Tooltip("Time to dissolve.")]
    public float time = 1f;
    [Tooltip("Delay after dissolving.")]
    public float delayAfter = 1f;
    public Renderer[] targetRenderers;
    public Action<DissolveRenderers> dissolved;

    private float runTime;
    /// <summary>
    /// Built in Awake only from renderers whose material is not null; the cached mode lets
    /// ResetMaterials undo the switch made in OnEnable.
    /// </summary>
    private MaterialData[] targetMaterialDatas;



    /// <summary>
    /// Seconds left until dissolved is raised, never below zero. With phases of 1, 2 and 1 seconds
    /// and runTime 2, it returns 2.
    /// </summary>
    public float timeLeft {
        get {
            return Mathf.Max(0f, delayBefore + time + delayAfter - runTime);
        }
    }



    /// <summary>
    /// Shared by all instances, so only the first Awake looks up the property IDs.
    /// </summary>
    private static bool staticDataInitialized;
    private static int renderingModePropertyID;
    private static int cutoutPropertyID;
    private const float STANDARD_SHADER_CUTOUT_MODE = 1f;



    private struct MaterialData {
        public Material material;
        public float renderingMode;

        public MaterialData(Material material, float renderingMode) {
            this.material = material;
            this.renderingMode = renderingMode;
        }
    }



    private void Awake() {
        if (!staticDataInitialized) {
            staticDataInitialized = true;

            renderingModePropertyID = Shader.PropertyToID("_Mode");
            cutoutPropertyID = Shader.PropertyToID("_Cutoff");
        }

        // Negative durations are clamped to zero, which keeps the phase boundaries in Update in
        // ascending order.
        if (delayBefore < 0f) delayBefore = 0f;
        if (time < 0f) time = 0f;
        if (delayAfter < 0f) delayAfter = 0f;

        targetMaterialDatas = targetRenderers.Where(x => x.material != null).Select(x => new MaterialData(x.material, x.material.GetFloat(renderingModePropertyID))).ToArray();

        foreach (Renderer targetRenderer in targetRenderers) {
            CleanupMaterialsOnDestroy.Register(targetRenderer);
        }
    }

    private void OnEnable() {
        foreach (MaterialData targetMaterialData in targetMaterialDatas) {
            if (targetMaterialData.renderingMode != STANDARD_SHADER_CUTOUT_MODE) {
                targetMaterialData.material.SetFloat(renderingModePropertyID, STANDARD_SHADER_CUTOUT_MODE);
            }

            targetMaterialData.material.SetFloat(cutoutPropertyID, 0f);
        }

        runTime = 0f;
    }

    private void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        runTime += Time.deltaTime;

        if (runTime < delayBefore) {
        } else if (runTime < delayBefore + time) {
            foreach (MaterialData materialData in targetMaterialDatas) {
                // If time is zero this branch is never reached, so the division is never by zero.
                // Example: delayBefore 1, time 2 and runTime 2 give a cutoff of (2 - 1) / 2 = 0.5.
                materialData.material.SetFloat(cutoutPropertyID, Mathf.Lerp(0f, 1f, (runTime - delayBefore) / time));
            }
        } else if (runTime < delayBefore + time + delayAfter) {
            foreach (MaterialData materialData in targetMaterialDatas) {
                materialData.material.SetFloat(cutoutPropertyID, 1f);
            }
        } else {
            foreach (MaterialData materialData in targetMaterialDatas) {
                materialData.material.SetFloat(cutoutPropertyID, 1f);
            }
            if (dissolved != null) {
                dissolved(this);
            }
            // Disabling stops Update. A later OnEnable starts again from runTime 0 and cutoff 0.
            this.enabled = false;
        }
    }

    public void ResetMaterials(float value = 0f) {
        foreach (MaterialData materialData in targetMaterialDatas) {
            if (materialData.renderingMode != STANDARD_SHADER_CUTOUT_MODE) {
                materialData.material.SetFloat(renderingModePropertyID, materialData.renderingMode);
            }

            materialData.material.SetFloat(cutoutPropertyID, value);
        }
    }
}
