/*
 * Base for panel blocks that show one selected unit: Init stores the UIManager, and SetUnit
 * receives the unit or null. The dummy block ignores units.
 */
using UnityEngine;

public abstract class UIUnitControlBlock : MonoBehaviour
{
    protected UIManager userInterface { get; private set; }

    public virtual void Init(UIManager ui)
    {
        userInterface = ui;
    }

    public abstract void SetUnit(IUnit unit);
}

public class UIUnitControlDummyBlock : UIUnitControlBlock
{
    public override void SetUnit(IUnit unit)
    {
    }
}
