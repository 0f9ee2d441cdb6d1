using UnityEngine;
using UnityEngine.EventSystems;

namespace Extensions.UnityEngine
{
    /// <summary>
    /// Tells a mouse click from a drag: a click is a press and release of the button during which
    /// the pointer stayed within a few pixels of where it went down (holding the right button and
    /// moving turns the camera; that is not a click). UISceneInput calls UpdateMouseButtonClick for
    /// each button at the start of its Update, and the scene input handlers then ask
    /// GetMouseButtonClick.
    /// </summary>
    public static class InputExtensions
    {
        /// <summary>
        /// The distance allowed when the caller gives none: the event system's drag threshold, as
        /// the UI uses it, or this when there is no event system.
        /// </summary>
        public const float DEFAULT_MAX_DISTANCE = 10f;

        const int BUTTON_COUNT = 7;

        static readonly Vector3[] _DownPosition = new Vector3[BUTTON_COUNT];
        static readonly float[] _MaxDistance = new float[BUTTON_COUNT];
        static readonly bool[] _Tracking = new bool[BUTTON_COUNT];
        static readonly int[] _Frame = new int[] { -1, -1, -1, -1, -1, -1, -1 };

        /// <summary>
        /// Follows the button for this frame: where it went down and how far the pointer has moved
        /// from there since. Runs once a frame per button however often it is called.
        /// </summary>
        public static void UpdateMouseButtonClick(int button)
        {
            if (button < 0 || button >= BUTTON_COUNT || _Frame[button] == Time.frameCount)
            {
                return;
            }
            _Frame[button] = Time.frameCount;

            Vector3 position = Input.mousePosition;
            if (Input.GetMouseButtonDown(button))
            {
                _Tracking[button] = true;
                _DownPosition[button] = position;
                _MaxDistance[button] = 0f;
            }
            else if (_Tracking[button])
            {
                _MaxDistance[button] = Mathf.Max(_MaxDistance[button], Vector2.Distance(_DownPosition[button], position));
                if (!Input.GetMouseButton(button) && !Input.GetMouseButtonUp(button))
                {
                    // Released on an earlier frame without anyone asking: nothing left to follow.
                    _Tracking[button] = false;
                }
            }
        }

        /// <summary>
        /// The button was released this frame after a press that moved no further than the
        /// default distance.
        /// </summary>
        public static bool GetMouseButtonClick(int button)
        {
            EventSystem eventSystem = EventSystem.current;
            return GetMouseButtonClick(button, eventSystem != null ? eventSystem.pixelDragThreshold : DEFAULT_MAX_DISTANCE);
        }

        /// <summary>
        /// The button was released this frame after a press that moved no further than maxDistance
        /// pixels.
        /// </summary>
        public static bool GetMouseButtonClick(int button, float maxDistance)
        {
            if (button < 0 || button >= BUTTON_COUNT || !Input.GetMouseButtonUp(button))
            {
                return false;
            }
            UpdateMouseButtonClick(button);
            // A press that went down before the button was followed is not known to be a click.
            return _Tracking[button] && _MaxDistance[button] <= maxDistance;
        }
    }
}
