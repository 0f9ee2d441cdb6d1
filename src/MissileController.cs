/*
 * Drives one missile through a timed state machine. Launch moves it into the detached container
 * and starts a vertical climb; at the configured height it is placed above the target, flipped and
 * hidden for a delay, then shown again and moved down until a downward raycast finds a collider. A
 * terrain hit waits before the blast, while any other hit detonates at once; the blast grows an
 * explosion collider along a curve, fades tinted material copies, then zeroes the health of
 * enemies in range. Init must run before Launch, and SaveGame and LoadGame store the state, timer
 * and transforms, with LoadGame replaying the events and looping sounds the restored state needs.
 */
using UnityEngine;
using UnityEngine.Events;

using System;
using System.Collections.Generic;

public class MissileController : MonoBehaviour
{
    [SerializeField]
    private GameObject      _MissileModel;

    [Header("Launch"), Tooltip("In meters per second squared."), SerializeField]
    private float           _liftoffAcceleration = 1f;
    [SerializeField]
    private float           _startingLiftoffSpeed;
    [Tooltip("How high will the missile fly in meters."), SerializeField]
    private float           _height = 10f;

    [Header("Descent"), Tooltip("Time delay in seconds before the missile starts its desent (after reaching launch height)."), SerializeField]
    private float           _descentDelay = 4f;
    [Tooltip("Descent speed in meters per second."), SerializeField]
    private float           _descentSpeed = 10f;

    [Header("Explosion"), SerializeField]
    private LayerMask       _hitColliderMask;
    [Tooltip("Blast radius in meters."), SerializeField]
    private float           _blastRadius = 20f;
    [Tooltip("How long (in seconds) does it take for the blast to reach its maximum size."), SerializeField]
    private float           _blastDuration = 5f;
    [Tooltip("Explosion size over time (time and value should be between 0 and 1)."), SerializeField]
    private AnimationCurve  _blastCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [Tooltip("Explosion alpha over time (time and value should be between 0 and 1)."), SerializeField]
    private AnimationCurve  _explosionAlphaCurve = new AnimationCurve(new Keyframe(1, 0), new Keyframe(0, 1));
    [SerializeField]
    private GameObject      _ExplosionCollider;
    [SerializeField]
    private GameObject      _ExplosionPrefab;
    [Tooltip("Explosion delay in seconds after the missile hits the terrain (and only terrain)."), SerializeField]
    private float           _explosionDelay = 2f;

    [Tooltip("Wait time in seconds after the explosion is finished."), SerializeField]
    private float           _deactivateAfter = 3f;

    [Header("Missile events")]
    [SerializeField]
    private UnityEvent      onMissileSpawned;       // Spawned using prefab (or GameLogic instance)
    [SerializeField]
    private UnityEvent      onMissileLaunch;        // Start detachment process
    [SerializeField]
    private UnityEvent      onMissileStartFlying;   // Missile is now flying
    [SerializeField]
    private UnityEvent      onMissileStopFlying;    // Missile stopped flying and has landed
    [SerializeField]
    private UnityEvent      onHitTerrain;           // Hit something that isn't an enemy
    [SerializeField]
    private UnityEvent      onMissileExplode;       // Missile explosion is active
    [SerializeField]
    private UnityEvent      onMissileBuilt;         // This is fired after the missile has been built (using AssemblyListItem)

    [Header("Sounds"), SerializeField]
    private AudioClip       _LaunchSound;
    [SerializeField]
    private AudioClip       _FlyingSound;
    [SerializeField]
    private AudioClip       _TerrainImpactSound;
    [SerializeField]
    private AudioClip       _ExplosionSound;
    [SerializeField]
    private AudioClip       _ShockWaveSound;

    /// <summary>
    /// Fetched from GameLogic in Init; Launch reparents the missile here and SaveGame compares
    /// against it to record whether that happened.
    /// </summary>
    private Transform       _detachedAttachmentsContainer;

    private EState          _state;
    private float           _liftoffSpeed;
    private Vector3         _target;
    /// <summary>
    /// Shared by DescentDelay, ExplosionDelay, Explode and WaitForExplodeEffects, and reset to zero
    /// on each transition between them.
    /// </summary>
    private float           _timer;
    /// <summary>
    /// Counts liftoff distance up to _height, then is reset and reused to count descent distance up
    /// to _doubleHeight.
    /// </summary>
    private float           _heightTraveled;
    /// <summary>
    /// Set only in Init and never saved, so a loaded missile relies on Init having run on it.
    /// </summary>
    private float           _doubleHeight;

