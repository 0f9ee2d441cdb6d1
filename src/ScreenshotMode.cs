/*
 * Lets the player switch the UI, antialiasing, vignette and bloom on the main camera's
 * post-processing profile and capture PNG screenshots, then puts the earlier look back when the
 * mode closes. Init runs once: it hooks the toggles and sliders to handlers and seeds both the
 * controls and the tmp fields from the live profile and UI state. Each time the object is enabled,
 * the live values are saved into the start fields and the tmp choices are applied; OnDisable
 * writes the start values back. The player's choices therefore carry over between sessions, while
 * the rest of the game gets its own settings back. While the mode is active, Update handles the
 * capture key and the panel toggle key.
 */
using System.Collections;
using System.IO;
using I2.Loc;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public class ScreenshotMode : MonoBehaviour
{
    [SerializeField] private GameObject pnlSettings;
    [SerializeField] private Toggle tglUI;
    [SerializeField] private Toggle tglAntialiasing;
    [SerializeField] private Toggle tglVignetting;
    [SerializeField] private Toggle tglBloom;
    [SerializeField] private Slider sliVignetting;
    [SerializeField] private Slider sliBloom;
    [SerializeField] private TMPro.TextMeshProUGUI txtVignette;
    [SerializeField] private TMPro.TextMeshProUGUI txtBloom;
    /// <summary>
    /// Multiplier passed to CaptureScreenshot; 2 gives an image twice the screen's width and
    /// height.
    /// </summary>
    [SerializeField] private int superSize = 1;

    /// <summary>
    /// The player's chosen values, updated by the handlers and reapplied on every OnEnable.
    /// </summary>
    private bool tmpUI = true;
    private bool tmpAntialiasing;
    private bool tmpVignetting;
    private bool tmpBloom;
    private float tmpVignettingIntensity;
    private float tmpBloomIntensity;
    /// <summary>
    /// Values in effect just before the mode opened, restored by OnDisable.
    /// </summary>
    private bool startUI = true;
    private bool startAntialiasing;
    private bool startVignetting;
    private bool startBloom;
    private float startVignettingIntensity;
    private float startBloomIntensity;

    /// <summary>
    /// Profile shared with the main camera, so every setter changes the game's rendering directly.
    /// </summary>
    private PostProcessingProfile ppp;
    
    private bool init;

    public void Init()
    {
        // Guards against adding the listeners a second time.
        if(init) return;
        
        var deferredFwdRenderer = GameLogic.instance.mainCamera.GetComponent<PostProcessingBehaviour>();
        ppp = deferredFwdRenderer.profile;
        
        tglUI.onValueChanged.AddListener(tglUI_OnValueChanged);
        tglAntialiasing.onValueChanged.AddListener(tglAntialiasing_OnValueChanged);
        tglVignetting.onValueChanged.AddListener(tglVignetting_OnValueChanged);
        tglBloom.onValueChanged.AddListener(tglBloom_OnValueChanged);
        
        sliVignetting.onValueChanged.AddListener(sliVignetting_OnValueChanged);
        sliBloom.onValueChanged.AddListener(sliBloom_OnValueChanged);

        // The listeners are already attached, so these assignments may fire the handlers; they
        // store the same value in the tmp field and apply it, which leaves the state unchanged.
        tmpUI = tglUI.isOn = UIManager.instance.isShown;
        
        tmpAntialiasing = tglAntialiasing.isOn = ppp.antialiasing.enabled;
        tmpVignetting = tglVignetting.isOn = ppp.vignette.enabled;
        tmpBloom = tglBloom.isOn = ppp.bloom.enabled;

        tmpVignettingIntensity = sliVignetting.value = ppp.vignette.settings.intensity;
        tmpBloomIntensity = sliBloom.value = ppp.bloom.settings.bloom.intensity;

        // Setup leaves the mode hidden until Show(true) is called.
        Show(false);

        init = true;
    }
    
    private void OnEnable()
    {
        if(!init) Init();
        
        // The snapshot must be taken before SetProfileSettings overwrites these values.
        startUI = UIManager.instance.isShown;

        startAntialiasing = ppp.antialiasing.enabled;
        startVignetting = ppp.vignette.enabled;
        startBloom = ppp.bloom.enabled;

        startVignettingIntensity = ppp.vignette.settings.intensity;
        startBloomIntensity = ppp.bloom.settings.bloom.intensity;

        SetProfileSettings();

        pnlSettings.SetActive(true);
    }
    
    private void OnDisable()
    {
        ResetProfileSettings();
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    private void Update()
    {
        // Ignores both keys while the game is loading or saving.
        if (GameLogic.isLoadingSaving) return;

        if (InputManager.GetKeyBindingDown(EKeyBinding.TakeScreenshot)) StartCoroutine(TakeScreenshotAfterDelay());

        if (InputManager.GetKeyBindingDown(EKeyBinding.ToggleScreenshotPreview)) pnlSettings.SetActive(!pnlSettings.activeSelf);
    }

    private IEnumerator TakeScreenshotAfterDelay()
    {
        // Hides the panel so it is not in the image, then restores its prior state after the
        // capture.
        var wasSettingsActive = pnlSettings.activeSelf;
        pnlSettings.SetActive(false);
        
        // Waits for the end of the frame so the frame without the panel has been rendered.
        yield return new WaitForEndOfFrame();

        if(GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();

        var screenshotsFolderPath = $"{Log.gameFolder}/Screenshots";
        Directory.CreateDirectory(screenshotsFolderPath);
        var screenshotPath = $"{screenshotsFolderPath}/Hypernova_{System.DateTime.Now.ToString("yyMMdd_HHmmss")}.png";
        Application.CaptureScreenshot(screenshotPath, superSize);

        pnlSettings.SetActive(wasSettingsActive);
    }
    
    private void SetProfileSettings()
    {
        SetUI(tmpUI);
        SetAntialiasing(tmpAntialiasing);
        SetVignetting(tmpVignetting);
        SetBloom(tmpBloom);
        SetVignetteIntensity(tmpVignettingIntensity);
        SetBloomIntensity(tmpBloomIntensity);
    }

    private void ResetProfileSettings()
    {
        SetUI(startUI);
        SetAntialiasing(startAntialiasing);
        SetVignetting(startVignetting);
        SetBloom(startBloom);
        SetVignetteIntensity(startVignettingIntensity);
        SetBloomIntensity(startBloomIntensity);
    }

    private void sliVignetting_OnValueChanged(float value)
    {
        tmpVignettingIntensity = value;
        SetVignetteIntensity(value);
    }

    public void SetVignetteIntensity(float value)
    {
        // The settings value is copied, changed and assigned back; changing only the copy would
        // leave the profile unchanged. The label shows two decimals, so 0.45 becomes "(0.45)".
        var profileSettings = ppp.vignette.settings;
        profileSettings.intensity = value;
        ppp.vignette.settings = profileSettings;
        txtVignette.text = $"{ScriptLocalization.Get("MainMenu/Vignette")} ({value:N2})";
    }
    
    private void sliBloom_OnValueChanged(float value)
    {
        tmpBloomIntensity = value;
        SetBloomIntensity(value);
    }

    public void SetBloomIntensity(float value)
    {
        var profileSettings = ppp.bloom.settings;
        // Same copy, change and assign-back pattern, with the intensity nested one level deeper.
        profileSettings.bloom.intensity = value;
        ppp.bloom.settings = profileSettings;
        txtBloom.text = $"{ScriptLocalization.Get("MainMenu/Bloom")} ({value:N2})";
    }
    
    private void tglUI_OnValueChanged(bool isOn)
    {
        // Every toggle handler uses this pattern: it records the choice for later sessions, then
        // applies it now.
        tmpUI = isOn;
        SetUI(isOn);
    }

    public void SetUI(bool isOn)
    {
        if (isOn) UIManager.instance.ShowUI();
        else UIManager.instance.HideUI();
    }

    private void tglAntialiasing_OnValueChanged(bool isOn)
    {
        tmpAntialiasing = isOn;
        SetAntialiasing(isOn);
    }

    public void SetAntialiasing(bool isOn)
    {
        ppp.antialiasing.enabled = isOn;
    }
    
    private void tglBloom_OnValueChanged(bool isOn)
    {
        tmpBloom = isOn;
        SetBloom(isOn);
    }

    public void SetBloom(bool isOn)
    {
        ppp.bloom.enabled = isOn;
    }

    private void tglVignetting_OnValueChanged(bool isOn)
    {
        tmpVignetting = isOn;
        SetVignetting(isOn);
    }
    
    public void SetVignetting(bool isOn)
    {
        ppp.vignette.enabled = isOn;
    }
}
