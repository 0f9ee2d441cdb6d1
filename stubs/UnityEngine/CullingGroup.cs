// Stand-in for the Unity engine: CullingGroup. Each time its target camera renders (Camera.Render), the
// spheres are tested against the camera's view and onStateChanged is raised for each sphere whose visibility
// changed, as Unity does during culling. Distance bands are not kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CullingGroupEvent
    {
        int _index;
        bool _isVisible;
        bool _wasVisible;

        internal CullingGroupEvent(int index, bool isVisible, bool wasVisible)
        {
            _index = index;
            _isVisible = isVisible;
            _wasVisible = wasVisible;
        }

        public int index { get { return _index; } }
        public bool isVisible { get { return _isVisible; } }
        public bool wasVisible { get { return _wasVisible; } }
        public bool hasBecomeVisible { get { return _isVisible && !_wasVisible; } }
        public bool hasBecomeInvisible { get { return !_isVisible && _wasVisible; } }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> live = new List<CullingGroup>();

        BoundingSphere[] _spheres = new BoundingSphere[0];
        int _count;
        bool[] _visible = new bool[0];
        bool _enabled = true;
        Camera _targetCamera;
        StateChanged _onStateChanged;

        public CullingGroup()
        {
            lock (live)
                live.Add(this);
        }

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public Camera targetCamera { get { return _targetCamera; } set { _targetCamera = value; } }
        public StateChanged onStateChanged { get { return _onStateChanged; } set { _onStateChanged = value; } }

        public void Dispose()
        {
            lock (live)
                live.Remove(this);
            _spheres = new BoundingSphere[0];
            _count = 0;
            _onStateChanged = null;
        }

        /// <summary>The array is kept, not copied: later changes to its spheres are seen, as in Unity.</summary>
        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            _spheres = array ?? new BoundingSphere[0];
            _count = _spheres.Length;
            Array.Resize(ref _visible, _spheres.Length);
        }

        public void SetBoundingSphereCount(int count) { _count = Mathf.Clamp(count, 0, _spheres.Length); }

        /// <summary>Visibility as of the target camera's last render (false before the first).</summary>
        public bool IsVisible(int index) { return index < _visible.Length && _visible[index]; }

        internal static void UpdateGroupsOf(Camera camera)
        {
            CullingGroup[] groups;
            lock (live)
                groups = live.ToArray();
            foreach (CullingGroup group in groups)
            {
                if (group._enabled && group._targetCamera == camera)
                    group.Cull(camera);
            }
        }

        void Cull(Camera camera)
        {
            for (int i = 0; i < _count; i++)
            {
                bool was = _visible[i];
                bool now = camera.SphereInView(_spheres[i].position, _spheres[i].radius);
                _visible[i] = now;
                if (now != was && _onStateChanged != null)
                    _onStateChanged(new CullingGroupEvent(i, now, was));
            }
            for (int i = _count; i < _visible.Length; i++)
                _visible[i] = false;
        }
    }
}
