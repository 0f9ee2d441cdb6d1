/*
 * Draws one amplification choice as a button and forwards pointer down, enter and exit to the
 * shared UIAmplification, passing itself on down and enter so that class knows which choice is
 * meant. SetDeployment switches the background sprite, its sprite-swap states, the icon and the
 * checkmark between the deployed and undeployed sets. Select locks the button and Deselect unlocks
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAmpButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    ETechCenterAmplification _amp;

    [SerializeField]
    UIAmplification uiAmplification;

    [SerializeField]
    Button btnAmp;
    public ETechCenterAmplification Amp
    {
        get
        {
            return _amp;
        }
    }

    public Button BtnAmp
    {
        get
        {
            return btnAmp;
        }
    }

    [SerializeField]
    Image imgAmp, imgCheckmark;

    [Header("Deployed")]
    [SerializeField]
    Sprite deployed;

    [SerializeField]
    Sprite disabledAmp;

    [SerializeField]
    SpriteState deployedStates = new SpriteState();

    [Header("Undeployed")]
    [SerializeField]
    Sprite undeployed;

    [SerializeField]
    Sprite normalAmp;


    [SerializeField]
    SpriteState undeployedStates = new SpriteState();

    /// <summary>
    /// Each branch sets all four visuals, so calling it repeatedly with the same flag leaves the
    /// same look.
    /// </summary>
    public void SetDeployment(bool isDeployed)
    {
        if (isDeployed)
        {
            imgCheckmark.enabled = true;
            btnAmp.image.sprite = deployed;
            btnAmp.spriteState = deployedStates;
            imgAmp.sprite = disabledAmp;
        }
        else
        {
            imgCheckmark.enabled = false;
            btnAmp.image.sprite = undeployed;
            btnAmp.spriteState = undeployedStates;
            imgAmp.sprite = normalAmp;
        }
    }

    public void Select()
    {
        // Turning the component off and on makes the Selectable clear and reapply its transition,
        // so the locked look shows at once instead of a lingering hover or pressed sprite.
        btnAmp.interactable = false;
        btnAmp.enabled = false;
        btnAmp.enabled = true;
    }

    public void Deselect()
    {
        btnAmp.interactable = true;
    }

    /// <summary>
    /// Reacts on press, not on release, so choosing happens as soon as the pointer goes down.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        uiAmplification.btnAmp_OnClick(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        uiAmplification.btnAmp_OnPointerEnter(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        uiAmplification.btnAmp_OnPointerExit();
    }
}
