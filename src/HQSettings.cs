/*
 * Adds an attack drone reference and two mothership sound names to the printing building settings,
 * and resolves the drone through the prefab-to-instance map once all base initialization has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class HQSettings : BuildingWithPrintingSettings
{
    [Header("Attacking")]
    [SerializeField]
    private DroneSettings _attackDrone;

    [Header("Mothership Sounds")]
    [SerializeField]
    private AudioClip _powerUpSound;
    [SerializeField]
    private AudioClip _enteringAtmosphereSound;

    public DroneSettings attackDrone { get { return _attackDrone; } }

    public string powerUpSound
    {
        get { return _powerUpSound != null ? _powerUpSound.name : null; }
    }

    public string enteringAtmosphereSound
    {
        get { return _enteringAtmosphereSound != null ? _enteringAtmosphereSound.name : null; }
    }

    /// <summary>
    /// Runs the base first, so the printable structures are resolved before the drone reference is
    /// replaced.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);

        _attackDrone = this.Resolve(prefabToInstanceDict, _attackDrone);
    }
}
