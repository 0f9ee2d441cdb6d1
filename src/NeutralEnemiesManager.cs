/*
 * Creates and drives the neutral enemy zones found among this object's children. InitZones hands
 * each zone the enemy prefab and the model list, and Update calls each zone's InternalUpdate every
 * frame unless a save or load is running. On a new game zones are set up in Init; after loading,
 * OnLoadFinished does it.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeutralEnemiesManager : MonoBehaviour
{
    [System.Serializable]
    public class NeutralEnemyModel
    {
        public GameObject Model;
        public float speed;
    }

    [SerializeField]
    private NeutralEnemyController _NeutralEnemy;
    [SerializeField]
    private NeutralEnemyModel[] _NeutralEnemyModelArray;

    private List<NeutralEnemyZone> _ZoneList = new List<NeutralEnemyZone>();

    public void Init(bool gameLoading)
    {
        if (!gameLoading)
        {
            InitZones();
        }
    }

    public void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        for (int i = 0; i < _ZoneList.Count; i++)
        {
            _ZoneList[i].InternalUpdate();
        }
    }

    public void RemoveZone(NeutralEnemyZone Zone)
    {
        _ZoneList.Remove(Zone);
    }

    private void InitZones()
    {
        // Random starting model, passed by ref so each zone continues the model cycle where the
        // previous zone stopped.
        int ModelIndex = Random.Range(0, _NeutralEnemyModelArray.Length);
        for (int i = 0; i < transform.childCount; i++)
        {
            NeutralEnemyZone Zone = transform.GetChild(i).GetComponent<NeutralEnemyZone>();
            if (Zone != null)
            {
                _ZoneList.Add(Zone);
                Zone.Init(_NeutralEnemy, _NeutralEnemyModelArray, ref ModelIndex);
            }
        }
    }

    public void OnLoadFinished()
    {
        InitZones();
    }
}
