/*
 * Shows one structure of a multi-selection as a clickable icon. A red background appears when the
 * structure cannot lift, a green one when it has a landing destination, and a frame when it is
 * selected. A click either removes the structure from the selection or makes it the active one.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMultipleStructuresCell : MonoBehaviour
{
	[SerializeField]
	private Button btnStructure;
	[SerializeField]
	private Image imgStructure;
	[SerializeField]
	private Tooltip tltStructure;

    [SerializeField]
    private GameObject pnlGreenBackground;

    [SerializeField]
    private GameObject pnlRedBackground;

    [SerializeField]
    private GameObject pnlSelectedFrame;

    /// <summary>
    /// Clearing the cell hides it and detaches from this structure's event but keeps the reference.
    /// </summary>
    private StructureController structure;
	private UIMultipleStructures uiMultipleStructures;

	public void Init(UIMultipleStructures parentRef)
	{
		uiMultipleStructures = parentRef;
		btnStructure.onClick.AddListener(btnStructure_OnClick);
    }

    public void SetSelected(bool isSelected)
    {
        pnlSelectedFrame.SetActive(isSelected);
    }

	/// <summary>
	/// Passing null hides the cell. Passing a structure shows it, subscribes to landing-destination
	/// changes and applies both current backgrounds at once.
	/// </summary>
	public void SetStructure(StructureController sc)
	{
        if (sc == null)
        {
            gameObject.SetActive(false);
            if(structure != null)
            {
                structure.OnLandAtDestinationChanged -= RefreshLandAtDestination;
            }
        }
        else
        {
            gameObject.SetActive(true);

            structure = sc;
            imgStructure.sprite = sc.structureSettings.smallIcon;
            tltStructure.localizedString = sc.structureSettings.localizedName;

            sc.OnLandAtDestinationChanged += RefreshLandAtDestination;

            RefreshCanLift(sc.CanLift());
            RefreshLandAtDestination(sc, sc.landAtDestination);
        }
    }

    public void RefreshCanLift(bool canLift)
    {
        pnlRedBackground.SetActive(!canLift);
    }

    private void RefreshLandAtDestination(StructureController sc, bool hasDestination)
    {
        pnlGreenBackground.SetActive(hasDestination);
    }

	/// <summary>
	/// If the multi-selection modifier key is held, the click removes the structure from the
	/// selection. Otherwise it makes this structure the active one in the parent's unit.
	/// </summary>
	private void btnStructure_OnClick()
	{
        if (InputManager.ModifyMultipleSelectionKeyHeld())
        {
            UIManager.instance.RemoveFromSelectedStructures(structure);
        }
        else
        { 
		    uiMultipleStructures.MultipleStructuresUnit.SelectStructure(structure);
        }
    }
}
