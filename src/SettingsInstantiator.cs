using UnityEngine;
using Extensions.UnityEngine;

/// <summary>
/// Replaces itself with the settings instance. The instance takes its name, parent, sibling
/// position and children.
/// </summary>
public class SettingsInstantiator: MonoBehaviour {
    public BaseSettings settingsPrefab = null;

    [Header("Override")]
    public bool useOverride = false;
    public BaseSettings settingsOverridePrefab = null;

    public BaseSettings InstantiateSettings(bool canUseOverride) {
        // The override is used only when the global switch and the local flag are both on and an
        // override prefab is set.
        var actualPrefab = canUseOverride && useOverride && settingsOverridePrefab != null ? settingsOverridePrefab : settingsPrefab;
        BaseSettings result = null;

        if (actualPrefab != null) {
            result = actualPrefab.InstantiateWithName(name);
            result.transform.SetParent(transform.parent, false);
            result.transform.SetSiblingIndex(transform.GetSiblingIndex());

            // Moves children from the last to the first, so the changing child count does not skip
            // any; each goes in front of those already moved, which keeps their order.
            int firstIndex = result.transform.childCount;
            for (int i = transform.childCount - 1; i >= 0; i--) {
                Transform child = transform.GetChild(i);
                child.SetParent(result.transform, false);
                child.SetSiblingIndex(firstIndex);
            }

            // Detached and deactivated before Destroy, so the hierarchy searches in GameSettings
            // no longer see it in this frame.
            gameObject.SetActive(false);
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
            Destroy(gameObject);
        }
        return result;
    }
}