    /// <summary>
    /// Parallel to _ExplosionTintList by index; each entry is a per-renderer material copy whose
    /// original tint sits at the same index in the other list.
    /// </summary>
    private List<Material>  _ExplosionMaterialList;
    private List<Color>     _ExplosionTintList;
    private int             _tintID;

    private AudioSource     _FlyingAudioSource;
    private AudioSource     _ShockWaveAudioSource;

    public float            blastRadius { get { return _blastRadius; } }

    private enum EState
    {
        Idle,
        Liftoff,
        DescentDelay,
        Descent,
        Explode,
        WaitForExplodeEffects,
        ExplosionDelay
    }

    /// <summary>
    /// Raised when the post-explosion wait ends, and also when the descent runs out of distance
    /// without a hit.
    /// </summary>
    public event Action OnExplosionEnd;

    /// <summary>
    /// Checking sharedMaterial first means only renderers whose shader has _TintColor get a
    /// per-renderer material copy through .material; those copies are what SetMaterialTint edits
    /// and OnDestroy destroys. The original tints are cached so later fades always scale from the
    /// starting alpha instead of compounding.
    /// </summary>
    public void Init()
    {
        if (_ExplosionPrefab != null)
        {
            // The prefab is parented under the explosion collider so it is hidden, shown and
            // scaled together with it.
            Instantiate(_ExplosionPrefab, _ExplosionCollider.transform);
        }

        Renderer[] meshRender = _ExplosionCollider.GetComponentsInChildren<Renderer>(true);
        _tintID         = Shader.PropertyToID("_TintColor");
        _ExplosionMaterialList = new List<Material>();
        _ExplosionTintList = new List<Color>();
        for (int i = 0; i < meshRender.Length; ++i)
        {
            Material mat = meshRender[i].sharedMaterial;
            if (mat != null && mat.HasProperty(_tintID))
            {
                mat = meshRender[i].material;
                _ExplosionMaterialList.Add(mat);
                _ExplosionTintList.Add(mat.GetColor(_tintID));
            }
        }

        _detachedAttachmentsContainer = GameLogic.instance.detachedAttachmentsContainer;

        // The collider stays inactive until detonation so its trigger cannot kill enemies during
        // flight.
        _ExplosionCollider.SetActive(false);

        _doubleHeight = 2f * _height;

        _state  = EState.Idle;
        // Disabled so Update does nothing until Launch sets the state to Liftoff and re-enables
        // the component.
        enabled = false;

        if (onMissileSpawned != null)
        {
            onMissileSpawned.Invoke();
        }
    }

