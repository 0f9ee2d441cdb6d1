/*
 * Counts its own Update and LateUpdate callbacks. All instances share one group held in a static
 * field, and the element state's Enabled follows the component's OnEnable and OnDisable.
 */
using UnityEngine;

public class Updater_A_test : MonoBehaviour, Updater.IElement
{
    private static Updater.IGroup<Updater_A_test> upd;
    private Updater.IElementState<Updater_A_test> _UpdaterElementState;

    private int count = 0;

    private void Awake()
    {
        // Only the first instance creates the group; later instances reuse it.
        if (upd == null)
        {
            upd = Updater.CreateGroupAll<Updater_A_test>(Updater.PRIORITY_DEFAULT);
        }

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
