using System;
using System.Collections.Generic;
using Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// Places the relics of the map and counts the ones the player collects. A new game puts one relic
/// at each spawn point; a loaded game gets its relics back from the save, made through
/// GetLoadingInstance. GameLogic finds it among its children and calls Init.
/// </summary>
public class ArtifactManager : MonoBehaviour, ISaveLoad
{
    [Tooltip("Relic prefab; it must hold an ArtifactController.")]
    [SerializeField]
    private GameObject _artifactPrefab;

    [Tooltip("Where the relics of a new game are placed, one relic a point.")]
    [SerializeField]
    private Transform[] _spawnPoints = new Transform[0];

    [Tooltip("Type of the relic at the spawn point of the same index; the prefab's own type when missing or empty.")]
    [SerializeField]
    private string[] _artifactTypes = new string[0];

    [Tooltip("Icon of the message posted when a relic is collected.")]
    [SerializeField]
    private Sprite _collectedMessageIcon;

    private List<ArtifactController> _artifacts = new List<ArtifactController>();
    private int _collectedCount;

    /// <summary>
    /// Raised for each relic the player collects, after CollectedCount counts it.
    /// </summary>
    public event Action<ArtifactController> OnArtifactCollected;

    public int CollectedCount { get { return _collectedCount; } }

    /// <summary>
    /// A loading game leaves the relics to the save.
    /// </summary>
    public void Init(bool gameLoading)
    {
        if (gameLoading)
        {
            return;
        }

        _collectedCount = 0;
        _artifacts.Clear();
        if (_artifactPrefab == null || _spawnPoints == null)
        {
            return;
        }

        for (int i = 0; i < _spawnPoints.Length; i++)
        {
            Transform spawnPoint = _spawnPoints[i];
            if (spawnPoint == null)
            {
                continue;
            }
            string type = _artifactTypes != null && i < _artifactTypes.Length && !string.IsNullOrEmpty(_artifactTypes[i]) ? _artifactTypes[i] : null;
            ArtifactController artifact = CreateArtifact(type);
            artifact.transform.position = spawnPoint.position;
            artifact.transform.rotation = spawnPoint.rotation;
            artifact.gameObject.SetActive(true);
            _artifacts.Add(artifact);
        }
    }

    /// <summary>
    /// Makes an inactive relic under this manager.
    /// </summary>
    private ArtifactController CreateArtifact(string type)
    {
        GameObject instance = _artifactPrefab.InstantiateInactiveWithSameName();
        instance.transform.SetParent(transform, false);
        ArtifactController artifact = instance.GetComponent<ArtifactController>();
        if (artifact == null)
        {
            artifact = instance.AddComponent<ArtifactController>();
        }
        artifact.Init(this, type);
        return artifact;
    }

    /// <summary>
    /// Called by a relic when the player collects it.
    /// </summary>
    public void ArtifactCollected(ArtifactController artifact)
    {
        _artifacts.Remove(artifact);
        _collectedCount++;

        if (MessageManager.instanceExists)
        {
            string header = I2.Loc.ScriptLocalization.Get("Alerts/RelicFoundHeader");
            string body = I2.Loc.ScriptLocalization.Get("Alerts/RelicFoundBody").Replace("{[RELIC]}", I2.Loc.ScriptLocalization.Get("Artifacts/" + artifact.Type));
            MessageManager.instance.AddMessage(header, body, _collectedMessageIcon);
        }

        if (OnArtifactCollected != null)
        {
            OnArtifactCollected(artifact);
        }
    }

    #region Save / Load

    public void SaveGame(ISaveLoadContext ctx)
    {
        _artifacts.RemoveAll(x => x == null || x.collected);
        ctx.Custom("_collectedCount", _collectedCount);
        ctx.Custom("_artifacts", _artifacts);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _collectedCount = (int)ctx.Custom("_collectedCount");
        _artifacts = (List<ArtifactController>)ctx.Custom("_artifacts", _artifacts);
        if (_artifacts == null)
        {
            _artifacts = new List<ArtifactController>();
        }
    }

    /// <summary>
    /// Makes the relic that a saved ArtifactController is loaded into; the save then restores its
    /// type, place and state.
    /// </summary>
    public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
    {
        if (_artifactPrefab == null)
        {
            return null;
        }
        return CreateArtifact(null).gameObject;
    }

    #endregion
}
