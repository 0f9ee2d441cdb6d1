/*
 * Builds and drives the main-menu settings window, with Video (Basic and Advanced), Audio,
 * Controls and Hotkeys tabs. Init must run once before the window is opened. It syncs the profile
 * with the current graphics, creates the dropdown popups, wires every control, loads profile
 * values into the controls, and then hides the window. Most handlers apply a change at once to the
 * graphics, post-processing, sound mixer or input manager. They also write it to the shared
 * profile and set _saveProfileOnClose, so CloseWindow saves the profile. Fullscreen, aspect ratio
 * and resolution are only staged, and Apply commits them. OpenWindow and CloseWindow register and
 * unregister the Cancel key handler, and the close animation's callback completes the hide.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using TMPro;

/// <summary>
/// Init gets the Animator with GetComponent, and OpenWindow and CloseWindow drive it, so the
/// attribute makes Unity add one whenever this component is added.
/// </summary>
[RequireComponent(typeof(Animator))]
public class OptionsWindowManager : MainMenuUIWindow
{
    #region Variables
    #region SerializedFields
    /// <summary>
    /// This object is shown whenever this window is hidden and hidden while it is open. Init,
    /// OpenWindow, ResetWindow and OnCloseWindowExit always switch it opposite to gameObject.
    /// </summary>
    [SerializeField]
    private GameObject _ClosedWindow;
    /// <summary>
    /// Each tab toggle's handler activates its matching content object. The Default button uses
    /// that active state to decide which tab it resets.
    /// </summary>
    [SerializeField]
    private Toggle _TglVideo;
    [SerializeField]
    private GameObject _VideoContent;
    [SerializeField]
    private Toggle _TglAudio;
    [SerializeField]
    private GameObject _AudioContent;
    [SerializeField]
    private Toggle _TglControls;
    [SerializeField]
    private GameObject _ControlsContent;
    [SerializeField]
    private Toggle _TglHotkeys;
    [SerializeField]
    private GameObject _HotkeysContent;
    [SerializeField]
    private Button _BtnClose;
    [SerializeField]
    private Button _BtnDefault;
    [SerializeField]
    private Button _BtnApply;
    /// <summary>
    /// This is the Apply button's container. It is visible only while both the Video tab and its
    /// Basic subtab are on, because Apply commits only the Basic settings: fullscreen, aspect ratio
    /// and resolution.
    /// </summary>
    [SerializeField]
    private GameObject _ApplyButtonGO;

    [Header("Basic Video Settings")]
    [SerializeField]
    private Toggle _TglVideoBasic;
    [SerializeField]
    private Toggle _TglVideoAdvanced;
    [SerializeField]
    private GameObject _BasicContent;
    [SerializeField]
    private GameObject _AdvancedContent;

    /// <summary>
    /// Init instantiates the prefab of each non-null instantiator and takes its DropdownPopup. When
    /// an instantiator is unassigned the dropdown stays null, and the matching setup block in Init
    /// is skipped.
    /// </summary>
    [SerializeField]
    private PrefabInstantiator _AspectRatioInstatiator;
    [SerializeField]
    [Tooltip("Toggle where the dropdown popup will be shown.")]
    private Toggle _TglAspectRatioDropdown;
    [SerializeField]
    private TextMeshProUGUI _AspectRatioDropdownLable;
    [SerializeField]
    private PrefabInstantiator _ScreenResolutionInstatiator;
    [Tooltip("Toggle where the dropdown popup will be shown.")]
    [SerializeField]
    private Toggle _TglScreenResolutionDropdown;
    [SerializeField]
    private TextMeshProUGUI _ScreenResolutionDropdownLable;
    [SerializeField]
    private Toggle _TglFullScreen;
    [SerializeField]
    private TextMeshProUGUI _TxtFullScreenState;
    [SerializeField]
    private PrefabInstantiator _DisplaysInstatiator;
    [Tooltip("Toggle where the dropdown popup will be shown.")]
    [SerializeField]
    private Toggle _TglDisplaysDropdown;
    [SerializeField]
    private TextMeshProUGUI _DisplaysDropdownLable;

    [Header("Advanced Video Settings")]
    [SerializeField]
    private QualityPreset[] _PresetArray;
    [SerializeField]
    private PrefabInstantiator _QualityInstatiator;
    [Tooltip("Toggle where the dropdown popup will be shown.")]
    [SerializeField]
    private Toggle _TglQualityDropdown;
    [SerializeField]
    private TextMeshProUGUI _QualityDropdownLable;
    [SerializeField]
    private PrefabInstantiator _VSyncInstatiator;
    [SerializeField]
    private Toggle _TglVSyncDropdown;
    [SerializeField]
    private TextMeshProUGUI _TxtVSyncLable;
    [SerializeField]
    private Toggle _TglShadows;
    [SerializeField]
    private TextMeshProUGUI _TxtShadowsState;
    [SerializeField]
    private Toggle _TglAntialising;
    [SerializeField]
    private TextMeshProUGUI _TxtAntialisingState;
    [SerializeField]
    private Toggle _TglBloom;
    [SerializeField]
    private TextMeshProUGUI _TxtBloomState;
    [SerializeField]
    private PrefabInstantiator _TerrainPixelErrorInstantiator;
    [Tooltip("Toggle where the dropdown popup will be shown.")]
    [SerializeField]
    private Toggle _TglTerrainPixelErrorDropdown;
    [SerializeField]
    private TextMeshProUGUI _TerrainPixelErrorDropdownLable;
    /// <summary>
    /// Holds localization keys in the Inspector. Init overwrites each entry in place with its
    /// localized text, so the array then holds display strings.
    /// </summary>
    [SerializeField]
    private string[] _TerrainPixelErrorTextArray;
    /// <summary>
    /// Runs parallel to _TerrainPixelErrorTextArray. The dropdown index picks the entry stored as
    /// actualTerrainPixelError, so every index the dropdown or the profile can hold must exist
    /// here.
    /// </summary>
    [SerializeField]
    private float[] _TerrainPixelErrorValueArray;    
    [SerializeField]
    private Toggle _TglTerrainBasemapDistance;
    [SerializeField]
    private TextMeshProUGUI _TxtTerrainBasemapDistanceState;
    /// <summary>
    /// x is the basemap distance used when the toggle is off, and y is the distance used when it is
    /// on. Both default to zero until set in the Inspector.
    /// </summary>
    [SerializeField]
    private Vector2 _TerrainBasemapDistanceOnOffValue = Vector2.zero;

    [SerializeField]
    private Toggle _TglFPSCounter;
    [SerializeField]
    private TextMeshProUGUI _TxtFPSCounterState;

    [Header("Audio Settings")]
    [SerializeField]
    private Slider _SliMasterVolume;
    [SerializeField]
    private Slider _SliMusicVolume;
    [SerializeField]
    private Slider _SliSFXVolume;
    [SerializeField]
    private Slider _SliAmbientVolume;
    [SerializeField]
    private Slider _SliVoiceVolume;
    [SerializeField]
    private Slider _SliUIVolume;

    [Header("Controls Settings")]
    [SerializeField]
    private Slider _SliMouseCameraDragSpeed;
    [SerializeField]
    private Slider _SliMouseCameraRotateSpeed;
    [SerializeField]
    private Slider _SliMouseCameraZoomSpeed;
    [SerializeField]
    private Slider _SliEdgeScrollSpeed;
    [SerializeField]
    private Slider _SliKeysCameraDragSpeed;
    [SerializeField]
    private Toggle _TglEdgeScrollEnabled;
    [SerializeField]
    private TextMeshProUGUI _TxtEdgeScrollEnabledState;

    [Header("Hotkeys Settings")]
    [SerializeField]
    private GameObject _KeybindingTemplate;
    [SerializeField]
    private GridLayoutGroup _KeybindingContent;
    [SerializeField]
    private TextMeshProUGUI _TxtSaveUnityBinding;
    [SerializeField]
    private TextMeshProUGUI _TxtSaveMapPositionBinding;
    #endregion SerializedFields

    #region Private
    private Animator _Animator;
    private MainMenuUIManager _UIManager;

    /// <summary>
    /// Any handler that changes a profile value sets this, and Init sets it on first run.
    /// CloseWindow saves the profile when it is true.
    /// </summary>
    private bool _saveProfileOnClose = false;
    /// <summary>
    /// Set when CloseWindow starts the close animation, so repeated Cancel presses or clicks do
    /// nothing. OpenWindow, ResetWindow and OnCloseWindowExit clear it.
    /// </summary>
    private bool _windowClosing = false;

    /// <summary>
    /// Indexed by (int)EKeyBinding and sized from InputManager.BindingArray. Entries stay null for
    /// bindings without a row: None, null or non-rebindable bindings. Every loop over it checks for
    /// null.
    /// </summary>
    private KeyBindingInputField[] _KeyBindingInputFieldArray;

    private DropdownPopup _AspectRatioDropdown;
    private DropdownPopup _ScreenResolutionDropdown;
    private DropdownPopup _QualityDropdown;
    private DropdownPopup _VSyncDropdown;
    private DropdownPopup _DisplaysDropdown;
    private DropdownPopup _TerrainPixelErrorDropdown;

    /// <summary>
    /// Holds one entry per quality level: the shadow quality that level produced when first seen.
    /// Null means not seen yet, which is why the type is nullable, so that "unknown" differs from
    /// Disable. Init seeds the current level, and OnQualityValueChanged_Handler fills each other
    /// level the first time it is selected.
    /// </summary>
    private ShadowQuality?[] _ShadowQualityArray;
    #endregion Private
    #endregion Variables

    #region Methods
    #region Public
    /// <summary>
    /// A profile quality of -1 marks a profile that has never stored graphics settings. Otherwise
    /// the stored quality is pushed to the graphics. On first run, the live graphics and
    /// post-processing state becomes both the defaults and the current profile values, and the
    /// profile is flagged for saving. Example: if the graphics report quality 2 with shadows Hard,
    /// then defaultQuality and quality become 2, and defaultShadows and shadows become true.
    /// </summary>
    public override void Init(MainMenuUIManager Manager)
    {
        // Initialization
        _UIManager = Manager;
        _Animator = GetComponent<Animator>();

        // Setup profile
        if (_UIManager.Logic.Profile.quality != -1)
        {
            // Setup profile values only first time. Just synchronize actual graphics with profile.
            _UIManager.Graphics.Quality = _UIManager.Logic.Profile.quality;
        }
        else
        {
            // Get actual graphics values as default values.
            _UIManager.Logic.Profile.defaultQuality = _UIManager.Graphics.Quality;
            _UIManager.Logic.Profile.defaultVSync = _UIManager.Graphics.VSync;
            _UIManager.Logic.Profile.defaultShadows = (_UIManager.Graphics.Shadows != ShadowQuality.Disable);
            _UIManager.Logic.Profile.defaultAntialising = _UIManager.Logic.PPP.antialiasing.enabled;
            _UIManager.Logic.Profile.defaultBloom = _UIManager.Logic.PPP.bloom.enabled;
            
            // Set profile values from default values.
            _UIManager.Logic.Profile.quality = _UIManager.Logic.Profile.defaultQuality;
            _UIManager.Logic.Profile.vSync = _UIManager.Logic.Profile.defaultVSync;
            _UIManager.Logic.Profile.shadows = _UIManager.Logic.Profile.defaultShadows;
            _UIManager.Logic.Profile.antialising = _UIManager.Logic.Profile.defaultAntialising;
            _UIManager.Logic.Profile.bloom = _UIManager.Logic.Profile.defaultBloom;

            // Set the flag for saving.
            _saveProfileOnClose = true;
        }

        // Sized to the number of quality levels. Only the current level's shadow quality is known
        // at this point, so every other entry stays null.
        _ShadowQualityArray = new ShadowQuality?[_UIManager.Graphics.QualityNameArray.Length];
        _ShadowQualityArray[_UIManager.Graphics.Quality] = _UIManager.Graphics.Shadows;

        // Inject prefabs
        if (_QualityInstatiator != null)
        {
            _QualityDropdown = _QualityInstatiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        if (_VSyncInstatiator != null)
        {
            _VSyncDropdown = _VSyncInstatiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        if (_AspectRatioInstatiator != null)
        {
            _AspectRatioDropdown = _AspectRatioInstatiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        if (_DisplaysInstatiator != null)
        {
            _DisplaysDropdown = _DisplaysInstatiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        if (_ScreenResolutionInstatiator != null)
        {
            _ScreenResolutionDropdown = _ScreenResolutionInstatiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        if (_TerrainPixelErrorInstantiator != null)
        {
            _TerrainPixelErrorDropdown = _TerrainPixelErrorInstantiator.InstantiatePrefab().GetComponent<DropdownPopup>();
        }

        // Window close
        if (_BtnClose != null)
        {
            _BtnClose.onClick.AddListener(OnCloseClick_Handler);
        }
        // Each tab toggle is set and then its handler is called directly. Toggle.isOn raises
        // onValueChanged only when the value actually changes, so the direct call makes the
        // content visibility match even when the toggle already had that value. The Video handler
        // also calls UpdateApplyButton, which reads the dropdowns, so the prefabs above must be
        // instantiated first.
        if (_TglVideo != null)
        {
            _TglVideo.onValueChanged.AddListener(OnVideoValueChanged_Handler);
            // Content
            _TglVideo.isOn = true;
            OnVideoValueChanged_Handler(true);
        }
        if (_TglAudio != null)
        {
            _TglAudio.onValueChanged.AddListener(OnAudioValueChanged_Handler);
            // Content
            _TglAudio.isOn = false;
            OnAudioValueChanged_Handler(false);
        }
        if (_TglControls != null)
        {
            _TglControls.onValueChanged.AddListener(OnControlsValueChanged_Handler);
            // Content
            _TglControls.isOn = false;
            OnControlsValueChanged_Handler(false);
        }
        if (_TglHotkeys != null)
        {
            _TglHotkeys.onValueChanged.AddListener(OnHotkeysValueChanged_Handler);
            // Content
            _TglHotkeys.isOn = false;
            OnHotkeysValueChanged_Handler(false);
        }
        if (_BtnApply != null)
        {
            _BtnApply.onClick.AddListener(OnApplyClick_Handler);
        }
        if (_BtnDefault != null)
        {
            _BtnDefault.onClick.AddListener(OnDefaultClick_Handler);
        }

        // Audio
        if (_SliMasterVolume != null)
        {
            // The listener is attached before the profile value is assigned. If the assignment
            // changes the slider, the handler pushes the volume to the mixer. Because the value
            // equals the profile's, no save is flagged. A profile value outside the slider's range
            // is clamped by the slider, and the handler then stores the clamped value and flags a
            // save.
            _SliMasterVolume.onValueChanged.AddListener(OnMasterVolumeChanged_Handler);
            // Content
            _SliMasterVolume.value = Manager.Logic.Profile.masterVolume;
        }
        if (_SliMusicVolume != null)
        {
            _SliMusicVolume.onValueChanged.AddListener(OnMusicVolumeChanged_Handler);
            // Content
            _SliMusicVolume.value = Manager.Logic.Profile.musicVolume;
        }
        if (_SliSFXVolume != null)
        {
            _SliSFXVolume.onValueChanged.AddListener(OnSFXVolumeChanged_Handler);
            // Content
            _SliSFXVolume.value = Manager.Logic.Profile.sfxVolume;
        }
        if (_SliAmbientVolume != null)
        {
            _SliAmbientVolume.onValueChanged.AddListener(OnAmbientVolumeChanged_Handler);
            // Content
            _SliAmbientVolume.value = Manager.Logic.Profile.ambientVolume;
        }
        if (_SliVoiceVolume != null)
        {
            _SliVoiceVolume.onValueChanged.AddListener(OnVoiceVolumeChanged_Handler);
            // Content
            _SliVoiceVolume.value = Manager.Logic.Profile.voiceVolume;
        }
        if (_SliUIVolume != null)
        {
            _SliUIVolume.onValueChanged.AddListener(OnUIVolumeChanged_Handler);
            // Content
            _SliUIVolume.value = Manager.Logic.Profile.UIVolume;
        }

        // Controls
        if (_SliMouseCameraDragSpeed != null)
        {
            // Follows the same order as the audio sliders: listener first, then the profile value,
            // so a changed value reaches the handler but does not flag a save.
            _SliMouseCameraDragSpeed.onValueChanged.AddListener(OnMouseCameraDragSpeedChanged_Handler);
            // Content
            _SliMouseCameraDragSpeed.value = Manager.Logic.Profile.mouseCameraDragSpeed;
        }
        if (_SliMouseCameraRotateSpeed != null)
        {
            _SliMouseCameraRotateSpeed.onValueChanged.AddListener(OnMouseCameraRotateSpeedChanged_Handler);
            // Content
            _SliMouseCameraRotateSpeed.value = Manager.Logic.Profile.mouseCameraRotateSpeed;
        }
        if (_SliMouseCameraZoomSpeed != null)
        {
            _SliMouseCameraZoomSpeed.onValueChanged.AddListener(OnMouseCameraZoomSpeedChanged_Handler);
            // Content
            _SliMouseCameraZoomSpeed.value = Manager.Logic.Profile.mouseCameraZoomSpeed;
        }
        if (_SliEdgeScrollSpeed != null)
        {
            _SliEdgeScrollSpeed.onValueChanged.AddListener(OnEdgeScrollSpeedChanged_Handler);
            // Content
            _SliEdgeScrollSpeed.value = Manager.Logic.Profile.edgeScrollSpeed;
        }
        if (_SliKeysCameraDragSpeed != null)
        {
            _SliKeysCameraDragSpeed.onValueChanged.AddListener(OnKeysCameraDragSpeedChanged_Handler);
            // Content
            _SliKeysCameraDragSpeed.value = Manager.Logic.Profile.keysCameraDragSpeed;
        }

        // Video - Basic settings
        if (_TglVideoBasic != null && _BasicContent != null)
        {
            // Basic starts on and Advanced off. Content visibility is set directly here rather
            // than through the handlers.
            _TglVideoBasic.onValueChanged.AddListener(OnBasicValueChanged_Handler);
            // Content
            _TglVideoBasic.isOn = true;
            _BasicContent.SetActive(_TglVideoBasic.isOn);
        }
        if (_TglVideoAdvanced != null && _AdvancedContent != null)
        {
            _TglVideoAdvanced.onValueChanged.AddListener(OnAdvancedValueChanged_Handler);
            // Content
            _TglVideoAdvanced.isOn = false;
            _AdvancedContent.SetActive(_TglVideoAdvanced.isOn);
        }
        if (_TglFullScreen != null ) 
        {
            _TglFullScreen.onValueChanged.AddListener(OnFullScreenValueChanged_Handler);
            // Content
            _TglFullScreen.isOn = _UIManager.Graphics.IsFullScreen;
        }

        // Video - Advanced settings
        if (_TglShadows != null)
        {
            _TglShadows.onValueChanged.AddListener(OnShadowsValueChanged_Handler);
            // Content
            _TglShadows.isOn = _UIManager.Logic.Profile.shadows;            
            // Shadows can be toggled unless the current level is recorded as producing no shadows.
            // The entry was just seeded from the live graphics, so if the game started with
            // shadows Disabled, the toggle is locked.
            _TglShadows.interactable = (_ShadowQualityArray[_UIManager.Graphics.Quality] != ShadowQuality.Disable) || _ShadowQualityArray[_UIManager.Graphics.Quality] == null;
            // Called directly because setting isOn may not raise the event. This writes the label
            // and applies the shadow quality recorded for the current level, or Disable.
            OnShadowsValueChanged_Handler(_TglShadows.isOn);

        }
        if (_TglAntialising != null)
        {
            _TglAntialising.onValueChanged.AddListener(OnAntialisingValueChanged_Handler);
            // Content
            _TglAntialising.isOn = _UIManager.Logic.Profile.antialising;
            OnAntialisingValueChanged_Handler(_TglAntialising.isOn);
        }
        if (_TglBloom != null)
        {
            _TglBloom.onValueChanged.AddListener(OnBloomValueChanged_Handler);
            // Content
            _TglBloom.isOn = _UIManager.Logic.Profile.bloom;
            OnBloomValueChanged_Handler(_TglBloom.isOn);
        }
        if (_TglTerrainBasemapDistance != null)
        {
            _TglTerrainBasemapDistance.onValueChanged.AddListener(OnTerrainBasemapDistanceValueChanged_handler);
            //Content
            _TglTerrainBasemapDistance.isOn = _UIManager.Logic.Profile.terrainBasemapDistance;
            // The handler below updates actualTerrainBasemapDistance only when the toggle differs
            // from the profile. The toggle was just loaded from the profile, so the actual
            // distance is computed here instead. Example: with the toggle on and the value (0,
            // 500), the distance is 500.
            _UIManager.Logic.Profile.actualTerrainBasemapDistance = _TglTerrainBasemapDistance.isOn ? _TerrainBasemapDistanceOnOffValue.y : _TerrainBasemapDistanceOnOffValue.x;
            OnTerrainBasemapDistanceValueChanged_handler(_TglTerrainBasemapDistance.isOn);
        }
        if (_TglEdgeScrollEnabled != null)
        {
            _TglEdgeScrollEnabled.onValueChanged.AddListener(OnEdgeScrollEnabledValueChanged_Handler);
            //Content
            _TglEdgeScrollEnabled.isOn = _UIManager.Logic.Profile.edgeScrollEnabled;
            OnEdgeScrollEnabledValueChanged_Handler(_TglEdgeScrollEnabled.isOn);
        }
        if (_TglFPSCounter != null)
        {
            _TglFPSCounter.onValueChanged.AddListener(OnFPSCounterValueChanged_Handler);
            // Content
            _TglFPSCounter.isOn = _UIManager.Logic.Profile.fpsCunterShown;
            OnFPSCounterValueChanged_Handler(_TglFPSCounter.isOn);
        }

        // Video - Refresh dropdowns
        if (_AspectRatioDropdown != null)
        {
            // Items are generated before the event is subscribed, so any change event raised while
            // the list is built does not reach the handler.
            _AspectRatioDropdown.Init(_TglAspectRatioDropdown, _AspectRatioDropdownLable);
            _AspectRatioDropdown.GenerateDropdownItems(_UIManager.Graphics.AspectRatioNameArray, _UIManager.Graphics.CurrentAspectRatio);
            _AspectRatioDropdown.OnDropdownValueChanged += OnAspectRatioValueChanged_Handler;
        }
        if (_ScreenResolutionDropdown != null)
        {
            _ScreenResolutionDropdown.Init(_TglScreenResolutionDropdown, _ScreenResolutionDropdownLable);
            // The resolution list depends on the aspect ratio, so it is built for the currently
            // applied ratio, with the current resolution selected.
            _ScreenResolutionDropdown.GenerateDropdownItems(_UIManager.Graphics.GetResolutionArray(_UIManager.Graphics.CurrentAspectRatio), _UIManager.Graphics.CurrentResolution);
            _ScreenResolutionDropdown.OnDropdownValueChanged += OnScreenResolutionValueChanged_Handler;
        }
        if (_DisplaysDropdown != null)
        {
            _DisplaysDropdown.Init(_TglDisplaysDropdown, _DisplaysDropdownLable);
            _DisplaysDropdown.GenerateDropdownItems(_UIManager.Graphics.DisplayNameArray, _UIManager.Graphics.ActiveDisplayNumber);
            // Choosing a display only works in fullscreen, so the dropdown starts disabled in
            // windowed mode. OnApplyClick_Handler and OnDefaultClick_Handler switch it as
            // fullscreen changes.
            if (!_UIManager.Graphics.IsFullScreen)
            {
                _DisplaysDropdown.DisableDropdown();
            }
            _DisplaysDropdown.OnDropdownValueChanged += OnDisplaysValueChanged_Handler;
        }
        if (_QualityDropdown != null)
        {
            _QualityDropdown.Init(_TglQualityDropdown, _QualityDropdownLable);
            _QualityDropdown.GenerateDropdownItems(_UIManager.Graphics.QualityNameArray, _UIManager.Graphics.Quality);
            _QualityDropdown.OnDropdownValueChanged += OnQualityValueChanged_Handler;
        }
        if (_VSyncDropdown != null)
        {
            _VSyncDropdown.Init(_TglVSyncDropdown, _TxtVSyncLable);
            // The item order Off, On, Half makes the dropdown index equal the VSync value passed
            // to the graphics and stored in the profile: 0 is Off, 1 is On and 2 is Half.
            _VSyncDropdown.GenerateDropdownItems(new string[] { I2.Loc.ScriptLocalization.Get("MainMenu/Off"), I2.Loc.ScriptLocalization.Get("MainMenu/On"), I2.Loc.ScriptLocalization.Get("MainMenu/Half") }, _UIManager.Logic.Profile.vSync);
            _VSyncDropdown.OnDropdownValueChanged += OnVSyncValueChanged_Handler;
            // Called directly so the profile's VSync is applied to the graphics even though no
            // selection event fired.
            OnVSyncValueChanged_Handler(_UIManager.Logic.Profile.vSync);
        }
        if (_TerrainPixelErrorDropdown != null)
        {
            _TerrainPixelErrorDropdown.Init(_TglTerrainPixelErrorDropdown, _TerrainPixelErrorDropdownLable);

			// Localizes the keys in place. Running this loop a second time would look up the
			// already localized strings as keys, which is why Init must run only once.
			for (int i = 0; i < _TerrainPixelErrorTextArray.Length; ++i)
			{
                _TerrainPixelErrorTextArray[i] = I2.Loc.ScriptLocalization.Get(_TerrainPixelErrorTextArray[i]);
			}

            _TerrainPixelErrorDropdown.GenerateDropdownItems(_TerrainPixelErrorTextArray, _UIManager.Logic.Profile.terrainPixelError);
            // The stored dropdown index doubles as an index into the value array, so the profile's
            // terrainPixelError must lie within _TerrainPixelErrorValueArray.
            _UIManager.Logic.Profile.actualTerrainPixelError = _TerrainPixelErrorValueArray[_UIManager.Logic.Profile.terrainPixelError];
            _TerrainPixelErrorDropdown.OnDropdownValueChanged += OnTerrainPixelErrorChanged_Handler;
        }

        if (_TxtSaveUnityBinding != null)
        {
            _TxtSaveUnityBinding.text = I2.Loc.ScriptLocalization.Get("Controls/SaveStructureKey");
        }
        if (_TxtSaveMapPositionBinding != null)
        {
            _TxtSaveMapPositionBinding.text = I2.Loc.ScriptLocalization.Get("Controls/SaveMapPositionKey");
        }

        // Hotkeys content
        InitHotkeysContent();
        // First update of apply button.
        UpdateApplyButton();
        // Set visibility.
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);
    }

    /// <summary>
    /// Shows the window and starts listening for Cancel. The Animator update evaluates the entry
    /// state at time zero, so the open animation starts from its first frame rather than a leftover
    /// pose.
    /// </summary>
    public override void OpenWindow()
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        _ClosedWindow.SetActive(false);
        // Set it to first keyframe.
        _Animator.Update(0f);
        _windowClosing = false;
        MainMenuUIManager.KeyDownControlAdd(InputControl);
    }

    /// <summary>
    /// Hides the window at once, without the close animation, the manager notification or the
    /// profile save that CloseWindow and OnCloseWindowExit perform.
    /// </summary>
    public override void ResetWindow()
    {
        _windowClosing = false;
        MainMenuUIManager.KeyDownControlRemove(InputControl);
        _ClosedWindow.SetActive(true);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the close transition from wherever the current clip has reached, mirrored. An open
    /// clip at normalized time 0.3 starts the close clip at 0.7, so only the remaining 0.3 plays.
    /// Normalized time reaches 1 or more once a clip finishes, and the Max call clamps the start to
    /// 0 in that case. If neither the open nor the fade-in state is playing, no clip is started.
    /// The profile is saved here, when closing begins, not when the animation ends.
    /// </summary>
    public override void CloseWindow()
    {
        if (_windowClosing)
            return;
        _windowClosing = true;
        MainMenuUIManager.KeyDownControlRemove(InputControl);
        // Trigger close animation.
        float currentClipTime = _Animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        float deltaClipTime = Mathf.Max(1.0f - currentClipTime, 0.0f);
        var hash = _Animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        if (hash == openWindowClip)
        {
            _Animator.Play(closeWindowClip, 0, deltaClipTime);
        }
        else if (hash == fadeInContent)
        {
            _Animator.Play(fadeOutContent, 0, deltaClipTime);
        }
        // Save profile if needed.
        if (_saveProfileOnClose == true)
        {
            _UIManager.Logic.Profile.Save();
        }
    }
    #endregion

    #region Private    
    // Hotkeys
    /// <summary>
    /// This method iterates all key bindings and instantiates its input field
    /// for the list.
    /// </summary>
    private void InitHotkeysContent()
    {
        // The key bindings come from InputManager, so it must be initialized before Init. If it is
        // not, no rows are built and _KeyBindingInputFieldArray stays null.
        if (!InputManager.IsInitialized)
        {
            Log.Warning("Trying to create hotkeys content before the input manager was initialized!");
            return;
        }

        // The template stays inactive, and only its clones are activated, so the template itself
        // never shows as a row.
        _KeybindingTemplate.SetActive(false);        

        // Get bindings.
        Binding[] bindingArray = InputManager.DefaultBindingArray;
        // Store reference for synchronization.
        _KeyBindingInputFieldArray = new KeyBindingInputField[InputManager.BindingArray.Length];

        // The row count starts with the children already under the content, minus one. Those
        // existing rows count toward the height computed below, because the layout group has not
        // rebuilt yet.
        int size = 0;

        // Add this because layout rebuild gets delayed.
        size += _KeybindingContent.transform.childCount - 1;

        // Lets generage all bindings from the last to the first.
        // We go this way because this view is displayed from top to bottom, but child objects in the transform are shown from bottom to top.
        for (int i = bindingArray.Length - 1; i >= 0; i--)
        {
            // Rows are built only for non-null, rebindable bindings that have a real key binding,
            // so those gaps stay null in _KeyBindingInputFieldArray.
            if (bindingArray[i] is null == true || bindingArray[i].KeyBinding == EKeyBinding.None || bindingArray[i].rebindable == false)
            {
                continue;
            }

            // With the reverse loop and SetAsFirstSibling, the final order matches bindingArray.
            // For bindings A, B, C, C is placed first, then B goes before it, then A before B,
            // giving A, B, C.
            GameObject newInputField = Instantiate(_KeybindingTemplate, _KeybindingContent.transform);
            // Move the template to first sibling because the order in the transform is bottom to top.
            newInputField.transform.SetAsFirstSibling();
            // Rename for easy debugging.
            newInputField.name = bindingArray[i].KeyBinding.ToString();

            // Setup input field
            KeyBindingInputField newInputFieldScript = newInputField.GetComponentInChildren<KeyBindingInputField>();
            // Use alternative binding. The default one if no alternative declared.
            newInputFieldScript.Init(InputManager.LookupBinding(bindingArray[i].KeyBinding).KeyCodeArray);
            // Use alternative description.
            SetDescription(bindingArray[i].KeyBinding, newInputFieldScript);

            // Enable the game object.
            newInputField.SetActive(true);

            // Make a local copy of the key for the event trigger
            // This index is the _KeyBindingInputFieldArray index and also the Binding enum index.
            int index = (int)bindingArray[i].KeyBinding;
            // The lambda captures the per-iteration index rather than the loop variable i, which
            // is shared across iterations and would end at -1.
            newInputFieldScript.OnKeyBindingChanged += ((KeyCode[] KeyCodeArray, KeyCode[] OldKeyCodeArray) => OnKeyBindingChanged_Handler(KeyCodeArray, OldKeyCodeArray, index));

            // Store reference for synchronization.
            _KeyBindingInputFieldArray[index] = newInputFieldScript;

            // Size for content.
            size++;
        }

        // The width is reduced to just the horizontal padding. The height fits every row: cell
        // height times the row count, plus top and bottom padding. Example: 20 rows of 40 with
        // padding 10 and 10 gives 820.
        Vector2 sizeVector = _KeybindingContent.transform.GetComponent<RectTransform>().sizeDelta;
        sizeVector.x = _KeybindingContent.padding.left + _KeybindingContent.padding.right;
        sizeVector.y = _KeybindingContent.cellSize.y * size + _KeybindingContent.padding.top + _KeybindingContent.padding.bottom;
        _KeybindingContent.transform.GetComponent<RectTransform>().sizeDelta = sizeVector;
    }

    /// <summary>
    /// Numbered bindings share one localized text. The final digit is stripped, "X" is appended to
    /// form the key, and the digit goes into the {[NUM]} placeholder. Example: SaveUnit3 looks up
    /// "Controls/SaveUnitX" and replaces {[NUM]} with "3". This works only because every listed
    /// name ends in exactly one digit. Any other binding uses "Controls/" plus its name.
    /// </summary>
    private void SetDescription(EKeyBinding keybind, KeyBindingInputField inputField)
    {
        switch (keybind) {
            case EKeyBinding.SaveMapPosition1:
            case EKeyBinding.GoToMapPosition1:
            case EKeyBinding.SaveMapPosition2:
            case EKeyBinding.GoToMapPosition2:
            case EKeyBinding.SaveMapPosition3:
            case EKeyBinding.GoToMapPosition3:
            case EKeyBinding.SaveMapPosition4:
            case EKeyBinding.GoToMapPosition4:
            case EKeyBinding.SaveUnit1:
            case EKeyBinding.SelectUnit1:
            case EKeyBinding.SaveUnit2:
            case EKeyBinding.SelectUnit2:
            case EKeyBinding.SaveUnit3:
            case EKeyBinding.SelectUnit3:
            case EKeyBinding.SaveUnit4:
            case EKeyBinding.SelectUnit4:
            case EKeyBinding.SaveUnit5:
            case EKeyBinding.SelectUnit5:
            case EKeyBinding.SaveUnit6:
            case EKeyBinding.SelectUnit6:
            case EKeyBinding.SaveUnit7:
            case EKeyBinding.SelectUnit7:
            case EKeyBinding.SaveUnit8:
            case EKeyBinding.SelectUnit8:
            case EKeyBinding.SaveUnit9:
            case EKeyBinding.SelectUnit9:
            case EKeyBinding.SaveUnit0:
            case EKeyBinding.SelectUnit0:
                string enumName = keybind.ToString();
                // Get numbers
                char enumNumber = enumName[enumName.Length - 1];
                // Remove numbers form the name
                enumName = enumName.Remove(enumName.Length - 1, 1);
                string enumLocalized = I2.Loc.ScriptLocalization.Get("Controls/" + enumName + "X");
                // Replece the number
                enumLocalized = enumLocalized.Replace("{[NUM]}", enumNumber.ToString());
                inputField.SetDescription(enumLocalized);
            break;
            default:
                inputField.SetDescription(I2.Loc.ScriptLocalization.Get("Controls/" + keybind.ToString()));
            break;
        }
    }

    /// <summary>
    /// Apply is enabled only when the staged fullscreen, aspect ratio or resolution differs from
    /// what is applied and both dropdowns have a selection (index 0 or more). Example: a resolution
    /// list left with index -1 keeps Apply disabled. Deselecting clears a hover highlight left from
    /// the mouse.
    /// </summary>
    private void UpdateApplyButton()
    {
        bool validateChange = (_TglFullScreen.isOn != _UIManager.Graphics.IsFullScreen) || (!(_AspectRatioDropdown.ItemSelected == _UIManager.Graphics.CurrentAspectRatio)) || (!(_ScreenResolutionDropdown.ItemSelected == _UIManager.Graphics.CurrentResolution));
        bool validateSelections = _AspectRatioDropdown.ItemSelected >= 0 && (!(_ScreenResolutionDropdown.ItemSelected < 0 ));
        _BtnApply.interactable = (validateChange == false) ? false : validateSelections;
        // Force unhighliting for mouse.
        _BtnApply.OnDeselect(null);
    }

    // Event handlers - General
    private void OnOnMonitorChanged_Handler()
    {
        // Refresh the dropdowns
        _AspectRatioDropdown.GenerateDropdownItems(_UIManager.Graphics.AspectRatioNameArray, _UIManager.Graphics.CurrentAspectRatio);
        // Rebuilds both lists for the new monitor, then unsubscribes.
        // OnDisplaysValueChanged_Handler subscribes this only after a monitor switch has started,
        // so each refresh runs once per switch.
        _ScreenResolutionDropdown.GenerateDropdownItems(_UIManager.Graphics.GetResolutionArray(_UIManager.Graphics.CurrentAspectRatio), _UIManager.Graphics.CurrentResolution );
        _UIManager.Graphics.OnMonitorChanged -= OnOnMonitorChanged_Handler;
    }

    private void InputControl()
    {
        // Registered with the manager's key-down list only while the window is open, so Cancel or
        // the controller's B button closes only an open window.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            CloseWindow();
        }
    }

    // Event handlers - Window close
    private void OnCloseClick_Handler()
    {
        CloseWindow();
    }

    // Event handlers - Enables
    private void OnApplyClick_Handler()
    {
        // Commits the staged Basic settings in one call. The display dropdown is enabled only when
        // the result is fullscreen.
        _UIManager.Graphics.SetResolution(_AspectRatioDropdown.ItemSelected, _ScreenResolutionDropdown.ItemSelected, _TglFullScreen.isOn);
        if (_TglFullScreen.isOn)
        {
            _DisplaysDropdown.EnableDropdown();
        }
        else
        {
            _DisplaysDropdown.DisableDropdown();
        }
        _BtnApply.interactable = false;
        // Force unhighliting for mouse.
        _BtnApply.OnDeselect(null);
    }

    /// <summary>
    /// Resets only the tab and subtab currently visible, and leaves every other tab's values alone.
    /// </summary>
    private void OnDefaultClick_Handler()
    {
        if (_VideoContent.activeSelf == true)
        {
            if (_BasicContent.activeSelf == true)
            {
                int DefaultAspectRatio = _UIManager.Graphics.NativeAspetcRatio;
                int DefaultResolution = _UIManager.Graphics.NativeResolution;
                
                // A negative native resolution index means the native mode is not in the list, so
                // nothing is reset.
                if (DefaultResolution < 0)
                {
                    Log.Warning("Native resolution doesn't exist in the array of resolution.");
                }
                else
                {
                    _TglFullScreen.isOn = true;
                    _AspectRatioDropdown.SelectItem(DefaultAspectRatio);
                    // The resolution list is rebuilt for the default aspect ratio with the native
                    // entry selected before ItemSelected is read. SetResolution therefore receives
                    // the native index within that ratio's list. The default is applied at once,
                    // so Apply is disabled afterwards.
                    _ScreenResolutionDropdown.GenerateDropdownItems(_UIManager.Graphics.GetResolutionArray(DefaultAspectRatio), _UIManager.Graphics.NativeResolution);

                    _UIManager.Graphics.SetResolution(_AspectRatioDropdown.ItemSelected, _ScreenResolutionDropdown.ItemSelected, _TglFullScreen.isOn);

                    // Disable / Enable display change.
                    if (_TglFullScreen.isOn)
                    {
                        _DisplaysDropdown.EnableDropdown();
                    }
                    else
                    {
                        _DisplaysDropdown.DisableDropdown();
                    }

                    _BtnApply.interactable = false;
                }
            }
            else if (_AdvancedContent.activeSelf == true)
            {
                // Each profile value is set before its control and handler. Because the handlers
                // flag a save only when a value differs from the profile, the save flag is set
                // explicitly at the end. Quality goes first because its handler applies preset
                // values, which the following defaults then override.
                _UIManager.Logic.Profile.quality = _UIManager.Logic.Profile.defaultQuality;
                _QualityDropdown.SelectItem(_UIManager.Logic.Profile.quality);
                OnQualityValueChanged_Handler(_QualityDropdown.ItemSelected);

                _UIManager.Logic.Profile.vSync = _UIManager.Logic.Profile.defaultVSync;
                _VSyncDropdown.SelectItem(_UIManager.Logic.Profile.vSync);
                OnVSyncValueChanged_Handler(_VSyncDropdown.ItemSelected);
                
                _UIManager.Logic.Profile.shadows = _UIManager.Logic.Profile.defaultShadows;
                _TglShadows.isOn = _UIManager.Logic.Profile.shadows;
                OnShadowsValueChanged_Handler(_TglShadows.isOn);
                
                _UIManager.Logic.Profile.antialising = _UIManager.Logic.Profile.defaultAntialising;
                _TglAntialising.isOn = _UIManager.Logic.Profile.antialising;
                OnAntialisingValueChanged_Handler(_TglAntialising.isOn);

                _UIManager.Logic.Profile.bloom = _UIManager.Logic.Profile.defaultBloom;
                _TglBloom.isOn = _UIManager.Logic.Profile.bloom;
                OnBloomValueChanged_Handler(_TglBloom.isOn);
                
                // The default terrain pixel error index must exist in
                // _TerrainPixelErrorValueArray.
                _UIManager.Logic.Profile.terrainPixelError = PlayerProfile.DEFAULT_TERRAIN_PIXEL_ERROR;
                // Set directly because OnTerrainPixelErrorChanged_Handler updates
                // actualTerrainPixelError only when the index differs from the profile, and the
                // profile was just set.
                _UIManager.Logic.Profile.actualTerrainPixelError = _TerrainPixelErrorValueArray[PlayerProfile.DEFAULT_TERRAIN_PIXEL_ERROR];
                _TerrainPixelErrorDropdown.SelectItem(PlayerProfile.DEFAULT_TERRAIN_PIXEL_ERROR);
                OnTerrainPixelErrorChanged_Handler(_TerrainPixelErrorDropdown.ItemSelected);

                _UIManager.Logic.Profile.terrainBasemapDistance = true;
                _UIManager.Logic.Profile.actualTerrainBasemapDistance = _TerrainBasemapDistanceOnOffValue.y;
                _TglTerrainBasemapDistance.isOn = true;
                OnTerrainBasemapDistanceValueChanged_handler(_TglTerrainBasemapDistance.isOn);

                // The toggle changes before the profile does, so when the profile had the counter
                // on, the handler sees a difference and fires TriggerOnFpsCounterChanged. The
                // profile is set to false afterwards either way.
                _TglFPSCounter.isOn = false;
                OnFPSCounterValueChanged_Handler(_TglFPSCounter.isOn);
                _UIManager.Logic.Profile.fpsCunterShown = false;

                _saveProfileOnClose = true;
            }
        }
        else if (_AudioContent.activeSelf == true)
        {
            // Setting each slider raises its handler, which updates the mixer, rounds the value
            // into the profile and flags a save when the value changed.
            _SliMasterVolume.value = PlayerProfile.DEFAULT_MASTER_VOLUME;
            _SliMusicVolume.value = PlayerProfile.DEFAULT_MUSIC_VOLUME;
            _SliSFXVolume.value = PlayerProfile.DEFAULT_SFX_VOLUME;
            _SliAmbientVolume.value = PlayerProfile.DEFAULT_AMBIENT_VOLUME;
            _SliVoiceVolume.value = PlayerProfile.DEFAULT_VOICE_VOLUME;
            _SliUIVolume.value = PlayerProfile.DEFAULT_UI_VOLUME;
        }
        else if (_ControlsContent.activeSelf == true)
        {
            // Every camera slider returns to the same default sensitivity. Each change reaches its
            // handler, which notifies camera-control listeners.
            _SliMouseCameraDragSpeed.value = PlayerProfile.DEFAULT_SENSITIVITY;
            _SliMouseCameraRotateSpeed.value = PlayerProfile.DEFAULT_SENSITIVITY;
            _SliMouseCameraZoomSpeed.value = PlayerProfile.DEFAULT_SENSITIVITY;
            _SliEdgeScrollSpeed.value = PlayerProfile.DEFAULT_SENSITIVITY;
            _SliKeysCameraDragSpeed.value = PlayerProfile.DEFAULT_SENSITIVITY;
            _TglEdgeScrollEnabled.isOn = PlayerProfile.DEFAULT_EDGE_SCROLL_ENABLED;
        }
        else if (_HotkeysContent.activeSelf == true)
        {
            // Input bindings return to their defaults. Each default set of key codes is then
            // written into its row, looked up by enum value. Bindings without a row are skipped.
            InputManager.SetDefault();

            // Get bindings.
            Binding[] bindingArray = InputManager.DefaultBindingArray;
            for (int i = 0; i < bindingArray.Length; i++)
            {
                if (_KeyBindingInputFieldArray[(int)bindingArray[i].KeyBinding] != null)
                {
                    _KeyBindingInputFieldArray[(int)bindingArray[i].KeyBinding].SetBinding(bindingArray[i].KeyCodeArray);
                }
            }

            _saveProfileOnClose = true;
        }
    }

    // Event handlers - Navigation
    private void OnVideoValueChanged_Handler(bool isOn)
    {
        // The Apply container appears only while both Video and its Basic subtab are on, and the
        // button's enabled state is refreshed whenever Video changes.
        _VideoContent.SetActive(isOn);
        _ApplyButtonGO.SetActive(isOn && _TglVideoBasic.isOn);
        UpdateApplyButton();
    }

    private void OnAudioValueChanged_Handler(bool isOn)
    {
        _AudioContent.SetActive(isOn);
    }

    private void OnControlsValueChanged_Handler(bool isOn)
    {
        _ControlsContent.SetActive(isOn);
    }

    private void OnHotkeysValueChanged_Handler(bool isOn)
    {
        _HotkeysContent.SetActive(isOn);
    }

    // Event handlers - Sliders
    // Audio
    private void OnMasterVolumeChanged_Handler(float value)
    {
        // The mixer receives the raw slider value, but the profile stores it rounded. The
        // comparison is float against int, so a value of 49.6 against a stored 50 counts as a
        // change and stores 50.
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("MasterVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.masterVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.masterVolume = Mathf.RoundToInt(value);
        }
    }

    private void OnMusicVolumeChanged_Handler(float value)
    {
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("MusicVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.musicVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.musicVolume = Mathf.RoundToInt(value);
        }
    }

    private void OnSFXVolumeChanged_Handler(float value)
    {
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("SFXVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.sfxVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.sfxVolume = Mathf.RoundToInt(value);
        }
    }

    private void OnAmbientVolumeChanged_Handler(float value)
    {
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("AmbientVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.ambientVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.ambientVolume = Mathf.RoundToInt(value);
        }
    }

    private void OnVoiceVolumeChanged_Handler(float value)
    {
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("VoiceVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.voiceVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.voiceVolume = Mathf.RoundToInt(value);
        }
    }

    private void OnUIVolumeChanged_Handler(float value)
    {
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("UIVolume", value);
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.UIVolume)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.UIVolume = Mathf.RoundToInt(value);
        }
    }

    // Controls
    private void OnMouseCameraDragSpeedChanged_Handler(float value)
    {
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.mouseCameraDragSpeed)
        {
            // The camera-controls event fires only when the rounded value is actually stored, so
            // dragging within one integer step does not notify listeners repeatedly.
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.mouseCameraDragSpeed = Mathf.RoundToInt(value);
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    private void OnMouseCameraRotateSpeedChanged_Handler(float value)
    {
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.mouseCameraRotateSpeed)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.mouseCameraRotateSpeed = Mathf.RoundToInt(value);
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    private void OnMouseCameraZoomSpeedChanged_Handler(float value)
    {
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.mouseCameraZoomSpeed)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.mouseCameraZoomSpeed = Mathf.RoundToInt(value);
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    private void OnEdgeScrollSpeedChanged_Handler(float value)
    {
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.edgeScrollSpeed)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.edgeScrollSpeed = Mathf.RoundToInt(value);
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    private void OnKeysCameraDragSpeedChanged_Handler(float value)
    {
        // Save profile on close.
        if (value != _UIManager.Logic.Profile.keysCameraDragSpeed)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.keysCameraDragSpeed = Mathf.RoundToInt(value);
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    // Event handlers - Video - Basic & Advanced
    private void OnBasicValueChanged_Handler(bool isOn)
    {
        _BasicContent.SetActive(isOn);
        // Apply concerns only Basic settings, so it is shown with Basic and hidden with Advanced.
        _ApplyButtonGO.SetActive(isOn);
    }

    private void OnAdvancedValueChanged_Handler(bool isOn)
    {
        _AdvancedContent.SetActive(isOn);
        _ApplyButtonGO.SetActive(!isOn);
    }

    private void OnAspectRatioValueChanged_Handler(int i)
    {
        // A new aspect ratio has its own resolution list, so the list is rebuilt with its first
        // entry selected, and Apply is re-evaluated.
        _ScreenResolutionDropdown.GenerateDropdownItems(_UIManager.Graphics.GetResolutionArray(i), 0);
        UpdateApplyButton();
    }

    private void OnScreenResolutionValueChanged_Handler(int i)
    {
        UpdateApplyButton();
    }

    private void OnQualityValueChanged_Handler(int i)
    {
        // Quality is switched first, so the graphics' shadow setting read just below belongs to
        // the new level. That is how an unseen level's entry is filled. Example: first selecting
        // level 2 while it reports Hard stores Hard for level 2.
        _UIManager.Graphics.Quality = i;
        // Conditional override of preset values by the actual value.
        if (_ShadowQualityArray[i] == null)
        {
            _ShadowQualityArray[i] = _UIManager.Graphics.Shadows;
        }
        // Re-applies the selected VSync after the quality switch, so the dropdown's choice stays
        // in effect.
        _UIManager.Graphics.VSync = _VSyncDropdown.ItemSelected;
        
        // Preset values specialization
        if (_ShadowQualityArray[i] == ShadowQuality.Disable)
        {
            _TglShadows.isOn = false;
            OnShadowsValueChanged_Handler(false);
            _TglShadows.interactable = false;
        }
        else
        {
            _TglShadows.isOn = _PresetArray[i].shadows;
            OnShadowsValueChanged_Handler(_PresetArray[i].shadows);
            _TglShadows.interactable = true;
        }

        // Antialiasing, terrain pixel error and basemap distance also follow the preset for the
        // level. The profile's quality is updated last, and only when it changed.
        _TglAntialising.isOn = _PresetArray[i].antialising;
        OnAntialisingValueChanged_Handler(_PresetArray[i].antialising);
        _TerrainPixelErrorDropdown.SelectItem(_PresetArray[i].terrainQuality);
        OnTerrainPixelErrorChanged_Handler(_PresetArray[i].terrainQuality);
        _TglTerrainBasemapDistance.isOn = _PresetArray[i].terrainParallaxMapping;
        OnTerrainBasemapDistanceValueChanged_handler(_PresetArray[i].terrainParallaxMapping);

        if (i != _UIManager.Logic.Profile.quality)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.quality = i;
        }
    }

    private void OnVSyncValueChanged_Handler(int i)
    {
        // The graphics always get the value. The profile and save flag change only when the value
        // differs from the stored one.
        _UIManager.Graphics.VSync = i;
        if (i != _UIManager.Logic.Profile.vSync)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.vSync = i;
        }
    }

    private void OnTerrainPixelErrorChanged_Handler(int i)
    {
        // Stores the index and its mapped value from _TerrainPixelErrorValueArray, then notifies
        // terrain listeners, but only on change. Callers that set the profile first must set
        // actualTerrainPixelError themselves.
        if (i != _UIManager.Logic.Profile.terrainPixelError)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.terrainPixelError = i;
            _UIManager.Logic.Profile.actualTerrainPixelError = _TerrainPixelErrorValueArray[i];
            _UIManager.Logic.Profile.TriggerOnTerrainSettingsChanged();
        }
    }

    private void OnFullScreenValueChanged_Handler( bool isOn )
    {
        // Only updates the label and the Apply state. Fullscreen is committed by Apply.
        _TxtFullScreenState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        UpdateApplyButton();
    }

    private void OnShadowsValueChanged_Handler(bool isOn)
    {
        _TxtShadowsState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        if (isOn)
        {
            // Turning shadows on restores the shadow quality recorded for the current level. Init
            // and OnQualityValueChanged_Handler fill that entry before this runs, so .Value has a
            // value.
            _UIManager.Graphics.Shadows = _ShadowQualityArray[_UIManager.Graphics.Quality].Value;
        }
        else
        {
            _UIManager.Graphics.Shadows = ShadowQuality.Disable;
        }

        if (isOn != _UIManager.Logic.Profile.shadows)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.shadows = isOn;
        }
    }

    private void OnAntialisingValueChanged_Handler(bool isOn)
    {
        _TxtAntialisingState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        _UIManager.Logic.PPP.antialiasing.enabled = isOn;
        if (isOn != _UIManager.Logic.Profile.antialising)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.antialising = isOn;
        }
    }

    private void OnBloomValueChanged_Handler(bool isOn)
    {
        _TxtBloomState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        _UIManager.Logic.PPP.bloom.enabled = isOn;
        if (isOn != _UIManager.Logic.Profile.bloom)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.bloom = isOn;
        }
    }

    private void OnTerrainBasemapDistanceValueChanged_handler(bool isOn)
    {
        _TxtTerrainBasemapDistanceState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        if (isOn != _UIManager.Logic.Profile.terrainBasemapDistance)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.terrainBasemapDistance = isOn;
            // The distance is taken from the toggle's current state, not from isOn. Every caller
            // sets the toggle before invoking this, so the two agree. Terrain listeners are
            // notified only when the state changes.
            _UIManager.Logic.Profile.actualTerrainBasemapDistance = _TglTerrainBasemapDistance.isOn ? _TerrainBasemapDistanceOnOffValue.y : _TerrainBasemapDistanceOnOffValue.x;
            _UIManager.Logic.Profile.TriggerOnTerrainSettingsChanged();
        }
    }

    private void OnEdgeScrollEnabledValueChanged_Handler(bool isOn)
    {
        _TxtEdgeScrollEnabledState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        if (isOn != _UIManager.Logic.Profile.edgeScrollEnabled)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.edgeScrollEnabled = isOn;
            // Enabling or disabling edge scrolling changes camera behaviour, so camera-control
            // listeners are notified along with the profile.
            _UIManager.Logic.Profile.TriggerOnCameraControlsChanged();
        }
    }

    private void OnFPSCounterValueChanged_Handler(bool isOn)
    {
        _TxtFPSCounterState.text = isOn ? I2.Loc.ScriptLocalization.Get("MainMenu/On") : I2.Loc.ScriptLocalization.Get("MainMenu/Off");
        if (isOn != _UIManager.Logic.Profile.fpsCunterShown)
        {
            _saveProfileOnClose = true;
            _UIManager.Logic.Profile.fpsCunterShown = isOn;
            _UIManager.Logic.Profile.TriggerOnFpsCounterChanged();
        }
    }

    private void OnDisplaysValueChanged_Handler(int i)
    {
        // SwitchMonitor returning true starts a switch. The one-shot refresh handler then rebuilds
        // the resolution lists once the monitor change is reported.
        if ( _UIManager.Graphics.SwitchMonitor(i,this))
        {
            // Event
            _UIManager.Graphics.OnMonitorChanged += OnOnMonitorChanged_Handler;
        }
    }
    // Event handlers - Key bindings
    /// <summary>
    /// This method will rebind two conflicting keys if it's safe to do so.
    /// Otherwise the rebind wont take place.
    /// </summary>
    private void OnKeyBindingChanged_Handler(KeyCode[] KeyCodeArray, KeyCode[] OldKeyCodeArray, int index)
    {
        // Looks for another row whose key codes equal the new ones exactly. The lengths must match
        // and then every element must match. validateBind becomes true on any difference, so false
        // means identical. Example: a new binding of LeftShift and A conflicts with an existing
        // row holding LeftShift and A, but not with one holding only A.
        for (int i = 0; i < _KeyBindingInputFieldArray.Length; i++)
        {
            if ( i == index || _KeyBindingInputFieldArray[i] == null )
            {
                continue;
            }
            // If multi binding, we need to check length first.
            if ( _KeyBindingInputFieldArray[i].KeyCodeArray.Length == KeyCodeArray.Length )
            {
                bool validateBind = false;
                for (int j = 0; j < KeyCodeArray.Length; j++)
                {
                    if ( _KeyBindingInputFieldArray[i].KeyCodeArray[j] != KeyCodeArray[j])
                    {
                        validateBind = true;
                    }
                }
        
                // If multi binding, all key codes need to match.
                if (validateBind == false)
                {
                    // The localized text carries placeholders for a highlight material and the
                    // conflicting binding's name, which are filled in here.
                    string decription = I2.Loc.ScriptLocalization.Get("Dialog/OverrideKeyBinding");
                    decription = decription.Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">");
                    decription = decription.Replace("{[ENDMAT]}", "</material>");
                    decription = decription.Replace("{[KEY_BINDING]}", _KeyBindingInputFieldArray[i].GetDescription());

                    // The lambda captures the loop variable i. Returning right after keeps i fixed
                    // at the conflicting row's index for when the dialog answers.
                    _UIManager.ShowMessageBox(decription, I2.Loc.ScriptLocalization.Get("Dialog/Yes"), I2.Loc.ScriptLocalization.Get("Dialog/No"), (confirm) => { OnOverrideBinding_Handler(confirm, i, index, KeyCodeArray, OldKeyCodeArray);});
                    // End OnKeyBindingChanged_Handler, we need to wait for dialog answer first.
                    return;
                }
            }
        }

        // The binding was colidingg if false, restore previous binding in this case.
        if (InputManager.Rebind((EKeyBinding)index, KeyCodeArray) == false)
        {
            _KeyBindingInputFieldArray[index].SetBinding(OldKeyCodeArray);
        }
        else
        {
            _saveProfileOnClose = true;
        }
    }

    /// <summary>
    /// On Yes, the conflicting binding is cleared to a single KeyCode.None (the enum's default),
    /// both in its row and in the input manager. Then the new binding is applied. On No, the edited
    /// row reverts to its old key codes and the input manager is left unchanged.
    /// </summary>
    private void OnOverrideBinding_Handler(bool confirm, int i, int index, KeyCode[] KeyCodeArray, KeyCode[] OldKeyCodeArray)
    {
        if (confirm == true)
        {
            _KeyBindingInputFieldArray[i].SetBinding(new KeyCode[1]);
            InputManager.Rebind((EKeyBinding)i, new KeyCode[1]);
            InputManager.Rebind((EKeyBinding)index, KeyCodeArray);
            _saveProfileOnClose = true;
        }
        else
        {
            _KeyBindingInputFieldArray[index].SetBinding(OldKeyCodeArray);
        }
    }

    // Animation callback
    private void OnCloseWindowExit()
    {
        // Called by the close animation. It completes the hide that CloseWindow started: the
        // window is hidden, the closed-state object is shown, the manager is told the window
        // closed, and closing is allowed again.
        gameObject.SetActive(false);
        _ClosedWindow.SetActive(true);

        _UIManager.WindowClosed(this);
        _windowClosing = false;
    }
    #endregion
    #endregion

    #region Structures
    /// <summary>
    /// Per-quality-level values applied by OnQualityValueChanged_Handler. terrainQuality is an
    /// index into the terrain pixel error dropdown and its value array. terrainParallaxMapping sets
    /// the terrain basemap distance toggle.
    /// </summary>
    [Serializable]
    private struct QualityPreset
    {
        public bool shadows ;
        public bool antialising ;
        [Tooltip("0 is the fastest quality setting.")]
        public int terrainQuality;
        public bool terrainParallaxMapping;
    };
    #endregion Structures
}
