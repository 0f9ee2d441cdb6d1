/*
 * Tech center settings component that owns the list of amplification data. It initialises each
 * entry in its own scene and finds entries by amplification type for TechCenterController.
 */
using System.Collections.Generic;
using UnityEngine;

public class TechCenterSubsettings : BaseSubsettings
{
	[SerializeField] private TechCenterAmplificationData[] _amplificationsData = new TechCenterAmplificationData[0];
	
	public BuildingSettings buildingSettings { get; private set; }
	public IEnumerable<TechCenterAmplificationData> amplificationsData { get { return _amplificationsData; } }

	/// <summary>
	/// Linear search that returns the first entry whose type matches, or null when none does,
	/// including when the list is empty.
	/// </summary>
	public TechCenterAmplificationData GetAmplificationData(ETechCenterAmplification amp)
	{
		foreach (var ampData in _amplificationsData)
		{
			if (ampData.Amplification == amp)
			{
				return ampData;
			}
		}
		return null;
	}
	
    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
	{
		buildingSettings = GetComponent<BuildingSettings>();
		// A null array is replaced with an empty one, so both GetAmplificationData and
		// amplificationsData can be iterated after Init.
		if (_amplificationsData != null)
		{
			foreach (var tcAmpData in _amplificationsData)
			{
				tcAmpData.Init(gameObject.scene, this, baseSettings, prefabToInstanceDict);
			}
		}
		else
		{
			_amplificationsData = new TechCenterAmplificationData[0];
		}
	}
}
