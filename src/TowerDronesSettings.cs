/*
 * Tower settings type that adds no fields or behavior beyond TowerSettings.
 */
using UnityEngine;

public class TowerDronesSettings : TowerSettings
{
    public TowerDronesSettings() { }
}