    private void Update()
    {
        // While a save or load is running the state, timer and position are frozen for that frame.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        switch (_state)
        {
            case EState.Liftoff:
                _liftoffSpeed += _liftoffAcceleration * Time.deltaTime;
                float speed = _liftoffSpeed * Time.deltaTime;
                _heightTraveled += speed;
                if (_heightTraveled >= _height)
                {
                    // The climb is straight up from the launch point, but the apex is placed
                    // directly over the target: with target (5,0,3) and height 10 the missile
                    // jumps to (5,10,3).
                    transform.position   = _target + new Vector3(0, _height, 0);
                    transform.Rotate(180f, 0, 0);   // Why rotate model / container? Basically flips the launch arrow so it points downward
                    // Reset so the same counter can measure the descent.
                    _heightTraveled = 0f;
                    _timer = 0f;
                    _MissileModel.SetActive(false);
                    _state = EState.DescentDelay;

                    StopFlyingSound();
                }
                else
                {
                    _liftoffSpeed += _liftoffAcceleration * Time.deltaTime;
                    transform.Translate(0, _liftoffSpeed * Time.deltaTime, 0);
                }
                break;

            case EState.DescentDelay:
                _timer += Time.deltaTime;
                // With the default 4 s delay the missile stays hidden and silent for 4 s at the
                // apex before reappearing.
                if (_timer >= _descentDelay)
                {
                    _timer = 0f;
                    _MissileModel.SetActive(true);
                    _state = EState.Descent;

                    PlayFlyingSound();
                }
                break;

            case EState.Descent:
                float distance = _descentSpeed * Time.deltaTime;
                _heightTraveled += distance;
                // The missile has fallen twice the launch height without the raycast finding
                // anything, so it ends the flight, raises the stop and end events, and deactivates
                // itself; with the default height of 10 that is 20 m of descent, ending 10 m below
                // the target height.
                if (_heightTraveled >= _doubleHeight)
                {
                    _state = EState.Explode;
                    PlayShockWaveSound();

                    StopFlyingSound();
                    StopShockWaveSound();

                    if (onMissileStopFlying != null)
                    {
                        onMissileStopFlying.Invoke();
                    }

                    if (OnExplosionEnd != null)
                    {
                        OnExplosionEnd();
                    }
                    enabled = false;
                    gameObject.SetActive(false);
                }

                RaycastHit hit;
                // The ray starts at the explosion collider and is only as long as this frame's
                // step, so a hit means the surface would be reached or passed during this frame.
                if (Physics.Raycast(_ExplosionCollider.transform.position, -Vector3.up, out hit, distance, _hitColliderMask))
                {
                    // Moves the whole missile by the offset from the collider to the hit point, so
                    // the explosion centre lands exactly on the surface.
                    transform.Translate(hit.point - _ExplosionCollider.transform.position, Space.World);
                    _timer = 0;
                    if (onMissileStopFlying != null)
                    {
                        onMissileStopFlying.Invoke();
                    }
                    // Only the terrain layer gets the delayed explosion; any other layer in
                    // _hitColliderMask detonates in this same frame.
                    if (hit.collider.gameObject.layer == WorldUtils.TerrainLayer)
                    {
                        _state = EState.ExplosionDelay;

                        if (onHitTerrain != null)
                        {
                            onHitTerrain.Invoke();
                        }

                        StopFlyingSound();
                        if (_TerrainImpactSound != null)
                        {
                            AL.SoundManager.SoundManager.instance.PlaySoundEffect(_TerrainImpactSound.name, transform.position);
                        }
                    }
                    else
                    {
                        // Full tint at the start of the blast, before the alpha curve takes over
                        // in the Explode state.
                        SetMaterialTint(1);
                        _ExplosionCollider.SetActive(true);

                        _state = EState.Explode;

                        if (onMissileExplode != null)
                        {
                            onMissileExplode.Invoke();
                        }

                        if (_ExplosionSound != null)
                        {
                            AL.SoundManager.SoundManager.instance.PlaySoundEffect(_ExplosionSound.name, transform.position);
                        }

                        StopFlyingSound();
                        PlayShockWaveSound();
                    }
                }
                else
                {
                    // After the 180 degree flip at the apex, local +Y points down in the world, so
                    // this local translation moves the missile downward by the same distance the
                    // raycast checked.
                    transform.Translate(new Vector3(0, distance, 0));
                }
                break;
            case EState.ExplosionDelay:
                _timer += Time.deltaTime;
                if (_timer >= _explosionDelay)
                {
                    _timer = 0f;
                    SetMaterialTint(1);
                    _ExplosionCollider.SetActive(true);

                    _state = EState.Explode;

                    if (onMissileExplode != null)
                    {
                        onMissileExplode.Invoke();
                    }

                    if (_ExplosionSound != null)
                    {
                        AL.SoundManager.SoundManager.instance.PlaySoundEffect(_ExplosionSound.name, transform.position);
                    }
                    PlayShockWaveSound();
                }
                break;
            case EState.Explode:
                _timer += Time.deltaTime;
                if (_timer >= _blastDuration)
                {
                    _ExplosionCollider.SetActive(false);
                    // Enemy damage from the sphere is applied once, when the blast reaches full
                    // duration, using the configured radius rather than the collider's current
                    // scale.
                    Collider[] colliders = Physics.OverlapSphere(_ExplosionCollider.transform.position, _blastRadius, WorldUtils.EnemyLayerMask);
                    foreach (Collider col in colliders)
                    {
                        IHealth element = col.attachedRigidbody.GetComponent<IHealth>();
                        if (element != null)
                        {
                            element.SetHealthValue(0);
                        }
                    }

                    SetMaterialTint(0);

                    StopShockWaveSound();

                    _state  = EState.WaitForExplodeEffects;
                    _timer  = 0f;
                }
                else
                {
                    // The scale is the blast diameter times the curve value: with radius 20,
                    // duration 5 and the default linear curve, at 2.5 s the scale is 0.5 * 40 =
                    // 20.
                    _ExplosionCollider.transform.localScale = Vector3.one * (_blastCurve.Evaluate(_timer / _blastDuration) * _blastRadius * 2);
                    SetMaterialTint(_explosionAlphaCurve.Evaluate(_timer / _blastDuration));
                }
                break;
            case EState.WaitForExplodeEffects:
                _timer += Time.deltaTime;
                if (_timer >= _deactivateAfter)
                {
                    _state  = EState.Idle;

                    if (OnExplosionEnd != null)
                    {
                        OnExplosionEnd();
                    }
                    enabled = false;
                    gameObject.SetActive(false);
                }
                break;

            // Covers Idle, so a component that is left enabled while idle switches itself off.
            default:
                enabled = false;
                break;
        }
    }

