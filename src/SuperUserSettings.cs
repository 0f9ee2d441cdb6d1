/*
 * Holds the super-user flags in a settings asset, each one a plain read/write property over a
 * private serialized field. SuperUser reads and writes these flags. It applies the others only
 * while superUserEnabled is set. InitInternal is empty, so this asset takes nothing from the
 * prefab-to-instance map.
 */
using System.Collections.Generic;
using UnityEngine;

public class SuperUserSettings: BaseSettings {
	[SerializeField]
	bool _superUserEnabled;
	[SerializeField]
	private bool _canPrintAll;
	[SerializeField]
	private bool _fastPrintTime;
	[SerializeField]
	private bool _fastPortalPartConstructionTime;
	[SerializeField]
	private bool _fastResearchTime;
	[SerializeField]
	private bool _fastMissileBuildTime;
	[SerializeField]
	private bool _unlimitedResources;
	[SerializeField]
	private bool _fullWaveInfo;

	public bool superUserEnabled {
        get {
            return _superUserEnabled;
        }
        set {
			_superUserEnabled = value;
        }
    }

	public bool canPrintAll {
		get {
            return _canPrintAll;
        }
        set {
			_canPrintAll = value;
        }
    }

	public bool fastPrintTime {
		get {
			return _fastPrintTime;
		}
		set {
			_fastPrintTime = value;
		}
	}

	public bool fastPortalPartConstructionTime {
		get {
			return _fastPortalPartConstructionTime;
		}
		set {
			_fastPortalPartConstructionTime = value;
		}
	}

	public bool fastResearchTime {
		get {
			return _fastResearchTime;
		}
		set {
			_fastResearchTime = value;
		}
	}

	public bool fastMissileBuildTime {
		get {
			return _fastMissileBuildTime;
		}
		set {
			_fastMissileBuildTime = value;
		}
	}

	public bool unlimitedResources {
		get {
			return _unlimitedResources;
		}
		set {
			_unlimitedResources = value;
		}
	}

	public bool fullWaveInfo {
		get {
			return _fullWaveInfo;
		}
		set {
			_fullWaveInfo = value;
        }
    }

	protected override void InitInternal( Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict ) {
	}
}
