/*
 * Sets a text label once on Awake to a localized term, with its {[KEY]} placeholder replaced by
 * the Left Control key's display string in brackets.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class MultiselectTutorialLocalization : MonoBehaviour 
{
    public TextMeshProUGUI txtLocaText;
    public string term;
	// Use this for initialization
	void Awake() {

        if (txtLocaText != null)
        {
            txtLocaText.text = ScriptLocalization.Get(term).Replace("{[KEY]}", "[" + InputManager.StringFromKeys(new KeyCode[] { KeyCode.LeftControl }) + "]");
        }
    }
	

}
