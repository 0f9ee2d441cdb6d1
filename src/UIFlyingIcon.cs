/*
 * Switches child frame objects on a flying-structure icon. Select swaps the selected and
 * unselected frames, SetActive shows the structure button and hides the idle frame, and SetLanding
 * sets the moving image. Most SetActive calls are guarded by an activeSelf check.
 */
using UnityEngine;

public class UIFlyingIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject idleFrame, unselectedFrame, selectedFrame, isMovingImageObject;
    
    public Tooltip tltStructure;
    public UIButtonStructureIcon btnStruct;
    public bool isActive = false;

    public void Select(bool isSelected)
    {
        // The unselected frame is kept in the opposite state to isSelected.
        if (unselectedFrame.activeSelf == isSelected)
        {
            unselectedFrame.SetActive(!isSelected);
        }

        if (selectedFrame.activeSelf != isSelected)
        {
            selectedFrame.SetActive(isSelected);
        }
    }

    public void SetLanding(bool isMoving)
    {
        // In every starting state, the moving image ends with activeSelf equal to isMoving. When
        // it already matches, it is switched off and then back on.
        if (isMovingImageObject.activeSelf == isMoving)
        {
            isMovingImageObject.SetActive(!isMoving);
        }
        if (isMovingImageObject.activeSelf != isMoving)
        {
            isMovingImageObject.SetActive(isMoving);
        }
    }

    public void SetActive(bool isActive)
    {
        this.isActive = isActive;
        if (btnStruct.gameObject.activeSelf != isActive)
        {
            btnStruct.gameObject.SetActive(isActive);
        }
        // The idle frame is shown only while the icon is inactive.
        if (idleFrame.activeSelf == isActive)
        {
            idleFrame.SetActive(!isActive);
        }
    }
}
