/*
 * Positions a single tooltip panel and fades it in once the mouse has rested for a while. Init
 * must run first, because it finds the panel, label and alpha group under the first child.
 * ShowTooltip sets the text and activates the object with the panel invisible. Update counts how
 * long the mouse has been still and arms the content. LateUpdate then sizes and places the panel
 * and fades it in. Any mouse movement, key or axis input drops it back to the waiting state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TooltipManager : MonoBehaviour {

    TextMeshProUGUI TooltipTextControl = null;
    RectTransform LBLrt = null;
    GameObject BackgroundPanel = null;
    RectTransform BPrt = null;
    CanvasGroup AlphaController = null;

    //Display
    bool contentShown = false;
    bool initialize = false;
    Vector2 labelSize;
    float timer = 0.0f;
    Vector3 lastPos;
    Vector3 framePos;
    Transform target;
    bool isInitialized;

    [Space(20)]
    public Vector3 diplayOffset = new Vector3(0, 20, 0);
    public float delayTime = 0.3f;
    public float showFadeTime = 0.125f;

    public bool IsActive {
        get { return gameObject.activeSelf; }
    }

    public void Init() {
        if (isInitialized) {
            return;
        }

        BackgroundPanel = transform.GetChild(0).gameObject;
        BPrt = BackgroundPanel.transform.GetComponent<RectTransform>();
        TooltipTextControl = BackgroundPanel.GetComponentInChildren<TextMeshProUGUI>(true);
        AlphaController = BackgroundPanel.GetComponent<CanvasGroup>();
        LBLrt = TooltipTextControl.transform.GetComponent<RectTransform>();

        HideContent();
        HideTooltip();

        isInitialized = true;
    }

    public void ShowTooltip(string ttext) {
        target = null;
        // Parks the panel off screen until SetShiftedPos places it next to the mouse.
        transform.position = new Vector3(-1000, 0, 0);
        TooltipTextControl.text = ttext;
        gameObject.SetActive(true);
        BackgroundPanel.SetActive(true);
        HideContent();
    }

    public void ShowTooltip(string ttext, Transform target) {
        this.target = target;
        // The target variant starts at the target's screen point, and SetShiftedPos reads the
        // target again when the content is shown.
        transform.position = Camera.main.WorldToScreenPoint(target.position);
        TooltipTextControl.text = ttext;
        gameObject.SetActive(true);
        BackgroundPanel.SetActive(true);
        HideContent();
    }

    public void HideTooltip() {
        gameObject.SetActive(false);
    }

    void ShowContent() {
        contentShown = true;
    }

    void SetContent() {
        initialize = true;
        AlphaController.alpha = 0;
    }

    void HideContent() {
        contentShown = false;
        initialize = false;
        timer = 0.0f;
        AlphaController.alpha = 0.0f;
    }

    void LateUpdate() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        if (contentShown) {
            if (AlphaController.alpha < 1.0f) {
                // Alpha rises by deltaTime / showFadeTime each frame. With showFadeTime 0.125 at
                // 60 fps, each step adds about 0.133, so full opacity takes about 8 frames.
                AlphaController.alpha = Mathf.Min(AlphaController.alpha + Time.deltaTime / showFadeTime, 1.0f);
            }

            // Update writes framePos and this method writes lastPos at its end, so they differ
            // only if the mouse moved this frame. Movement or input returns to waiting with alpha
            // 0.
            if (framePos != lastPos || Input.anyKey || Mathf.Abs(Input.GetAxis("Horizontal")) > 0.1f || Mathf.Abs(Input.GetAxis("Vertical")) > 0.1f) {
                HideContent();
            }

            // With keyboard input active, a key press also deactivates the whole object, so
            // nothing shows until ShowTooltip is called again.
            if (Input.anyKey && MainLogic.KeyboardInput) {
                HideTooltip();
            }
        } else {
            // Update armed the content after the delay, so the panel is sized and placed once
            // before the fade starts.
            if (initialize) {
                SetShiftedPos();
                ShowContent();
            }
        }

        lastPos = framePos;
    }

    void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        Vector3 mousePos = Input.mousePosition;
        if (!initialize && !contentShown) {
            timer += Time.deltaTime;

            // lastPos holds the previous frame's mouse position, so any movement restarts the
            // count. The mouse must stay still longer than delayTime, which is 0.3 s by default.
            if (mousePos != lastPos) {
                timer = 0.0f;
            }

            if (timer > delayTime) {
                SetContent();
            }
        }
        framePos = mousePos;
    }

    void SetShiftedPos() {
        labelSize = LBLrt.rect.size;
        HorizontalLayoutGroup HLG = BPrt.GetComponent<HorizontalLayoutGroup>();
        // The panel is made as large as the label plus the layout group's padding on each side.
        BPrt.sizeDelta = labelSize + new Vector2(HLG.padding.left + HLG.padding.right, HLG.padding.top + HLG.padding.bottom);

        Vector3 mousePos = target == null ? framePos : Camera.main.WorldToScreenPoint(target.position);
        Vector3 shiftedPos = mousePos;

        // Sizes are multiplied by lossyScale to get screen pixels. Example with scale 1, zero x
        // offset, panel width 300 and screen width 1920: at mouse x 1800, 1800 + 300 > 1920, so
        // the panel flips left to x 1500.
        if (mousePos.x + (BPrt.sizeDelta.x + diplayOffset.x) * BPrt.lossyScale.x > Screen.width)
            shiftedPos.x -= (diplayOffset.x + BPrt.sizeDelta.x) * BPrt.lossyScale.x;
        else
            shiftedPos.x += diplayOffset.x * BPrt.lossyScale.x;

        // The position normally moves down by the y offset. If the point minus height and offset
        // falls below 0, it moves up by height plus offset instead. Example: with height 50,
        // offset 20 and mouse y 40, the result is y 110.
        if (mousePos.y - (BPrt.sizeDelta.y + diplayOffset.y) * BPrt.lossyScale.y < 0)
            shiftedPos.y += (BPrt.sizeDelta.y + diplayOffset.y) * BPrt.lossyScale.y;
        else
            shiftedPos.y -= diplayOffset.y * BPrt.lossyScale.y;

        transform.position = shiftedPos;
    }

    public void RefreshText(string newText) {
        // Before Init the label reference is still null, so the change is skipped.
        if (isInitialized) {
            TooltipTextControl.text = newText;
        }
    }
}
