/*
 * Shows one enemy's small icon as a button and reports clicks and pointer hover to the
 * UISlidingBlock that Awake finds among its parents. SetBtnMonstro fills in the enemy and shows
 * the button, Hide hides it, and SetSelected and Deselect make it non-interactable or interactable
 * again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITrapButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    #region ATTRIBUTES
    public Image _imgMonstro;
    public Button btnMonstro;

    private EnemySettings _monstro;
    private UISlidingBlock _uiSlidingBlock;
    #endregion

    #region PUBLIC ACCESSORS
    public EnemySettings Monstro
    {
        get { return _monstro; }
    }
    #endregion

    #region UNITY
    private void Awake()
    {
        // Looked up once here, and every event handler calls into it, so the button needs a
        // UISlidingBlock in its parents.
        _uiSlidingBlock = GetComponentInParent<UISlidingBlock>();

        btnMonstro.onClick.AddListener(btnMonstro_OnClick);
    }
    #endregion

    #region PUBLIC METHODS
    public void SetBtnMonstro(EnemySettings monstro)
    {
        gameObject.SetActive(true);
        _imgMonstro.sprite = monstro.smallIcon;
        _monstro = monstro;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void SetSelected()
    {
        btnMonstro.interactable = false;
        btnMonstro.enabled = false;
        btnMonstro.enabled = true;
    }

    public void Deselect()
    {
        btnMonstro.interactable = true;
    }
    #endregion

    #region EVENTS
    public void btnMonstro_OnClick()
    {
        _uiSlidingBlock.SetMonstroTarget(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Until SetBtnMonstro has run, _monstro is still null, and null is what gets passed.
        _uiSlidingBlock.HoverMonstro(_monstro);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _uiSlidingBlock.UnhoverMonstro();
    }
    #endregion
}
