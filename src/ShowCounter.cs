/*
 * Reference-counts show requests: Show reports true only on the 0-to-1 step, Hide only on 1-to-0,
 * and Hide at zero changes nothing.
 */
using UnityEngine;

public struct ShowCounter
{
    public int showCount { get; private set; }
    public bool isShown { get { return showCount > 0; } }
    public bool Show()
    {
        showCount++;
        return showCount == 1;
    }
    public bool Hide()
    {
        if (showCount > 0)
        {
            showCount--;
            return showCount == 0;
        }
        return false;
    }
    public void Reset(int count = 0)
    {
        showCount = count;
    }
}
