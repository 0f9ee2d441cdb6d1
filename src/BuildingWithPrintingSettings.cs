/*
 * Extends building settings with the structures a building can print, the sounds for starting,
 * running and queueing prints, and the effects and offsets used to draw a rally point line. During
 * initialization the base class runs first. Then each listed structure reference is swapped for
 * whatever Resolve returns from the prefab-to-instance map.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingWithPrintingSettings : BuildingSettings
{
    [SerializeField]
    [Header("Printing")]
    private List<StructureSettings> _availableStructures;

    [SerializeField]
    [Header("Printing Sounds")]
    private AudioClip _startPrintingSound;
    [SerializeField]
    private AudioClip _printingSound;
    [SerializeField]
    private AudioClip _addToQueueSound;

    [Header("Effects")]
    [SerializeField]
    private Effect _rallyPointEffect;
    [SerializeField]
    private LineRenderer _rallyPointLine;
    [SerializeField]
    private Effect _assigningRallyPointEffect;
    [SerializeField]
    private Vector3 _rallyLineStartOffset = Vector3.zero;
    [SerializeField]
    private Vector3 _rallyLineEndOffset = Vector3.zero;
    /// <summary>
    /// Defaults to 50 and is exposed unchanged through distanceFromBuildingWhenLineIsDrown; no
    /// clamping is applied.
    /// </summary>
    [SerializeField]
    private float _distanceFromBuildingWhenLineIsDrown = 50;

    public IEnumerable<StructureSettings> availableStructures { get{ return _availableStructures; } }

    public string startPrintingSound
    {
        get { return _startPrintingSound != null ? _startPrintingSound.name : null; }
    }

    public string printingSound
    {
        get { return _printingSound != null ? _printingSound.name : null; }
    }

    public string addToQueueSound
    {
        get { return _addToQueueSound != null ? _addToQueueSound.name : null; }
    }

    public Effect rallyPointEffect
    {
        get { return _rallyPointEffect; }
    }

    public LineRenderer rallyPointLine { get { return _rallyPointLine; } }
    public Vector3 rallyLineStartOffset { get { return _rallyLineStartOffset; } }
    public Vector3 rallyLineEndOffset { get { return _rallyLineEndOffset; } }

    public float distanceFromBuildingWhenLineIsDrown { get { return _distanceFromBuildingWhenLineIsDrown; } }

    public Effect assigningRallyPointEffect { get { return _assigningRallyPointEffect; } }

    /// <summary>
    /// Runs the base initialization first. It then rebuilds _availableStructures as a new list in
    /// the same order, mapping each entry through Resolve with prefabToInstanceDict in place of the
    /// serialized reference.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);

        _availableStructures = _availableStructures.Select(structureSettings => this.Resolve(prefabToInstanceDict, structureSettings)).ToList();
    }
}
