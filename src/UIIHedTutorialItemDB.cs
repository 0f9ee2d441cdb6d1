/*
 * Represents one tutorial entry button. It labels itself from its type, links to the panel of the
 * same type, and on click opens that panel, or the minimap legend for MinimapLegend.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class UIIHedTutorialItemDB : MonoBehaviour {
	[SerializeField]
	private TextMeshProUGUI _TxtName;
	[SerializeField]
	private Button _BtnItem;

	[HideInInspector]
	[SerializeField]
	private IHed _IHed;

	[SerializeField]
	[HideInInspector]
	private EIHeadType _Type;
	public EIHeadType Type
	{
		set
		{
			_Type = value;
			if(_TxtName != null)
			{
				// The label key is "Tutorial/" plus the type name plus "H1", and the text is
				// upper-cased.
				_TxtName.text = ScriptLocalization.Get("Tutorial/" + _Type.ToString() + "H1").ToUpper();
			}
		}

		get
		{
			return _Type;
		}
	}

	public void Init(UIIHeadWindow IHedWindow, GameObject TutorialPanelsParent)
	{
		gameObject.SetActive(false);
		// The loop has no break, so if several children share the type, the last one wins.
		for (int i = 0; i < TutorialPanelsParent.transform.childCount; i++)
		{
			var ihed = TutorialPanelsParent.transform.GetChild(i).GetComponent<IHed>();
			if(ihed != null && ihed.Data.Type == Type)
			{
				_IHed = ihed;
			}
		}

		if(_Type != EIHeadType.MinimapLegend)
		{
			_BtnItem.onClick.AddListener(() => 
			{
				IHedWindow.OnShowIHead_Handler(_IHed);
			});
		}
		else
		{
			_BtnItem.onClick.AddListener(() => 
			{
				IHedWindow.SwapToMinimapLegend();
			});
		}
	}

	public void ShowItem(bool show)
	{
		// For MinimapLegend the IHed data is never read because of short-circuiting. Other items
		// are shown unless they are marked AlwaysShow and have not been shown this game.
		if (show && (_Type == EIHeadType.MinimapLegend
			|| !_IHed.Data.AlwaysShow || _IHed.Data.ShownThisGame)) {
			gameObject.SetActive(true);
		} else {
			gameObject.SetActive(false);
		}
	}
}
