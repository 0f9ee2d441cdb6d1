using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The intro scene as its scene file would hold it: the scene controller, the cinematic's animated objects (tagged
/// "IntroSequence"; the intro logic's own animator calls IHedContentOn when its sequence ends, as the clip's event
/// does in Unity), and the IHed screen: the text that is translated from gibberish, the hologram and the voice-over.
/// </summary>
public static class IntroScene
{
    public const string Name = "Scene_Intro";

    const string SequenceTag = "IntroSequence";
    const float SequenceLength = 8f;

    /// <summary>The clips the intro plays through the sound manager (in Scene_Main), which knows them by name.</summary>
    public const string VoiceOverClip = "IntroIHedVoiceOver";
    public const float VoiceOverLength = 24f;
    public static readonly string[] SoundEffects = { VoiceOverClip };

    public static void Build()
    {
        GameObject hologramPrefab = null;
        StandInPlayer.BuildPrefabs(() => hologramPrefab = HologramPrefab());

        var controller = SceneKit.Add<IntroSceneController>("IntroSceneController");

        // The cinematic: a camera and the landing craft, animated from the start of the scene.
        GameObject cameraObject = SceneKit.Object("IntroCamera");
        cameraObject.AddComponent<Camera>();
        Sequence(cameraObject, "IntroCamera");
        Sequence(SceneKit.Object("Mothership"), "MothershipApproach");

        // The intro logic's own sequence ends with the IHed screen coming on.
        GameObject root = SceneKit.Object("IntroLogic");
        Animator animator = Sequence(root, "IHedContentOn");
        var clip = animator.runtimeAnimatorController.animationClips[0];
        clip.AddEvent(new AnimationEvent { functionName = "IHedContentOn", time = SequenceLength });
        var logic = root.AddComponent<IntroLogic>();
        SceneKit.Set(controller, "introLogic", logic);

        var canvas = SceneKit.Object("Canvas", root.transform);
        canvas.AddComponent<Canvas>();

        GameObject skip = SceneKit.Object("SkipIntroCanvas", canvas.transform);
        Fader("TxtSkipIntro", skip.transform).gameObject.AddComponent<TextMeshProUGUI>().text = "Intro/SkipIntro";
        SceneKit.Set(logic, "_SkipIntroCanvas", skip);

        var content = SceneKit.Add<SwitchContent>("IHedContent", canvas.transform);
        SceneKit.Set(logic, "_SwitchContent", content);
        var scrollView = SceneKit.Add<ScrollRect>("IHedScrollView", canvas.transform);
        SceneKit.Set(logic, "_scrView", scrollView);

        GameObject translationActivated = SceneKit.Object("TxtTranslationActivated", canvas.transform);
        translationActivated.AddComponent<TextMeshProUGUI>().text = "Intro/TranslationActivated";
        SceneKit.Set(logic, "_TranslationActivatedText", translationActivated);

        // The first text is translated from the gibberish (so its translation must be at least as long); the
        // others follow at their times from the voice-over's start.
        SceneKit.Set(logic, "_gibberishTextLoc", "Intro/IHedGibberish");
        SceneKit.Set(logic, "_ContentArray", Entries(logic, "IHedContentTransitions",
            new object[] { "Intro/IHedTranslatedContent1", 0f },
            new object[] { "Intro/IHedContent2", 8f },
            new object[] { "Intro/IHedContent3", 16f }));
        SceneKit.Set(logic, "_translationActivatedTextTime", 0.5f);
        SceneKit.Set(logic, "_translationStartTime", 1.5f);
        SceneKit.Set(logic, "_translationDuration", 4f);
        SceneKit.Set(logic, "_inbetweenCharacterNumber", 3);
        SceneKit.Set(logic, "_inbetweenCharacterDuration", 0.2f);
        SceneKit.Set(logic, "_scrollBeforeVoiceOver", 2f);
        SceneKit.Set(logic, "_scrollAfterVoiceOver", 2f);
        SceneKit.Set(logic, "_VoiceOver", Clip(VoiceOverClip, VoiceOverLength));

        // The hologram comes on at the first switch time, and changes at the next ones.
        GameObject loaderObject = SceneKit.Object("HologramLoader", root.transform);
        loaderObject.SetActive(false);
        var loader = loaderObject.AddComponent<PrefabLoader>();
        loader.prefab = hologramPrefab;
        SceneKit.Set(logic, "_HologramLoader", loader);
        GameObject holoFX = SceneKit.Object("IHedHoloFX", root.transform);
        holoFX.SetActive(false);
        SceneKit.Set(logic, "_IHedHoloFX", holoFX);
        SceneKit.Set(logic, "_transitionHologram", Entries(logic, "HologramTransitionTime",
            new object[] { 1f }, new object[] { 9f }, new object[] { 17f }));

        SceneKit.Widgets(logic);
    }

    /// <summary>An object of the cinematic: tagged, with an animator playing one clip of the sequence's length.</summary>
    static Animator Sequence(GameObject go, string state)
    {
        go.tag = SequenceTag;
        var clip = new AnimationClip { name = state, length = SequenceLength };
        var animatorController = new RuntimeAnimatorController { name = state };
        animatorController.AddState(state, clip);
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = animatorController;
        return animator;
    }

    /// <summary>The IHed hologram: one state a hologram, the next one taken on the SwitchHologram trigger.</summary>
    static GameObject HologramPrefab()
    {
        var go = new GameObject("IHedHologram");
        var animatorController = new RuntimeAnimatorController { name = "IHedHologram" };
        animatorController.AddParameter("SwitchHologram", AnimatorControllerParameterType.Trigger);
        string[] states = { "Planet", "Creatures", "Mothership" };
        for (int i = 0; i < states.Length; i++)
        {
            animatorController.AddState(states[i], new AnimationClip { name = states[i], length = 2f, isLooping = true });
            if (i > 0)
                animatorController.AddTransition(states[i - 1], states[i], "SwitchHologram");
        }
        go.AddComponent<Animator>().runtimeAnimatorController = animatorController;
        return go;
    }

    static UIFader Fader(string name, Transform parent)
    {
        GameObject go = SceneKit.Object(name, parent);
        var fader = go.AddComponent<UIFader>();
        SceneKit.Set(fader, "canvasGroup", go.AddComponent<CanvasGroup>());
        return fader;
    }

    /// <summary>A serialized array of one of the logic's private entry classes, each entry's fields in order.</summary>
    static Array Entries(object owner, string typeName, params object[][] values)
    {
        Type type = owner.GetType().GetNestedType(typeName, BindingFlags.NonPublic | BindingFlags.Public);
        FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        Array array = Array.CreateInstance(type, values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            object entry = System.Activator.CreateInstance(type, true);
            for (int f = 0; f < values[i].Length; f++)
                fields[f].SetValue(entry, values[i][f]);
            array.SetValue(entry, i);
        }
        return array;
    }

    public static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }
}
