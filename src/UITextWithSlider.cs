/*
 * Shows a header, a current/max pair and a slider for a sector resource or a residential building.
 * SetUnit moves the residential population subscription to the new unit, sets the block's height
 * by unit kind, resets the slider maximum and refreshes. Update then refreshes every frame outside
 * loading and saving. RefreshSliderAndText caches the last value to skip redundant text writes and
 * colours the current value by comparing it with the maximum.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UITextWithSlider : UIUnitControlBlock
{
	public TextMeshProUGUI txtHeader = null;
	public TextMeshProUGUI txtCurrentValue = null;
	public TextMeshProUGUI txtMaxValue = null;
	public Slider sliRatio = null;

	public TMP_ColorGradient blueGradient = null;
	public TMP_ColorGradient orangeGradient = null;

	public float heightForResource = 45;
	public float heightForResidential = 59;

	private IUnit _unit;
	/// <summary>
	/// Starts at -999 so the first real value differs from the cache and gets written.
	/// </summary>
	private int _actualSliderValue = -999;

	private string Resources 	{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/Resources"); } }
	private string Residents 	{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/Residents"); } }

	private RectTransform rectTransform { get { return transform as RectTransform; } }

	public override void SetUnit(IUnit unit)
	{
		if (_unit != null)
		{
			if (((object)_unit is ResidentialController))
			{
				(_unit as ResidentialController).populationChanged -= OnResidentsChanged;
			}
		}

		_unit = unit;

		if (((object)_unit is ResidentialController))
		{
			(_unit as ResidentialController).populationChanged += OnResidentsChanged;
			rectTransform.anchoredPosition = new Vector2 (rectTransform.anchoredPosition.x, heightForResidential);
		}
		else
		{
			rectTransform.anchoredPosition = new Vector2 (rectTransform.anchoredPosition.x, heightForResource);
		}

		// Resetting to 0 makes RefreshSliderAndText see a changed maximum and rewrite the max text
		// whenever the new unit's maximum is non-zero.
		sliRatio.maxValue = 0;
		this.Refresh ();
	}

	void Update()
	{
		if (GameLogic.isLoadingSaving) return;

		this.Refresh ();
	}

	private void Refresh()
	{
		// Units that are neither a sector resource nor residential get an empty header and a 0/0
		// display, but the block is not deactivated.
		if (_unit.IsSectorResource())
		{
			gameObject.SetActive(true);
			txtHeader.text = Resources;
			Sector sector = _unit.AsSectorResource().sector;
			RefreshSectorInfo(sector);
		}
		else if (((object)_unit is ResidentialController))
		{
			gameObject.SetActive(true);
			txtHeader.text = Residents;
			ResidentialController residentialController = _unit as ResidentialController;
			RefreshSliderAndText(residentialController.population, residentialController.maxPopulation);
		}
		else
		{
			txtHeader.text = string.Empty;
			RefreshSliderAndText(0, 0);
		}
	}

	private void RefreshSectorInfo(Sector sector)
	{
		if (sector == null)
		{
			RefreshSliderAndText(0, 0);
			return;
		}

		// Both branches can run. If a sector has usable and collectable resources, the collectable
		// call comes second and its numbers are the ones left on screen.
		if (sector.hasUsableResources)
		{
			RefreshSliderAndText
			(
				(int) GameResources.GetUsableResource(sector.usableResources, sector.resourceSettings.resourceType),
				(int) GameResources.GetUsableResource(sector.usableResourcesMax, sector.resourceSettings.resourceType)
			);
		}

		if (sector.hasCollectableResources)
		{
			RefreshSliderAndText
			(
				(int) GameResources.GetCollectableResource(sector.collectableResources, sector.resourceSettings.resourceType),
				(int) GameResources.GetCollectableResource(sector.collectableResourcesMax, sector.resourceSettings.resourceType)
			);
		}
	}

	public void OnResidentsChanged(ResidentialController rc, int pop)
	{
		RefreshSliderAndText(pop, rc.maxPopulation); 
	}

	private void RefreshSliderAndText(int value, int maxVal)
	{
		// Orange whenever the value differs from the maximum and blue only when they are equal,
		// e.g. 7 of 10 is orange and 10 of 10 is blue.
		if (value < maxVal || value > maxVal)
		{
			SetGradientIfNotAlreadySet (txtCurrentValue, orangeGradient);
		}
		else
		{
			SetGradientIfNotAlreadySet (txtCurrentValue, blueGradient);
		}
		

		if (sliRatio.maxValue != maxVal)
		{
			sliRatio.maxValue = maxVal;
			// The maximum is shown with a leading slash, e.g. 10 gives "/10".
			txtMaxValue.text = string.Format("/{0:F0}", sliRatio.maxValue);
		}

		// A value of 0 is always rewritten, even when the cache already holds 0.
		if (_actualSliderValue != value || value == 0)
		{
			_actualSliderValue = value;
			sliRatio.value = _actualSliderValue;
			txtCurrentValue.text = string.Format("{0:F0}", _actualSliderValue);
		}
	}

	private void SetGradientIfNotAlreadySet(TextMeshProUGUI txt, TMP_ColorGradient grad)
	{
		if (txt.colorGradientPreset != grad)
		{
			txt.colorGradientPreset = grad;
		}
	}
}
