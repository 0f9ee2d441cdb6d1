/*
 * Plays a timed recycle animation centred on a StructureController's bounds. Across recycleTime,
 * the effect's scale follows scaleOverTime; from startStructureScaleTime on, the structure itself
 * is scaled by the same curve and kept at the effect's height, and a sound plays once. OnEnable
 * starts a run, so targetStructure must be set before enabling. Update counts down, pauses while
 * loading or saving, and invokes finished when time runs out or the target is gone.
 */
using System;
using System.Linq;
using UnityEngine;

public class RecycleEffect : MonoBehaviour
{
    [SerializeField]
    private float recycleTime = 1.0f;
    [SerializeField]
    private AnimationCurve scaleOverTime = AnimationCurve.Linear(0, 1, 1, 0);
    [SerializeField]
    private float startStructureScaleTime = 0.0f;
    [SerializeField]
    private float maxEffectScaleY = -1.0f;

    private StructureController _targetStructure;

    private Vector3 targetStructureDefaultLocalScale = Vector3.one;
    private Vector3 defaultLocalScale = Vector3.one;
    private bool _antimatterBallSoundPlayed;

    public Action<RecycleEffect> finished;

    private float timeLeft = 0.0f;

    public StructureController targetStructure
    {
        get
        {
            return _targetStructure;
        }
        set
        {
            _targetStructure = value;

            if(_targetStructure != null)
            {
                transform.position = targetStructure.bounds.center;
            }
            else
            {
                transform.position = Vector3.zero;
            }
        }
    }

    public string antimatterBallSound { get; set; }

    void Awake()
    {
        recycleTime = Mathf.Max(0.0f, recycleTime);
        // Keeps the start of structure scaling inside the run: for example, a recycleTime of 1
        // with a start of 2 becomes 1.
        startStructureScaleTime = Mathf.Min(recycleTime, startStructureScaleTime);
    }

    void OnEnable()
    {
        timeLeft = recycleTime;
        _antimatterBallSoundPlayed = false;

        if (targetStructure != null)
        {
            transform.position = targetStructure.bounds.center;
            transform.rotation = targetStructure.transform.rotation;

            targetStructureDefaultLocalScale = targetStructure.transform.localScale;
            var maxDimension = Mathf.Max(
                targetStructure.bounds.size.x,
                targetStructure.bounds.size.y,
                targetStructure.bounds.size.z
                );
            // The effect is sized to the largest bounds dimension, and y is capped by
            // maxEffectScaleY when that value is zero or more; the default of -1 disables the cap.
            defaultLocalScale = new Vector3(
                maxDimension,
                maxEffectScaleY >= 0 ? Mathf.Min(maxEffectScaleY, maxDimension) : maxDimension,
                maxDimension
                );

            UpdateScale();
        }
        else
        {
            // With no target, the effect collapses to zero scale, and the first Update then ends
            // the run.
            transform.localScale = Vector3.zero;
        }
    }

    void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        if (targetStructure == null)
        {
            enabled = false;

            if (finished != null)
            {
                finished(this);
            }

            return;
        }

        timeLeft = Mathf.Max(0.0f, timeLeft - Time.deltaTime);

        UpdateScale();

        if (timeLeft <= 0.0f)
        {
            // The default curve ends at 0, so by now the structure has shrunk away; its stored
            // scale is restored before finished is invoked.
            targetStructure.transform.localScale = targetStructureDefaultLocalScale;
            enabled = false;

            if (finished != null)
            {
                finished(this);
            }

            return;
        }
    }

    void UpdateScale()
    {
        // progress runs from 0 to 1: a recycleTime of 2 with 0.5 left gives 0.75, and the default
        // linear curve then yields 0.25.
        var progress = 1.0f - timeLeft / recycleTime;
        var scale = scaleOverTime.Evaluate(progress);

        transform.localScale = defaultLocalScale * scale * 0.67f;

        // The structure only starts shrinking once the elapsed time reaches
        // startStructureScaleTime, and the sound plays on that first frame.
        if(startStructureScaleTime <= recycleTime - timeLeft)
        {
            if (!_antimatterBallSoundPlayed)
            {
                AL.SoundManager.SoundManager.instance.PlaySoundEffect(antimatterBallSound, transform.position);
                _antimatterBallSoundPlayed = true;
            }

            targetStructure.transform.localScale = targetStructureDefaultLocalScale * scale;
            // Moves the structure vertically so its bounds centre matches the effect's height as
            // it shrinks.
            targetStructure.transform.Translate(new Vector3(0.0f, transform.position.y - targetStructure.bounds.center.y, 0.0f));
        }
    }

}
