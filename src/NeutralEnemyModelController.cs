/*
 * Borrows the enemy's visible model from a pool while this object is enabled and gives it back
 * when disabled. It turns the mover and the enemy controller on and off with the model, so both
 * run only while a model exists.
 */
using UnityEngine;

public class NeutralEnemyModelController : MonoBehaviour
{
    [SerializeField]
    private Transform _Wrapper = null;

    private GroundCharacterMover _CharaterMover;
    private GameObject _ModelPrefab;
    private GameObject _Model;
    private NeutralEnemyController _Controller;

    public void Init(GroundCharacterMover CharaterMover, GameObject ModelPrefab, NeutralEnemyController Controller)
    {
        _CharaterMover = CharaterMover;
        _ModelPrefab = ModelPrefab;
        _Controller = Controller;
        // Both start off until OnEnable fetches a model.
        _CharaterMover.enabled = false;
        _Controller.enabled = false;
    }

    void OnEnable()
    {
        if (PoolManager.instanceExists)
        {
            _Model = PoolManager.instance.GetPool(gameObject.scene, _ModelPrefab).TakeInstance();
            _Model.transform.parent = _Wrapper;
            _Model.transform.localPosition = Vector3.zero;
            _Model.transform.localRotation = Quaternion.identity;
            // The mover animates through the pooled model's Animator, which OnDisable clears
            // before the model goes back to the pool.
            _CharaterMover.Animator = _Model.GetComponent<Animator>();
            _CharaterMover.enabled = true;
            _Controller.enabled = true;
        }
    }

    void OnDisable()
    {
        if (PoolManager.instanceExists)
        {
            _CharaterMover.enabled = false;
            _Controller.enabled = false;
            _CharaterMover.Animator = null;
            PoolManager.instance.GetPool(gameObject.scene, _ModelPrefab).ReturnInstance(_Model);
        }
    }
}
