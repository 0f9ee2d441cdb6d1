/*
 * Adds and removes extra effect materials on a model's renderers to show a low-health look and a
 * mid-health look. The low effect goes on every renderer in renderersNormal and may copy a UV
 * animation onto each one. The mid effect goes only on the first LOD's renderers and forces that
 * LOD while shown. Each added material is recorded per renderer index in one shared array, so Hide
 * can remove exactly what Show added. The array is created by whichever effect shows first and
 * dropped once neither effect holds any material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class ModelHealthEffect {

    /// <summary>
    /// One entry per renderer index, sized from renderersNormalCount; both effects write into the
    /// same entries.
    /// </summary>
    private HealthEffectData[] healthEffectDatas;

    /// <summary>
    /// Both flags check every element, so ignored renderers with empty slots do not affect them.
    /// </summary>
    public bool lowHealthEffectShown {
        get {
            return healthEffectDatas != null && healthEffectDatas.Any(d => d.lowHealthMaterial != null);
        }
    }
    public bool midHealthEffectShown {
        get {
            return healthEffectDatas != null && healthEffectDatas.Any(d => d.midHealthMaterial != null);
        }
    }
    public bool anyHealthEffectShown {
        get {
            return lowHealthEffectShown || midHealthEffectShown;
        }
    }

    public void ShowLowHealth(ModelRenderers modelRenderers, Material lowHealthEffectMaterial, AnimatedTextureUVAnimation lowHealthEffectMaterialAnimation, List<Renderer> ignoreList) {
        // Showing again while already shown does nothing. With a null material nothing is
        // recorded, so the flag stays false and a later call can try again.
        if (!lowHealthEffectShown) {
            if (healthEffectDatas == null) {
                healthEffectDatas = new HealthEffectData[modelRenderers.renderersNormalCount];
            }
            if (lowHealthEffectMaterial != null) {
                int rendererIndex = 0;
                foreach (var renderer in modelRenderers.renderersNormal) {
                    // Ignored renderers still advance rendererIndex, so each slot keeps matching
                    // its renderer's position in the list.
                    if (ignoreList == null || !ignoreList.Contains(renderer)) {
                        ShowHealthEffect(modelRenderers, renderer, lowHealthEffectMaterial, lowHealthEffectMaterialAnimation, out healthEffectDatas[rendererIndex].lowHealthMaterial, out healthEffectDatas[rendererIndex].lowHealthUVAnimation);
                    }
                    rendererIndex++;
                }
            }
        }
    }

    public void HideLowHealth(ModelRenderers modelRenderers, List<Renderer> ignoreList) {
        if (lowHealthEffectShown) {
            int rendererIndex = 0;
            foreach (var renderer in modelRenderers.renderersNormal) {
                // Hide walks the same list and skips in the same way, so it needs the ignore list
                // used at Show to reach every added material.
                if (ignoreList == null || !ignoreList.Contains(renderer)) {
                    HideHealthEffect(modelRenderers, renderer, ref healthEffectDatas[rendererIndex].lowHealthMaterial, ref healthEffectDatas[rendererIndex].lowHealthUVAnimation);
                }
                rendererIndex++;
            }
            // The shared array is freed only when the mid effect holds nothing either, so the mid
            // records survive.
            if (!midHealthEffectShown) {
                healthEffectDatas = null;
            }
        }
    }

    public void ShowMidHealth(ModelRenderers modelRenderers, Material midHealthEffectMaterial, List<Renderer> ignoreList) {
        if (!midHealthEffectShown) {
            if (healthEffectDatas == null) {
                healthEffectDatas = new HealthEffectData[modelRenderers.renderersNormalCount];
            }
            // Without LODs the mid effect is skipped and nothing is recorded.
            if (midHealthEffectMaterial != null && modelRenderers.hasLods) {
                int rendererIndex = 0;
                LOD lod0 = modelRenderers.lods.First();
                foreach (var renderer in lod0.renderers) {
                    if (ignoreList == null || !ignoreList.Contains(renderer)) {
                        ShowHealthEffect(modelRenderers, renderer, midHealthEffectMaterial, null, out healthEffectDatas[rendererIndex].midHealthMaterial, out AnimatedTextureUVAnimation dummyUVAnimation);
                    }
                    rendererIndex++;
                }
                if (modelRenderers.lodGroup != null) {
                    // ForceLOD(0) keeps the model on the first LOD, the only one that carries the
                    // mid material.
                    modelRenderers.lodGroup.ForceLOD(0);
                }
            }
        }
    }

    public void HideMidHealth(ModelRenderers modelRenderers, List<Renderer> ignoreList) {
        if (midHealthEffectShown) {
            AnimatedTextureUVAnimation dummyUVAnimation = null;
            int rendererIndex = 0;
            LOD lod0 = modelRenderers.lods.First();
            foreach (var renderer in lod0.renderers) {
                if (ignoreList == null || !ignoreList.Contains(renderer)) {
                    HideHealthEffect(modelRenderers, renderer, ref healthEffectDatas[rendererIndex].midHealthMaterial, ref dummyUVAnimation);
                }
                rendererIndex++;
            }
            if (modelRenderers.lodGroup != null) {
                // ForceLOD(-1) hands LOD choice back to the group's automatic switching.
                modelRenderers.lodGroup.ForceLOD(-1);
            }
            if (!lowHealthEffectShown) {
                healthEffectDatas = null;
            }
        }
    }

    private void ShowHealthEffect(ModelRenderers modelRenderers, Renderer renderer, Material material, AnimatedTextureUVAnimation UVAnimation, out Material newMaterial, out AnimatedTextureUVAnimation newUVAnimation) {
        // The sub-index returned by AddMaterial tells the copied UV animation which material slot
        // to drive.
        int materialSubIndex = modelRenderers.AddMaterial(renderer, material, out newMaterial);
        if (UVAnimation != null) {
            newUVAnimation = UVAnimation.CopyTo(renderer.gameObject, materialSubIndex);
        } else {
            newUVAnimation = null;
        }
    }

    private void HideHealthEffect(ModelRenderers modelRenderers, Renderer renderer, ref Material material, ref AnimatedTextureUVAnimation UVAnimation) {
        modelRenderers.RemoveMaterial(renderer, material);
        // Clearing the ref slot is what lets the shown flags drop once every renderer has been
        // handled.
        material = null;
        if(UVAnimation != null) {
            // The UV animation is a component copy made at Show, so it is destroyed rather than
            // kept.
            UnityEngine.Object.Destroy(UVAnimation);
            UVAnimation = null;
        }
    }

    private struct HealthEffectData {
        public Material lowHealthMaterial;
        public AnimatedTextureUVAnimation lowHealthUVAnimation;
        public Material midHealthMaterial;
    }
}
