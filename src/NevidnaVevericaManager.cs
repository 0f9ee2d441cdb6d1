/*
 * Creates the single nevidna veverica instance, drives its per-frame update and counts how often
 * it is clicked. Init instantiates the prefab inactive, parents it here, places it at the area
 * centre with a y of -100 and passes the centre and radius on. Update forwards to the controller
 * except while the game is loading or saving. The controller's Select calls
 * NevidnaVevericaClicked, which bumps the count, raises OnNevidnaVevericaClicked and adds
 * achievement progress.
 */
using System;
using Extensions.UnityEngine;
using UnityEngine;
using UnityEngine.AI;

public class NevidnaVevericaManager : MonoBehaviour
{
    [Tooltip("Given prefab should have exactly one 'position wrapper' child.")]
    [SerializeField]
    private GameObject _NevidnaVevericaPrefab;

    [SerializeField]
    [Tooltip("Center of the area where the nevidna veverica can move.")]
    private GameObject _AreaCenter;

    [Tooltip("Radius of the area where the nevidna veverica can move.")]
    [SerializeField]
    private float _areaRadius;

    private NevidnaVevericaController _NevidnaVeverica;

    private int _clickCount;

    private float _navMeshY = -100f; // move it in the ground initially

    public event Action OnNevidnaVevericaClicked;

    public int ClickCount
    {
        get { return _clickCount; }
    }

    public void Init()
    {
        Vector3 areaCenter;

        var center = _AreaCenter.transform.position;
        // Only x and z come from the centre object. The height is forced to _navMeshY.
        areaCenter = new Vector3(center.x, _navMeshY, _AreaCenter.transform.position.z);

        _NevidnaVeverica = _NevidnaVevericaPrefab.InstantiateInactive().GetComponent<NevidnaVevericaController>();
        _NevidnaVeverica.transform.parent = transform;
        _NevidnaVeverica.transform.localPosition = areaCenter;
        _NevidnaVeverica.transform.localRotation = Quaternion.identity;
        _NevidnaVeverica.Init(areaCenter, _areaRadius);
    }

    private void Update()
    {
        // Stops spawning and wandering while game state is being saved or loaded.
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        // Update does nothing until Init has created the instance.
        if (_NevidnaVeverica != null)
        {
            _NevidnaVeverica.InternalUpdate();
        }
    }

    public void NevidnaVevericaClicked()
    {
        _clickCount += 1;

        if (OnNevidnaVevericaClicked != null)
        {
            OnNevidnaVevericaClicked();
        }

#region achievements
        AchievementManager.instance.AddAmount(EAchievement.Huh, 1);
        AchievementManager.instance.AddAmount(EAchievement.What, 1);
#endregion

    }
}
