// Stand-in for Easy Decal (namespace ch.sycoforge.Decal), an outside Unity asset that is not here. A decal keeps
// its material and fade settings; projecting places it (nothing is drawn); a fade runs for FadeoutTime seconds
// along FadeoutCurve and then raises OnFadedOut (a faded decal that nobody listens for is destroyed).
using System;
using System.Collections;
using UnityEngine;

namespace ch.sycoforge.Decal
{
    public enum FadingMode
    {
        None,
        Automatic
    }

    /// <summary>Makes the decal object for a projection (the game hands out pooled ones).</summary>
    public delegate EasyDecal InstantiationDelegate(GameObject decalPrefab, GameObject parent, Vector3 position, Quaternion rotation);

    public class EasyDecal : MonoBehaviour
    {
        /// <summary>When set, used by Project in place of Instantiate.</summary>
        public static InstantiationDelegate Instantiation { get; set; }

        [SerializeField] Material decalMaterial;
        /// <summary>Set on a prefab to start fading as soon as the decal is projected.</summary>
        public FadingMode Fading = FadingMode.None;
        public float FadeoutTime = 1f;
        public AnimationCurve FadeoutCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));

        public event Action<EasyDecal> OnFadedOut;

        Coroutine fade;

        public Material DecalMaterial
        {
            get { return decalMaterial; }
            set { decalMaterial = value; }
        }

        /// <summary>Opacity: 1, then FadeoutCurve's value while fading.</summary>
        public float Alpha { get; private set; } = 1f;
        public bool IsFading { get; private set; }

        /// <summary>Projects a copy of the prefab at the point, facing along the normal and turned by the angle (degrees) about it.</summary>
        public static EasyDecal Project(GameObject decalPrefab, Vector3 position, Vector3 normal, float angle)
        {
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(0f, angle, 0f);
            return Project(decalPrefab, position, rotation);
        }

        public static EasyDecal Project(GameObject decalPrefab, Vector3 position, Quaternion rotation)
        {
            EasyDecal decal;
            if (Instantiation != null)
            {
                decal = Instantiation(decalPrefab, null, position, rotation);
            }
            else
            {
                GameObject go = (GameObject)Instantiate(decalPrefab, position, rotation);
                decal = go.GetComponent<EasyDecal>();
            }
            if (decal == null)
                return null;
            decal.transform.position = position;
            decal.transform.rotation = rotation;
            if (decal.Fading == FadingMode.Automatic)
                decal.StartFade(FadingMode.Automatic);
            return decal;
        }

        public void StartFade(FadingMode mode)
        {
            if (mode == FadingMode.None)
                return;
            if (fade != null)
                StopCoroutine(fade);
            fade = StartCoroutine(FadeOut());
        }

        /// <summary>Makes a reused decal new again: stops a running fade (when asked) and restores full opacity.</summary>
        public void Reset(bool stopFade)
        {
            if (stopFade && fade != null)
            {
                StopCoroutine(fade);
                fade = null;
                IsFading = false;
            }
            if (!IsFading)
                Alpha = 1f;
        }

        IEnumerator FadeOut()
        {
            IsFading = true;
            float t = 0f;
            while (t < FadeoutTime)
            {
                Alpha = FadeoutCurve != null ? FadeoutCurve.Evaluate(FadeoutTime > 0f ? t / FadeoutTime : 1f) : 1f - t;
                yield return null;
                t += Time.deltaTime;
            }
            Alpha = 0f;
            IsFading = false;
            fade = null;
            if (OnFadedOut != null)
                OnFadedOut(this);
            else
                Destroy(gameObject);
        }
    }
}
