/*
 * Holds the icon, alive-count text and tooltip of one enemy group entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHiveWaveGroupStatus : MonoBehaviour
{
    public Image imgEnemy;
    public TextMeshProUGUI txtAlive;

    public Tooltip tltEnemy;
}
