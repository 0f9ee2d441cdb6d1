/*
 * Exposes an icon image and a name label for other code to fill.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIAmpStructure : MonoBehaviour
{
    public Image imgIcon;
    public TextMeshProUGUI txtName;
}
