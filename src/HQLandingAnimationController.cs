/*
 * Runs the HQ drop-in sequence. StartHQLanding attaches the RTS camera and the HQ to animated
 * joints, locks camera input, widens the far clip plane and enables the component so that Update
 * steps a three-state machine. AnimationLanding waits until the "Landing" clip is nearly over.
 * CameraTransition smooth-damps the camera from its joint pose back to its container pose.
 * AnimationEnd waits for the "End" state, then raises OnHQLanded and destroys this object.
 * SkipHQLanding, which cancel input also triggers, runs the remaining steps in the same order.
 * EndHQLanding returns the HQ to its original parent, and EndCameraTransition gives back the
 * camera lock.
 */
using System;
using UnityEngine;

public class HQLandingAnimationController : MonoBehaviour
{
    private enum State
    {
        AnimationLanding,
        CameraTransition,
        AnimationEnd
    }

    private const string ANIM_STATE_LANDING_NAME = "Landing";
    private const string ANIM_STATE_END_NAME = "End";

    [SerializeField]
    private float _hqVerticalOffset = 10.0f;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Transform _cameraJoint;
    [SerializeField]
    private Transform _hqJoint;
    [SerializeField]
    private float _cameraFarClipPlane = 2000.0f;
    [SerializeField]
    private float _cameraTransitionTimeOffset = 0.0f;
    [SerializeField]
    private float _cameraTransitionSmoothTimeStart = 1.0f;
    [SerializeField]
    private float _cameraTransitionSmoothTimeEnd = 0.25f;

    private HQController _hq;
    private Transform _hqParent;
    private RtsCamera _rtsCamera;
    private float _savedCameraFarClipPlane;
    private Vector3 _rtsCameraStartPosition;
    private Quaternion _rtsCameraStartRotation;
    private Vector3 _rtsCameraEndPosition;
    private Quaternion _rtsCameraEndRotation;
    private float _rtsCameraTransitionT;
    private float _rtsCameraTransitionVelocity;
    /// <summary>
    /// Looping entering-atmosphere sound, stopped when the camera transition starts or on skip.
    /// </summary>
    private AudioSource _atmosphereEnterSound;

    private State _state;
    /// <summary>
    /// Ensures that EndHQLanding releases the HQ exactly once, whichever state detects the End clip
    /// first.
    /// </summary>
    private bool _animationEnded;

    public event Action<HQLandingAnimationController, HQController> OnHQLanded;

    #region MonoBehaviour Methods

    private void Awake()
    {
        // The animator and Update stay off until StartHQLanding has placed the camera and the HQ.
        if (_animator != null)
        {
            _animator.enabled = false;
        }

        // Joints that were not assigned fall back to this object's own transform.
        if (_cameraJoint == null)
        {
            _cameraJoint = transform;
        }
        if (_hqJoint == null)
        {
            _hqJoint = transform;
        }

        this.enabled = false;
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Frames with zero or negative deltaTime, such as with a time scale of 0, advance nothing.
        if (Time.deltaTime <= 0.0f)
        {
            return;
        }

        switch (_state)
        {
            case State.AnimationLanding:
                {
                    AnimatorStateInfo animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(0);

                    // If the animator has already left "Landing", the transition starts at once.
                    if (animatorStateInfo.IsName(ANIM_STATE_LANDING_NAME))
                    {
                        // Seconds left = (1 - normalizedTime) * length; normalizedTime 0.75 on a 4
                        // s clip leaves 1 s.
                        float remainingAnimLength = (1.0f - animatorStateInfo.normalizedTime) * animatorStateInfo.length;
                        if (remainingAnimLength + _cameraTransitionTimeOffset <= 0.0f)
                        {
                            StartCameraTransition();
                            _state = State.CameraTransition;
                        }
                    }
                    else
                    {
                        StartCameraTransition();
                        _state = State.CameraTransition;
                    }
                }
                break;

            case State.CameraTransition:
                {
                    // The End state may be reached while the camera is still moving; the HQ is
                    // released then, independently of the camera.
                    if (!_animationEnded)
                    {
                        AnimatorStateInfo animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(0);

                        if (animatorStateInfo.IsName(ANIM_STATE_END_NAME))
                        {
                            _animationEnded = true;
                            EndHQLanding();
                        }
                    }

                    float prevRtsCameraTransitionT = _rtsCameraTransitionT;
                    // SmoothDamp only approaches 1, so the transition finishes at 0.9999, or
                    // earlier if progress did not change this frame.
                    _rtsCameraTransitionT = Mathf.SmoothDamp(_rtsCameraTransitionT, 1.0f, ref _rtsCameraTransitionVelocity, Mathf.Lerp(_cameraTransitionSmoothTimeStart, _cameraTransitionSmoothTimeEnd, _rtsCameraTransitionT));
                    if (_rtsCameraTransitionT < 0.9999f && prevRtsCameraTransitionT != _rtsCameraTransitionT)
                    {
                        _rtsCamera.transform.position = Vector3.Lerp(_rtsCameraStartPosition, _rtsCameraEndPosition, _rtsCameraTransitionT);
                        _rtsCamera.transform.rotation = Quaternion.Lerp(_rtsCameraStartRotation, _rtsCameraEndRotation, _rtsCameraTransitionT);
                    }
                    else
                    {
                        EndCameraTransition();
                        _state = State.AnimationEnd;
                    }
                }
                break;

            case State.AnimationEnd:

                if (!_animationEnded)
                {
                    AnimatorStateInfo animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(0);

                    if (animatorStateInfo.IsName(ANIM_STATE_END_NAME))
                    {
                        _animationEnded = true;
                        EndHQLanding();
                    }
                }

                // The event fires and the object is destroyed only once the camera has finished
                // and the HQ has been released.
                if (_animationEnded)
                {
                    if (OnHQLanded != null)
                    {
                        OnHQLanded(this, _hq);
                    }

                    this.enabled = false;

                    Destroy(gameObject);
                }

                break;
        }

        // Input is read even on the frame the sequence finishes; SkipHQLanding then returns early
        // because enabled has just been set to false.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB") || Input.GetKeyUp(KeyCode.Space))
        {
            SkipHQLanding();
        }
    }