    public void             Launch(Vector3 target)
    {
        // Moving the missile under the detached container lets it fly independently of whatever it
        // was attached to before launch.
        transform.parent        = _detachedAttachmentsContainer;
        _heightTraveled         = 0;
        // Shrinks the blast collider back from any earlier explosion before it is shown again.
        _ExplosionCollider.transform.localScale = Vector3.one * 0.1f;
        _target                 = target;
        _liftoffSpeed           = _startingLiftoffSpeed;
        _state                  = EState.Liftoff;
        enabled                 = true;

        if (onMissileLaunch != null)
        {
            onMissileLaunch.Invoke();
        }

        if (onMissileStartFlying != null)
        {
            onMissileStartFlying.Invoke();
        }

        if (_LaunchSound != null)
        {
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(_LaunchSound.name, transform.position);
        }
        PlayFlyingSound();
    }

    public void             MissileBuilt()
    {
        gameObject.SetActive(true);
        
        if (onMissileBuilt != null)
        {
            onMissileBuilt.Invoke();
        }
    }

    /// <summary>
    /// Destroys the whole missile, which also triggers OnDestroy and its material cleanup.
    /// </summary>
    public void             SelfDestructMissile()
    {
        Destroy(gameObject);
    }

    public void             RemoveAfterExplosion()
    {
        // Each call adds another subscription, so the missile is destroyed when OnExplosionEnd is
        // raised, either at the end of the explosion wait or when the descent finds nothing.
        OnExplosionEnd += SelfDestructMissile;
    }

    /// <summary>
    /// Writes the cached original colour with its alpha scaled by percentage into each material
    /// copy; an original alpha of 0.8 with percentage 0.5 gives 0.4, and 0 makes the tint fully
    /// transparent.
    /// </summary>
    private void            SetMaterialTint(float percentage)
    {
        for (int i = 0; i < _ExplosionMaterialList.Count; ++i)
        {
            Color col       = _ExplosionTintList[i];
            col.a           = col.a * percentage;
            _ExplosionMaterialList[i].SetColor(_tintID, col);
        }
    }

    /// <summary>
    /// The material copies created through .material in Init are destroyed here along with the
    /// missile.
    /// </summary>
    private void             OnDestroy()
    {
        if (_ExplosionMaterialList != null)
        {
            for (int i = 0; i < _ExplosionMaterialList.Count; ++i)
            {
                Destroy(_ExplosionMaterialList[i]);
            }
        }
    }

    private void             PlayFlyingSound()
    {
        // The null check stops a second looping flying sound from starting, for example when
        // LoadGame calls this after a restore.
        if (_FlyingAudioSource == null && _FlyingSound != null)
        {
            // The flying sound is bound to the missile's transform, while the shockwave below is
            // started at a fixed world position.
            _FlyingAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(_FlyingSound.name, transform, true);
        }
    }

    private void             StopFlyingSound()
    {
        if (_FlyingAudioSource != null)
        {
            AL.SoundManager.SoundManager.instance.StopSoundEffect(_FlyingAudioSource);
            _FlyingAudioSource = null;
        }
    }

