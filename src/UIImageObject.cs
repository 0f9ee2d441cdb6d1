/*
 * Lets callers show or hide an Image, its GameObject, or a container panel. The panel is either
 * the explicitly stored parent or, failing that, the Image's transform parent. Every setter first
 * compares the current state so it only writes when the value changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIImageObject : MonoBehaviour
{
    public Image img;
    public GameObject parent;

    /// <summary>
    /// Stores the panel so later single-argument calls keep targeting it.
    /// </summary>
    public void ShowParentPanel(bool show, GameObject parent)
    {
        this.parent = parent;
        ShowParentPanel(show);
    }

    public void ShowParentPanel(bool show)
    {
        // With no stored panel, the Image's direct transform parent is toggled instead.
        if(parent == null)
        {
            if(img.transform.parent.gameObject.activeSelf != show)
            {
                img.transform.parent.gameObject.SetActive(show);
            }
        }
        else
        {
            if(parent.activeSelf != show)
            {
                parent.SetActive(show);
            }
        }
    }

    public void ShowImageObject(bool show)
    {
        if (img.gameObject.activeSelf != show)
        {
            img.gameObject.SetActive(show);
        }
    }

    public void EnableImage(bool enable)
    {
        if (img.enabled != enable)
        {
            img.enabled = enable;
        }
    }
}