    #endregion

    #region Methods

    public void StartHQLanding(Vector3 targetPosition, RtsCamera rtsCamera, HQController hq)
    {
        transform.position = targetPosition + Vector3.up * _hqVerticalOffset;

        // make sure we lock input if it was not done yet (external script may not lock yet)
        _rtsCamera = rtsCamera;
        // This counter increment is paired with the single decrement in EndCameraTransition, which
        // each run reaches once before the state becomes AnimationEnd.
        _rtsCamera.cameraLockAll++;
        _rtsCamera.ignoreInput = true;

        // Passing false for worldPositionStays, together with the zeroed local pose, puts the
        // camera exactly on the joint.
        _rtsCamera.transform.SetParent(_cameraJoint, false);
        _rtsCamera.transform.localPosition = Vector3.zero;
        _rtsCamera.transform.localRotation = Quaternion.identity;

        Camera cameraComponent = _rtsCamera.GetComponent<Camera>();
        _savedCameraFarClipPlane = cameraComponent.farClipPlane;
        cameraComponent.farClipPlane = _cameraFarClipPlane;

        _hq = hq;
        // The original parent is kept so that EndHQLanding can reattach the HQ to it.
        _hqParent = hq.transform.parent;
        hq.StartHQLandingAnimation();

        hq.transform.SetParent(_hqJoint, false);
        hq.transform.localPosition = Vector3.down * _hqVerticalOffset;
        hq.transform.localRotation = Quaternion.identity;

        _animator.enabled = true;

        _state = State.AnimationLanding;
        _animationEnded = false;
        this.enabled = true;

        // The guard keeps a second call from starting a second sound while one is still held.
        if (_atmosphereEnterSound == null)
        {
            _atmosphereEnterSound = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(((HQSettings)hq.settings).enteringAtmosphereSound, hq.transform, true);
        }
    }

    public void SkipHQLanding()
    {
        if (this.enabled)
        {
            // The checks fall through in state order, so a skip from AnimationLanding runs both
            // camera steps in this one call.
            if (_state == State.AnimationLanding)
            {
                StartCameraTransition();
                _state = State.CameraTransition;
            }

            if (_state == State.CameraTransition)
            {
                EndCameraTransition();
                _state = State.AnimationEnd;
            }

            if (!_animationEnded)
            {
                _animationEnded = true;

                // The animation did not finish, so the HQ is snapped to its final pose below this
                // object before it is released.
                _hq.transform.position = transform.position + Vector3.down * _hqVerticalOffset;
                _hq.transform.rotation = transform.rotation;
                EndHQLanding();
            }

            if (OnHQLanded != null)
            {
                OnHQLanded(this, _hq);
            }

            this.enabled = false;

            // Unity defers Destroy to the end of the frame, so the sound cleanup below still runs.
            Destroy(gameObject);

            if (_atmosphereEnterSound != null)
            {
                AL.SoundManager.SoundManager.instance.StopSoundEffect(_atmosphereEnterSound);
                _atmosphereEnterSound = null;
            }
        }
    }

    private void StartCameraTransition()
    {
        // Aims the RTS camera at the terrain point below the landing spot before the container
        // pose is read as the end of the transition.
        _rtsCamera.SetPointOfInterestPosition(GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, transform.position));

        // SetParent keeps the world pose by default, so the blend starts exactly where the joint
        // left the camera.
        _rtsCamera.transform.SetParent(_rtsCamera.CameraContainer.transform);
        _rtsCameraStartPosition = _rtsCamera.transform.position;
        _rtsCameraStartRotation = _rtsCamera.transform.rotation;

        _rtsCameraEndPosition = _rtsCamera.CameraContainer.transform.position;
        _rtsCameraEndRotation = _rtsCamera.CameraContainer.transform.rotation;

        _rtsCameraTransitionT = 0.0f;
        _rtsCameraTransitionVelocity = 0.0f;

        if (_atmosphereEnterSound != null)
        {
            AL.SoundManager.SoundManager.instance.StopSoundEffect(_atmosphereEnterSound);
            _atmosphereEnterSound = null;
        }
    }

    private void EndCameraTransition()
    {
        // A zero local pose under the container equals the end pose that was captured in
        // StartCameraTransition.
        _rtsCamera.transform.localPosition = Vector3.zero;
        _rtsCamera.transform.localRotation = Quaternion.identity;

        _rtsCamera.cameraLockAll--;
        _rtsCamera.ignoreInput = false;

        Camera cameraComponent = _rtsCamera.GetComponent<Camera>();
        cameraComponent.farClipPlane = _savedCameraFarClipPlane;
    }

    private void EndHQLanding()
    {
        _hq.transform.SetParent(_hqParent);
        _hq.EndHQLandingAnimation();
    }

    #endregion
}
