/*
 * Loops a hover cue: the element drifts from its starting anchored position by _endPositionOffset
 * over _animationDuration, fading in at the start and out at the end of each cycle, then jumps
 * back. Awake records the start position and OnEnable restarts the cycle from it.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class WrapAroundHoverAnimator : MonoBehaviour
{
    [SerializeField] Vector2 _endPositionOffset = new Vector2(5, 0.0f);
    [SerializeField] float _animationDuration = 2.0f;
    [SerializeField] float _fadeDuration = 0.2f;

    CanvasGroup _Group;
    Vector2 startPos;
    float _timer;

    private void Awake()
    {
        _Group = gameObject.GetComponent<CanvasGroup>();
        // Captured once; Unity runs Awake before the first OnEnable, so the reset there can use
        // it.
        startPos = ((RectTransform) transform).anchoredPosition;
    }

    void OnEnable()
    {
        _timer = 0f;
        ((RectTransform) transform).anchoredPosition = startPos;
        _Group.alpha = 0f;
    }

    void Update()
    {
        _timer += Time.deltaTime;
        // Wraps to the start of the cycle, which makes the position jump back to startPos.
        if(_timer > _animationDuration) { _timer = 0f; }

        // With duration 2 and fade 0.2, alpha rises over 0–0.2 s, holds at 1, and at 1.9 s is (2 −
        // 1.9) / 0.2 = 0.5.
        if (_timer < _fadeDuration) { _Group.alpha = _timer/_fadeDuration; }
        else if (_timer > _animationDuration - _fadeDuration) { _Group.alpha = (_animationDuration - _timer) / _fadeDuration;}
        else { _Group.alpha = 1f; }

        ((RectTransform) transform).anchoredPosition = startPos + (_endPositionOffset * _timer / _animationDuration);
    }
}
