/*
 * Holds one resource column's active panel, resource panel and amount text for the portal view.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

public class UIPortalStageColumn : MonoBehaviour
{
    public GameObject pnlActive;
    public GameObject pnlResource;
    public TextMeshProUGUI txtCollectableResource;
}
