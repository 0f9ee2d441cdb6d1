/*
 * Fills the control-group slots from ShortcutsHandler.SavedUnitArray and relinks a slot whenever a
 * group changes. This panel and the flying-structures panel slide in only while at least one saved
 * slot holds a unit.
 */
using UnityEngine;

public class UIControlGroupManager : MonoBehaviour
{
    public UIControlGroup[] groups;

    public UIPanelSlide uiPanelSlide;

    /// <summary>
    /// Slot i receives SelectUnit i. Init indexes both groups and this ten-entry array up to
    /// SavedUnitArray.Length, so that length must not exceed either of them.
    /// </summary>
    private EKeyBinding[] keyBindArray = new EKeyBinding[] { EKeyBinding.SelectUnit0, EKeyBinding.SelectUnit1, EKeyBinding.SelectUnit2, EKeyBinding.SelectUnit3, EKeyBinding.SelectUnit4, EKeyBinding.SelectUnit5, EKeyBinding.SelectUnit6, EKeyBinding.SelectUnit7, EKeyBinding.SelectUnit8, EKeyBinding.SelectUnit9 };

    public void Init()
    {
        ShortcutsHandler shortcutsHandler = UIManager.instance.ShortcutsHandler;
        shortcutsHandler.OnControlGroupChanged += OnControlGroupChanged;
        bool changed = false;
        for (int i = 0; i < shortcutsHandler.SavedUnitArray.Length; i++)
        {
            groups[i].Init(i, keyBindArray[i], shortcutsHandler.SavedUnitArray[i]);
            if (shortcutsHandler.SavedUnitArray[i] != null)
            {
                changed = true;
            }
        }

        Show(changed);
    }

    private void OnControlGroupChanged(int idx, IUnit linkedUnit)
    {
        groups[idx].SetControlGroup(linkedUnit);
        // The whole array is rescanned after each change, because clearing one slot can leave
        // others filled. The scan stops at the first filled slot.
        bool changed = false;

        ShortcutsHandler shortcutsHandler = UIManager.instance.ShortcutsHandler;
        for (int i = 0; i < shortcutsHandler.SavedUnitArray.Length; i++)
        {
            if (shortcutsHandler.SavedUnitArray[i] != null)
            {
                changed = true;
                break;
            }
        }
        Show(changed);
    }

    private void Show(bool show)
    {
        // Both panels slide in or out together on the same flag.
        uiPanelSlide.StartSlide(show);
        UIManager.instance.UiFlyingStructuresManager.UIPanelSlide.StartSlide(show);
    }
}
