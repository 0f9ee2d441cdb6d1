/*
 * Counts its own Update and LateUpdate callbacks like the A variant. Here each instance creates
 * its own group at the default priority in Awake, and OnEnable and OnDisable toggle its element
 * state.
 */
using UnityEngine;

public class Updater_B_test : MonoBehaviour, Updater.IElement
{
    private Updater.IGroup<Updater_B_test> upd;
    private Updater.IElementState<Updater_B_test> _UpdaterElementState;

    private int count = 0;

    private void Awake()
    {
        upd = Updater.CreateGroupAll<Updater_B_test>(Updater.PRIORITY_DEFAULT);
        
        if(upd != null)
        { 
            _UpdaterElementState = upd.CreateElementState(this);
        }
    }

    private void OnEnable()
    {
        _UpdaterElementState.Enabled = true;
    }

    private void OnDisable()
    {
        _UpdaterElementState.Enabled = false;
    }

    public void UpdaterUpdate(Updater.Time time)
    {
        count++;
    }

    public void UpdaterLateUpdate(Updater.Time time)
    {
        count++;
    }
}