    private void             PlayShockWaveSound()
    {
        if (_ShockWaveAudioSource == null && _ShockWaveSound != null)
        {
            _ShockWaveAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(_ShockWaveSound.name, transform.position, true);
        }
    }

    private void             StopShockWaveSound()
    {
        if (_ShockWaveAudioSource != null)
        {
            AL.SoundManager.SoundManager.instance.StopSoundEffect(_ShockWaveAudioSource);
            _ShockWaveAudioSource = null;
        }
    }

    /// <summary>
    /// Any enemy that enters a trigger on this object while it is active gets its health set to
    /// zero at once, in addition to the sphere check at the end of the blast.
    /// </summary>
    private void             OnTriggerEnter(Collider Other)
    {
        if (Other.gameObject.layer == WorldUtils.EnemyLayer)
        {
            IHealth element = Other.attachedRigidbody.GetComponent<IHealth>();
            if (element != null)
            {
                element.SetHealthValue(0);
            }
        }
    }

    #region Serialization

    public void             SaveGame(ISaveLoadContext ctx, string prefix)
    {
        // Only a flag is stored for the parent; the saved local position and rotation are relative
        // to whichever parent the missile had.
        ctx.Custom(prefix + "parent",       transform.parent == _detachedAttachmentsContainer);
        ctx.Custom(prefix + "position",     transform.localPosition);
        ctx.Custom(prefix + "rotation",     transform.localRotation);
        ctx.Custom(prefix + "state",        _state);
        ctx.Custom(prefix + "liftoffSpeed", _liftoffSpeed);
        ctx.Custom(prefix + "target",       _target);
        ctx.Custom(prefix + "timer",        _timer);
        ctx.Custom(prefix + "heightTraveled", _heightTraveled);
        ctx.Custom(prefix + "enabled",      enabled);
        ctx.Custom(prefix + "active",       gameObject.activeSelf);
        ctx.Custom(prefix + "blastSize",    _ExplosionCollider.transform.localScale);
    }

    public void             LoadGame(ISaveLoadContext ctx, string prefix)
    {
        if ((bool)ctx.Custom(prefix + "parent"))
        {
            transform.parent    = _detachedAttachmentsContainer;
        }

        // Restored after the parent so the local values are interpreted against the same parent
        // they were saved under.
        transform.localPosition = (Vector3)ctx.Custom(prefix + "position");
        transform.localRotation = (Quaternion)ctx.Custom(prefix + "rotation");
        _state                  = (EState)ctx.Custom(prefix + "state");
        _liftoffSpeed           = (float)ctx.Custom(prefix + "liftoffSpeed");
        _target                 = (Vector3)ctx.Custom(prefix + "target");
        _timer                  = (float)ctx.Custom(prefix + "timer");
        _heightTraveled         = (float)ctx.Custom(prefix + "heightTraveled");
        enabled                 = (bool)ctx.Custom(prefix + "enabled");
        // Audio sources are not saved, so the switch below restarts the looping sounds and events
        // that the restored state needs.
        gameObject.SetActive((bool)ctx.Custom(prefix + "active"));
        _ExplosionCollider.transform.localScale = (Vector3)ctx.Custom(prefix + "blastSize");

        if (gameObject.activeSelf)
        {
            switch (_state)
            {
                case EState.Liftoff:
                case EState.Descent:
                    if (onMissileStartFlying != null)
                    {
                        onMissileStartFlying.Invoke();
                    }
                    PlayFlyingSound();
                    // MissileBuilt also raises onMissileBuilt, so listeners of that event run
                    // again on every load of a flying or idle missile.
                    MissileBuilt();
                    break;
                case EState.DescentDelay:
                    if (onMissileStartFlying != null)
                    {
                        onMissileStartFlying.Invoke();
                    }
                    MissileBuilt();
                    break;
                case EState.Idle:
                case EState.ExplosionDelay:
                    MissileBuilt();
                    break;
                // The collider is reactivated because Init leaves it inactive, and it must be
                // active for the blast to keep growing and fading; WaitForExplodeEffects needs
                // nothing restored.
                case EState.Explode:
                    _ExplosionCollider.SetActive(true);
                    PlayShockWaveSound();
                    break;
            }
        }
    }

    #endregion
}
