/*
 * Holds one unit's link to a pooled health bar. Init stores the manager, pool and callbacks.
 * RefreshDisplay then takes a bar from the manager while shouldDisplay returns true, and gives it
 * back when it returns false. The bar's ratio is filled from healthRatio when the bar is taken;
 * after that, callers set it through the ratio property.
 */
using Extensions.UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Because this is a struct, the handle that RefreshDisplay stores lives only in the copy it was
/// called on, so calls must go through the owning field and not a copy.
/// </summary>
[Serializable]
public struct UnitHealthBar {

    [SerializeField]
    private Transform _healthBarTarget;

    private bool _moving;
    private Func<bool> _shouldDisplay;
    private Func<float> _healthRatio;
    private Pool _pool;
    private HealthBarManager _healthBarManager;
    private HealthBarManager.IHealthBarData _healthBarData;

    public Transform healthBarTarget {
        get {
            return _healthBarTarget;
        }
        set {
            // The target is fixed while a bar is held, because the manager read it at Add.
            if (_healthBarData == null) {
                _healthBarTarget = value;
            }
        }
    }
    public float ratio {
        get {
            // Reads 0 when no bar is shown.
            return _healthBarData != null && _healthBarData.healthBar != null ? _healthBarData.healthBar.ratio : 0.0f;
        }
        set {
            if (_healthBarData != null && _healthBarData.healthBar != null) {
                _healthBarData.healthBar.ratio = value;
            }
        }
    }
    public bool moving {
        get {
            return _moving;
        }
        set {
            _moving = value;
            // The flag is cached so a bar taken later by RefreshDisplay starts in the same mode.
            if (_healthBarData != null) {
                _healthBarData.moving = value;
            }
        }
    }

    public void Init(HealthBarManager healthBarManager, IUnit unit, Pool pool, Func<bool> shouldDisplay, Func<float> healthRatio) {
        _healthBarManager = healthBarManager;
        _pool = pool;
        _shouldDisplay = shouldDisplay;
        _healthRatio = healthRatio;
        //This should stay so the health bar displays without having to be updated every frame (so we can disable the game object for unimportant units)
        _moving = true;

        if (_healthBarTarget == null) {
            // With no target set, a child whose name matches the regex is used; otherwise the
            // unit's own transform is used.
            _healthBarTarget = unit.gameObject.transform.FindInChildren(new Regex("[Hh]ealth.*[Bb]ar"));
            if (_healthBarTarget == null) {
                _healthBarTarget = unit.gameObject.transform;
            }
        }

        RefreshDisplay();
    }

    public void RefreshDisplay() {
        if (_healthBarData == null) {
            // A bar is taken only when every input is present and shouldDisplay agrees. Before
            // Init, _pool is null, so _shouldDisplay is never called.
            if (_healthBarTarget != null && _pool != null && _shouldDisplay() && _healthBarManager != null) {
                _healthBarData = _healthBarManager.Add(_pool, _healthBarTarget);
                _healthBarData.healthBar.ratio = _healthRatio();
                _healthBarData.moving = moving;
            }
        } else {
            // Once a bar is held, a false shouldDisplay returns it to the pool and clears the
            // handle, so a later refresh can take a new one.
            if (!_shouldDisplay() && _healthBarManager != null) {
                _healthBarManager.Remove(_pool, _healthBarData);
                _healthBarData = null;
            }
        }
    }
    public void UpdatePositionAndRotation() {
        if(_healthBarData != null) {
            _healthBarData.UpdatePositionAndRotation();
        }
    }
}
