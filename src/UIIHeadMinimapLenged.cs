/*
 * Minimap legend that, each time it is enabled after Init, shows the hive marker only while
 * IsSpring holds and the meteor-impact marker once the asteroid belt has been entered.
 */
using UnityEngine;


public class UIIHeadMinimapLenged : UIIHedDatabase
{
    #region dev fields

    [SerializeField]
    private GameObject _Hive;

    [SerializeField]
    private GameObject _MeteorImpact;
    #endregion

    #region private fields
    private bool _isInitialized = false;
    #endregion

    #region private methods

    private void OnEnable()
    {
        // Before Init has run, enabling skips the checks, since GameLogic state may not be ready
        // yet.
        if (!_isInitialized)
        {
            return;
        }

        if (_Hive != null)
        {
            _Hive.SetActive(GameLogic.instance.enemyManager.IsSpring);
        }

        if (_MeteorImpact != null)
        {
            _MeteorImpact.SetActive(GameLogic.instance.MeteorManager.asteroidBeltEntered);
        }
    }
    #endregion

    #region public methods

    public override void Init(UIIHeadWindow IHedWindow)
    {
        base.Init(IHedWindow);
        _isInitialized = true;
    }
    
    #endregion
}
