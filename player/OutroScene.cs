using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The outro scene as its scene file would hold it: the scene controller and the outro manager with its three
/// scenes (the portal with the tipson walking through it, the star, the warp), the overlay, subtitles and credits,
/// the main menu button, and the clips it plays through the sound manager.
/// </summary>
public static class OutroScene
{
    public const string Name = "Scene_Outro";

    /// <summary>The clips the outro plays through the sound manager (in Scene_Main), which knows them by name.</summary>
    public const string MusicClip = "OutroMusic";
    public const string VoiceOutroClip = "OutroIHedVoiceOver";
    public const string CreditsSongClip = "CreditsSong";
    public static readonly string[] SoundEffects = { MusicClip, VoiceOutroClip, CreditsSongClip };

    public static void Build()
    {
        var controller = SceneKit.Add<OutroSceneController>("OutroSceneController");

        GameObject root = SceneKit.Object("Outro");
        var outro = root.AddComponent<OutroManager>();
        SceneKit.Set(controller, "outroManager", outro);

        var profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        profile.name = "OutroPostProcessing";
        profile.bloom.enabled = true;
        outro.ppp = profile;

        GameObject cameraObject = SceneKit.Object("OutroCamera", root.transform);
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<PostProcessingBehaviour>().profile = profile;

        // The portal, with the tipson walking into it.
        outro.portalScene = SceneKit.Object("PortalScene", root.transform);
        GameObject tipson = SceneKit.Object("PortalTipson", outro.portalScene.transform);
        var tipsonController = new RuntimeAnimatorController { name = "PortalTipson" };
        tipsonController.AddState("WalkIntoPortal", new AnimationClip { name = "WalkIntoPortal", length = 24f });
        outro.portalTipsonAnim = tipson.AddComponent<Animator>();
        outro.portalTipsonAnim.runtimeAnimatorController = tipsonController;
        outro.tipsonAnimatorTime = 16f;

        outro.starScene = SceneKit.Object("StarScene", root.transform);
        outro.star = SceneKit.Object("Star", outro.starScene.transform).transform;
        outro.warpScene = SceneKit.Object("WarpScene", root.transform);

        // Scene lengths: portal, star, portal end; the warp lasts until the credits are over.
        outro.sceneTimes = new[] { 12f, 10f, 8f };
        outro.startIntroFadeTime = 1f;
        outro.startIntroWaitTime = 1f;
        outro.starBloomStartVal = 0.2f;
        outro.starBloomStartTime = 3f;
        outro.starBloomSpeed = 0.2f;
        outro.scaleStartVal = 1f;
        outro.scaleSpeed = 0.2f;
        outro.portalBloomStartVal = 0.2f;
        outro.portalBloomStartTime = 2f;
        outro.portalBloomSpeed = 0.3f;
        outro.portalFaderStartTime = 4f;
        outro.portalFaderSpeed = 3f;
        outro.warpFaderStartTime = 0f;
        outro.warpFaderSpeed = 2f;
        outro.creditsStartTime = 5f;
        outro.creditsSpeed = 60f;
        outro.creditsTime = 45f;

        outro.musicClip = IntroScene.Clip(MusicClip, 60f);
        outro.musicStartTime = 0f;
        outro.voiceOutroClip = IntroScene.Clip(VoiceOutroClip, 20f);
        outro.voiceOutroTime = 2f;
        outro.creditsSongClip = IntroScene.Clip(CreditsSongClip, 120f);
        outro.creditsSongTime = 30f;

        // The overlay, subtitles, credits and the way back to the menu.
        outro.ui = SceneKit.Object("UI", root.transform);
        outro.ui.AddComponent<Canvas>();
        outro.overlayFader = Fader("Overlay", outro.ui.transform);
        outro.overlayFader.gameObject.AddComponent<Image>();

        outro.subtitlesFader = Fader("Subtitles", outro.ui.transform);
        outro.txtSubtitles = SceneKit.Object("TxtSubtitles", outro.subtitlesFader.transform).AddComponent<TextMeshProUGUI>();
        outro.subtitleTimes = new[] { 1f, 6f, 11f };
        outro.subtitleLocalizationKeys = new[] { "Outro/Subtitle1", "Outro/Subtitle2", "Outro/Subtitle3" };

        GameObject credits = SceneKit.Object("Credits", outro.ui.transform);
        outro.rctCredits = credits.AddComponent<RectTransform>();
        outro.rctCredits.sizeDelta = new Vector2(800f, 3000f);
        credits.AddComponent<TextMeshProUGUI>().text = "Outro/Credits";

        outro.btnMainMenuFader = Fader("MainMenu", outro.ui.transform);
        outro.btnMainMenu = SceneKit.Object("BtnMainMenu", outro.btnMainMenuFader.transform).AddComponent<Button>();
        outro.btnMainMenu.targetGraphic = outro.btnMainMenu.gameObject.AddComponent<Image>();

        // The scene's own event system comes on with the main menu button, once the credits roll.
        outro.eventSystem = SceneKit.Object("EventSystem", root.transform);
        outro.eventSystem.AddComponent<EventSystem>();
        outro.eventSystem.SetActive(false);
    }

    static UIFader Fader(string name, Transform parent)
    {
        GameObject go = SceneKit.Object(name, parent);
        var fader = go.AddComponent<UIFader>();
        SceneKit.Set(fader, "canvasGroup", go.AddComponent<CanvasGroup>());
        return fader;
    }
}
