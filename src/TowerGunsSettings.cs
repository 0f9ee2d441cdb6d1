/*
 * Tower settings subtype that inherits everything from TowerSettings unchanged.
 */
using I2.Loc;
using UnityEngine;

public class TowerGunsSettings : TowerSettings
{
    public TowerGunsSettings() : base() { }
}
