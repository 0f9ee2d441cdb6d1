using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The aiming joints of one model (a tower), driven together: they all aim at the same target,
/// share a turning speed ratio, and the group is locked on the target while it aims and every joint
/// is locked. A model without joints locks as soon as it aims.
/// </summary>
public class JointsGroup
{
    private readonly JointAimTargetBase[] _joints;

    private bool _isAiming;
    private bool _isTargetLocked;
    private bool _changingJoints;

    /// <summary>
    /// Raised on each change of the group's lock on its target.
    /// </summary>
    public event Action<bool> isTargetLockedChanged;

    /// <summary>
    /// Collects the joints under root, inactive ones included.
    /// </summary>
    public JointsGroup(GameObject root)
    {
        _joints = root != null ? root.GetComponentsInChildren<JointAimTargetBase>(true) : new JointAimTargetBase[0];
        foreach (var joint in _joints)
        {
            joint.isTargetLockedChanged += Joint_isTargetLockedChanged;
        }
    }

    /// <summary>
    /// Elevation the joints add above the line to the target for an arcing shot, in degrees: the
    /// offset of the first joint that has one, 0 when the model aims straight.
    /// </summary>
    public float verticalAngleOffset
    {
        get
        {
            foreach (var joint in _joints)
            {
                var offset = joint.verticalAngleOffset;
                if (offset != 0f)
                {
                    return offset;
                }
            }
            return 0f;
        }
    }

    /// <summary>
    /// Horizontal distance at which the joints' arc offset is full (the attack range).
    /// </summary>
    public float maxVerticalAngleOffsetDistance
    {
        set
        {
            foreach (var joint in _joints)
            {
                joint.maxVerticalAngleOffsetDistance = value;
            }
        }
    }

    public void StartAim(ITargetable target)
    {
        _isAiming = true;
        _changingJoints = true;
        try
        {
            foreach (var joint in _joints)
            {
                joint.StartAim(target);
            }
        }
        finally
        {
            _changingJoints = false;
        }
        RefreshTargetLocked(true);
    }

    public void StopAim()
    {
        _isAiming = false;
        _changingJoints = true;
        try
        {
            foreach (var joint in _joints)
            {
                joint.StopAim();
            }
        }
        finally
        {
            _changingJoints = false;
        }
        RefreshTargetLocked(true);
    }

    /// <summary>
    /// The joints take their angles back from their transforms (after the animator posed them).
    /// </summary>
    public void RefreshRotations()
    {
        foreach (var joint in _joints)
        {
            joint.RefreshRotation();
        }
    }

    /// <summary>
    /// Turning speed as a ratio of each joint's own speed (slower while a beam is attached).
    /// </summary>
    public void SetAngularSpeedFromRatio(float ratio)
    {
        foreach (var joint in _joints)
        {
            joint.SetAngularSpeedRatio(ratio);
        }
    }

    public void ResetAngularSpeed()
    {
        foreach (var joint in _joints)
        {
            joint.ResetAngularSpeed();
        }
    }

    /// <summary>
    /// After a load: the joints put their saved pose back, and the group aims when its joints do.
    /// </summary>
    public void OnLoadFinished()
    {
        bool anyAiming = false;
        foreach (var joint in _joints)
        {
            joint.OnLoadFinished();
            anyAiming |= joint.isAiming;
        }
        if (_joints.Length > 0)
        {
            _isAiming = anyAiming;
        }
    }

    /// <summary>
    /// Works out the lock from the joints' current pose without raising isTargetLockedChanged: the
    /// owner's loaded state already matches it.
    /// </summary>
    public void InitTargetLocked()
    {
        foreach (var joint in _joints)
        {
            joint.InitTargetLocked();
        }
        RefreshTargetLocked(false);
    }

    private void Joint_isTargetLockedChanged(JointAimTargetBase joint, bool jointLocked)
    {
        if (!_changingJoints)
        {
            RefreshTargetLocked(true);
        }
    }

    private void RefreshTargetLocked(bool raiseEvent)
    {
        bool locked = _isAiming;
        if (locked)
        {
            foreach (var joint in _joints)
            {
                if (!joint.isTargetLocked)
                {
                    locked = false;
                    break;
                }
            }
        }

        if (locked != _isTargetLocked)
        {
            _isTargetLocked = locked;
            if (raiseEvent && isTargetLockedChanged != null)
            {
                isTargetLockedChanged(locked);
            }
        }
    }
}
