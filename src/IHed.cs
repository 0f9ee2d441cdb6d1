using UnityEngine;

/// <summary>
/// One IHed message in the IHed window: its pages are the direct children of its GameObject, shown
/// one at a time by UIIHeadWindow. Data (an IHedData on the same GameObject unless set) says which
/// message it is and how it is shown.
/// </summary>
public class IHed : MonoBehaviour
{
    [SerializeField]
    private IHedData _Data;

    public IHedData Data
    {
        get
        {
            if (_Data == null)
            {
                _Data = GetComponent<IHedData>();
            }
            return _Data;
        }
    }

    /// <summary>
    /// Hides the message and all its pages, so that the window can open it at its first page.
    /// </summary>
    public void HideAllPages()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }
}
