/*
 * Writes three resource amounts into text fields as whole numbers. If hideGroupsIfZero is set,
 * each amount's group is hidden when it is zero. Any group or text left unassigned is skipped.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class UIUsableResources : MonoBehaviour
{
    [Header("Groups")]
    public RectTransform grpUsableResourceA;
    public RectTransform grpUsableResourceB;
    public RectTransform grpUsableResourceC;
    public bool hideGroupsIfZero;

    [Header("Texts")]
    public TextMeshProUGUI txtUsableResourceA;
    public TextMeshProUGUI txtUsableResourceB;
    public TextMeshProUGUI txtUsableResourceC;

    private void Awake()
    {
        // Starts with all amounts at zero, which also hides the groups when hiding is enabled.
        SetUsableResources(UsableResources.zero);
    }

    public void SetUsableResources(UsableResources usableResources)
    {
        if (hideGroupsIfZero)
        {
            if (grpUsableResourceA != null)
            {
                // Any non-zero amount, negative included, shows the group.
                grpUsableResourceA.gameObject.SetActive(usableResources.resourceA != 0 ? true : false);
            }
            if (grpUsableResourceB != null)
            {
                grpUsableResourceB.gameObject.SetActive(usableResources.resourceB != 0 ? true : false);
            }
            if (grpUsableResourceC != null)
            {
                grpUsableResourceC.gameObject.SetActive(usableResources.resourceC != 0 ? true : false);
            }
        }

        if (txtUsableResourceA != null)
        {
            // The int cast truncates toward zero, so 3.9 shows as 3 and -2.7 as -2.
            txtUsableResourceA.text = ((int)(usableResources.resourceA)).ToString();
        }
        if (txtUsableResourceB != null)
        {
            txtUsableResourceB.text = ((int)(usableResources.resourceB)).ToString();
        }
        if (txtUsableResourceC != null)
        {
            txtUsableResourceC.text = ((int)(usableResources.resourceC)).ToString();
        }
    }
}
