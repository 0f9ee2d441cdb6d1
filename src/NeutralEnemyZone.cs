/*
 * Defines a circular walking area around its position and owns the neutral enemies that patrol it.
 * Init spawns the enemies, and InternalUpdate forwards the manager's per-frame call to each of
 * them. An operational structure inside the trigger collider removes the zone and sends its
 * enemies away. Only the zone itself is saved, as a prefab; after loading, the manager creates its
 * enemies again.
 */
using UnityEngine;
using Extensions.UnityEngine; // InstantiateInactive

[RequireComponent(typeof(Collider))]
public class NeutralEnemyZone : MonoBehaviour, ISaveLoad
{
    [SerializeField]
    private float _walkableAreaRadius = 100;
    [SerializeField]
    private int _enemyAmount = 1;

    private NeutralEnemyController[] _NeutralEnemyArray;

    public float WalkableAreaRadius { get { return _walkableAreaRadius; } }
    public Vector3 WalkableAreaCenter { get { return transform.position; } }
    public int EnemyAmount { get { return _enemyAmount; } }

    void OnTriggerStay(Collider Other)
    {
        var structure = Other.attachedRigidbody.GetComponent<StructureController>();
        if (structure != null && structure.isOperational)
        {
            GameLogic.instance.neutralEnemiesManager.RemoveZone(this);
            Remove();
        }
    }

    public void Init(NeutralEnemyController NeutralEnemy, NeutralEnemiesManager.NeutralEnemyModel[] Models, ref int modelIndex)
    {
        // Models are taken in a cycle: with 3 models and modelIndex 2, two enemies get models 2
        // and 0 and leave modelIndex at 1.
        _NeutralEnemyArray = new NeutralEnemyController[_enemyAmount];
        for (int i = 0; i < _NeutralEnemyArray.Length; i++)
        {
            NeutralEnemyController enemy = NeutralEnemy.InstantiateInactive();
            enemy.transform.parent = transform;
            enemy.Init(this, Models[modelIndex]);
            _NeutralEnemyArray[i] = enemy;
            modelIndex++;
            modelIndex = modelIndex % Models.Length;
        }
    }

    public void InternalUpdate()
    {
        for (int i = 0; i < _NeutralEnemyArray.Length; i++)
        {
            _NeutralEnemyArray[i].InternalUpdate();
        }
    }

    public void Remove()
    {
        for (int i = 0; i < _NeutralEnemyArray.Length; i++)
        {
            _NeutralEnemyArray[i].RemoveFromGame();
        }
        // Detaching takes the zone out of the manager's children at once, since Destroy only takes
        // effect at the end of the frame.
        transform.SetParent(null);
        DontDestroyOnLoad(this.gameObject);
        Destroy(this.gameObject);
    }

    #region Save/Load
    /// <summary>
    /// Saved by name as a prefab; enemies and their patrol state are not saved.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(this.name, true);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }
    #endregion
}
