/*
 * Wraps a UI Toggle bound to one unit setting and shows that setting's icon and name. It raises
 * onValueChanged only for changes made by the user, not for changes made through isOn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UISpawnerUnitToggle : MonoBehaviour {
    [SerializeField]
    private Image imgUnit;
    [SerializeField]
    private Text txtUnit;

    public UnitSettings unitSettings { get; private set; }

    private Toggle tglToggle; 
    private bool userChange = true;
    private bool awaked = false;

    public event Action<UISpawnerUnitToggle, bool> onValueChanged;

    public bool isOn {
        get {
            return tglToggle.isOn;
        }
        set {
            // userChange is false while code sets the value, so the Toggle's listener, which runs
            // during that assignment, does not forward the change.
            userChange = false;
            tglToggle.isOn = value;
            userChange = true;
        }
    }

    private void Awake() {
        if (awaked) {
            return;
        }
        awaked = true;

        tglToggle = GetComponent<Toggle>();
        if (tglToggle != null) {
            tglToggle.onValueChanged.AddListener(Toggle_onValueChanged);
        }
    }

    public void Init(UnitSettings unitSettings) {
        Awake();

        this.unitSettings = unitSettings;

        if (unitSettings != null) {
            if (imgUnit != null) {
                imgUnit.sprite = unitSettings.smallIcon;
            }

            if (txtUnit != null) {
                txtUnit.text = unitSettings.localizedName;
            }
        }

        // Starts unselected without raising the event.
        isOn = false;
    }

    private void Toggle_onValueChanged(bool isOn) {
        if (userChange && onValueChanged != null) {
            onValueChanged(this, isOn);
        }
    }
}
