/*
 * Abstract base for main-menu windows: MainMenuUIManager calls Init with itself and then drives
 * OpenWindow, CloseWindow and ResetWindow; subclasses share the precomputed Animator state-name
 * hashes.
 */
using UnityEngine;

public abstract class MainMenuUIWindow : MonoBehaviour
{
    protected static int openWindowClip = Animator.StringToHash("OpenWindow");
    protected static int closeWindowClip = Animator.StringToHash("CloseWindow");
    protected static int fadeInContent = Animator.StringToHash("FadeInContent");
    protected static int fadeOutContent = Animator.StringToHash("FadeOutContent");

    public abstract void Init(MainMenuUIManager Manager);

    public abstract void CloseWindow();

    public abstract void ResetWindow();

    public abstract void OpenWindow();
}
