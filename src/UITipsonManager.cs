/*
 * Drives an animated helper through Animator triggers and bools named after the ETipsonAction
 * values. Init builds the hash table and, for a new game, starts a coroutine that fires Bored once
 * _boredTime seconds of play pass without another action. FireAction is ignored when disabled,
 * during wartime for anything but Scared and Portal, and outside wartime while a clip plays.
 * Animator events on the idle and bored states clear and set the playing flag. Only the wartime
 * flag is saved, and after loading the coroutine and animator state restart unless the helper is
 * disabled.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class UITipsonManager : MonoBehaviour, ISaveLoad {
    public enum ETipsonAction {
        Bored,
        Happy,
        Angry,
        Wartime,
        Scared,
        Portal,
        WaveLeft,
        WaveUpLeft,
        WaveRight,
        WaveUpRight
    }

    [SerializeField]
    [Tooltip("How long in seconds does the tipson have to be in idle state before switching to bored state.")]
    int _boredTime = 60;

    int _cancelActionHash = Animator.StringToHash("CancelAction");
    int _wartimeClipHash = Animator.StringToHash("Wartime_on");
    int _idleClipHash = Animator.StringToHash("Idle_on");

    bool _disableTipson;
    public bool DisableTipson {
        get { return _disableTipson; }
    }

    int[] _HashArray;

    Animator _Animator;
    bool _isInitialized;

    double _lastActionTime;
    GameLogic _GameLogic;
    bool _isWartime;
    bool _anyClipPlaying;

    public void Init(bool gameLoading, GameLogic Logic) {
        if (_isInitialized) {
            return;
        }
        _isInitialized = true;

        _GameLogic = Logic;
        _Animator = GetComponent<Animator>();
        _HashArray = new int[System.Enum.GetValues(typeof(ETipsonAction)).Length];
        for (int i = 0; i < _HashArray.Length; i++) {
            // Each trigger or bool name must match the member name. Index i matches the member
            // value because the ten values run from 0 to 9 with no gaps.
            _HashArray[i] = Animator.StringToHash(((ETipsonAction)i).ToString());
        }

        if (!gameLoading) {
            // When a game is loading, the timing starts in OnLoadFinished instead.
            _lastActionTime = _GameLogic.playTime;
            StartCoroutine(SwitchToBored());
        }

        SetDisableTipson(Logic.Profile.disableTipson);
    }

    public void FireAction(ETipsonAction Action) {
        if (!_isInitialized || (_isWartime && Action != ETipsonAction.Scared && Action != ETipsonAction.Portal) || _disableTipson) {
            return;
        }

        if (!_isWartime && _anyClipPlaying) {
            return;
        }

        // Wartime is a bool set only by SetWartime, never fired as a trigger.
        if (Action == ETipsonAction.Wartime) {
            return;
        }

        _lastActionTime = _GameLogic.playTime;
        _Animator.SetTrigger(_HashArray[(int)Action]);

        // CancelAction is set right after the action trigger. The playing flag is raised at once
        // rather than waiting for OnIdleExit.
        _Animator.SetTrigger(_cancelActionHash);
        _anyClipPlaying = true;
    }

    public void SetWartime(bool isWartime) {
        if (!_isInitialized) {
            return;
        }

        _isWartime = isWartime;
        if (!_disableTipson) {
            _lastActionTime = _GameLogic.playTime;
            _Animator.SetTrigger(_cancelActionHash);
            _Animator.SetBool(_HashArray[(int)ETipsonAction.Wartime], _isWartime);
        }
    }

    public void SetDisableTipson(bool disableTipson) {
        if (_disableTipson != disableTipson) {
            _disableTipson = disableTipson;

            if (_disableTipson) {
                // Disabling stops the bored coroutine and hides the object. Enabling restarts the
                // timing and snaps the animator to idle or wartime. Either way the setting is
                // written to the profile and saved.
                StopAllCoroutines();
                gameObject.SetActive(false);
            } else {
                gameObject.SetActive(true);
                _lastActionTime = _GameLogic.playTime;
                StartCoroutine(SwitchToBored());
                ResetAnimation();
            }

            _GameLogic.Profile.disableTipson = _disableTipson;
            _GameLogic.Profile.Save();
        }
    }

    IEnumerator SwitchToBored() {
        // The first wait covers what remains of the bored interval. For example, a last action at
        // 100 s of play with bored time 60 and play time now 130 waits 30 s. After that the check
        // runs every _boredTime real seconds, so Bored can fire up to almost one interval late.
        yield return new WaitForSecondsRealtime((float)(_lastActionTime + _boredTime - _GameLogic.playTime));

        while (true) {
            if (!_isWartime && _lastActionTime + _boredTime <= _GameLogic.playTime) {
                FireAction(ETipsonAction.Bored);
            }

            yield return new WaitForSecondsRealtime(_boredTime);
        }
    }

    void ResetAnimation() {
        // All bools are cleared first, then wartime is restored if it is active. Update(0) applies
        // the jump in the same frame.
        for (int i = 0; i < _HashArray.Length; i++) {
            _Animator.SetBool(_HashArray[i], false);
        }
        if (_isWartime) {
            _Animator.SetBool(_HashArray[(int)ETipsonAction.Wartime], true);
            _Animator.Play(_wartimeClipHash);
        } else {
            _Animator.Play(_idleClipHash);
        }

        _Animator.Update(0.0f);
    }

    //Called by animator
    void OnIdleEnter() {
        // Idle and bored count as not playing, so FireAction may start a new clip from these
        // states.
        _anyClipPlaying = false;
    }

    //Called by animator
    void OnIdleExit() {
        _anyClipPlaying = true;
    }

    //Called by animator
    void OnBoredEnter() {
        _anyClipPlaying = false;
    }

    //Called by animator
    void OnBoredExit() {
        _anyClipPlaying = true;
    }

    //Called by ISaveLoad
    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom<bool>("_isWartime", _isWartime);
    }

    //Called by ISaveLoad
    public void LoadGame(ISaveLoadContext ctx) {
        // Only the wartime flag is read back here, and OnLoadFinished brings the animator in line
        // with it.
        _isWartime = (bool)ctx.Custom("_isWartime");
    }

    //Called by ISaveLoad
    public void OnLoadFinished() {
        if (!_disableTipson) {
            _lastActionTime = _GameLogic.playTime;
            StartCoroutine(SwitchToBored());
            ResetAnimation();
        } else {
            gameObject.SetActive(false);
        }
    }
}
