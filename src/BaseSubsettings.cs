/*
 * Extra settings component that its owning settings object initializes.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseSubsettings: MonoBehaviour {
    public abstract void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict);
}
