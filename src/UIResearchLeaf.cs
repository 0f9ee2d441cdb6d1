using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using AL.SoundManager;
using TMPro;

/// <summary>
/// The UI of one ResearchNode in the research tree; it sits on a direct child of the node.
/// UIResearchWindow sets its look for each node state (icon, frame, background, cost, queue
/// position and progress). Hovering opens the window's popup for the node and clicking starts,
/// dequeues or cancels the research.
/// </summary>
public class UIResearchLeaf : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Image _imgIcon;
    [SerializeField]
    private Image _imgFrame;
    [SerializeField]
    private Image _imgBackground;
    [Tooltip("Background of the cost; tinted with the colour the window passes for the state.")]
    [SerializeField]
    private Image _imgResourceBackground;
    [SerializeField]
    private TextMeshProUGUI _txtCost;
    [Tooltip("Shown while the research is queued, with its position in the queue.")]
    [SerializeField]
    private GameObject _pnlQueuePosition;
    [SerializeField]
    private TextMeshProUGUI _txtQueuePosition;
    [Tooltip("Filled image showing how much of the research is done.")]
    [SerializeField]
    private Image _imgProgress;
    [SerializeField]
    private Button _btnResearch;

    private const string CLICK_SOUND = "small_button_click";
    private const string HIDDEN_COST = "?";

    private ResearchNode _node;
    private UIResearchWindow _window;

    /// <summary>
    /// The node this leaf shows: the closest ResearchNode above it.
    /// </summary>
    public ResearchNode Node
    {
        get
        {
            if (_node == null)
            {
                _node = GetComponentInParent<ResearchNode>();
            }
            return _node;
        }
    }

    private UIResearchWindow window
    {
        get
        {
            if (_window == null)
            {
                _window = GetComponentInParent<UIResearchWindow>();
            }
            return _window;
        }
    }

    private void Awake()
    {
        if (_btnResearch == null)
        {
            _btnResearch = GetComponent<Button>();
        }
        if (_btnResearch != null)
        {
            _btnResearch.onClick.AddListener(btnResearch_OnClick);
        }
    }

    #region States

    /// <summary>
    /// A hidden research shows only a question mark: no icon, cost, queue position or progress.
    /// </summary>
    public void SetHidden(Sprite question, Sprite frame, Sprite background)
    {
        SetLook(question, frame, background);
        SetCost(HIDDEN_COST, null);
        SetQueuePosition(0);
        SetProgress(0f);
    }

    /// <summary>
    /// Used both for a locked research and, with another frame, for one waiting for population.
    /// </summary>
    public void SetLocked(ResearchNode researchNode, Sprite frame, Sprite background)
    {
        _node = researchNode;
        SetLook(researchNode.disabledIcon != null ? researchNode.disabledIcon : researchNode.normalIcon, frame, background);
        SetCost(researchNode.researchCost.ToString(), null);
        SetQueuePosition(0);
        SetProgress(0f);
    }

    public void SetUnlocked(ResearchNode researchNode, Sprite frame, Sprite background, Color resourceBackgroundColour)
    {
        _node = researchNode;
        SetLook(researchNode.normalIcon, frame, background);
        SetCost(researchNode.researchCost.ToString(), resourceBackgroundColour);
        SetQueuePosition(0);
        SetProgress(0f);
    }

    public void SetQueued(ResearchNode researchNode, Sprite frame, Sprite background, Color resourceBackgroundColour)
    {
        _node = researchNode;
        SetLook(researchNode.normalIcon, frame, background);
        SetCost(researchNode.researchCost.ToString(), resourceBackgroundColour);
        SetQueuePosition(researchNode.positionInQueue);
        SetProgress(0f);
    }

    /// <summary>
    /// The cost shows what is still to be paid, and the progress what has been researched.
    /// </summary>
    public void SetInResearch(ResearchNode researchNode, Sprite frame, Sprite background, Color resourceBackgroundColour)
    {
        _node = researchNode;
        SetLook(researchNode.normalIcon, frame, background);
        SetCost(researchNode.remainingCost.ToString(), resourceBackgroundColour);
        SetQueuePosition(0);
        SetProgress(researchNode.progress);
    }

    public void SetResearched(ResearchNode researchNode, Sprite frame, Sprite background)
    {
        _node = researchNode;
        SetLook(researchNode.normalIcon, frame, background);
        SetCost(null, null);
        SetQueuePosition(0);
        SetProgress(1f);
    }

    /// <summary>
    /// Called each research step of the current research.
    /// </summary>
    public void RefreshResearch(ResearchNode researchNode)
    {
        _node = researchNode;
        if (_txtCost != null)
        {
            _txtCost.text = researchNode.remainingCost.ToString();
        }
        SetProgress(researchNode.progress);
    }

    #endregion

    #region Pointer and click

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (window == null || Node == null)
        {
            return;
        }
        // A hidden research reveals nothing, not even its name in the popup.
        if (IsHidden(Node.State))
        {
            window.ResearchLeaf_OnPointerExit();
            return;
        }
        window.ResearchLeaf_OnPointerEnter(Node, transform);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (window != null)
        {
            window.ResearchLeaf_OnPointerExit();
        }
    }

    /// <summary>
    /// Starts or queues the research; a queued one is taken out of the queue and the current one
    /// asks for confirmation before it is cancelled. The manager shows why a research cannot
    /// start (locked, missing population, full queue).
    /// </summary>
    public void btnResearch_OnClick()
    {
        if (Node == null || GameLogic.instance == null || GameLogic.instance.ResearchManager == null)
        {
            return;
        }
        ResearchManager researchManager = GameLogic.instance.ResearchManager;

        switch (Node.State)
        {
            case EResearchState.Researched:
            case EResearchState.HiddenLocked:
            case EResearchState.HiddenUnlocked:
            case EResearchState.HiddenLockedInsufficientPopulation:
            case EResearchState.HiddenUnlockedInsufficientPopulation:
                return;
            case EResearchState.Researching:
                // The window plays the click and asks before the invested resources are lost.
                if (window != null)
                {
                    window.btnCancelActiveResearch_OnClick();
                }
                return;
            case EResearchState.Queued:
                PlayClick();
                researchManager.StopResearch(Node.Research);
                return;
            default:
                PlayClick();
                researchManager.StartResearch(Node.Research);
                return;
        }
    }

    #endregion

    private static bool IsHidden(EResearchState state)
    {
        return state == EResearchState.HiddenLocked || state == EResearchState.HiddenUnlocked
            || state == EResearchState.HiddenLockedInsufficientPopulation || state == EResearchState.HiddenUnlockedInsufficientPopulation;
    }

    private static void PlayClick()
    {
        if (SoundManager.instanceExists)
        {
            SoundManager.instance.PlaySoundEffect(CLICK_SOUND);
        }
    }

    private void SetLook(Sprite icon, Sprite frame, Sprite background)
    {
        if (_imgIcon != null)
        {
            _imgIcon.sprite = icon;
        }
        if (_imgFrame != null)
        {
            _imgFrame.sprite = frame;
        }
        if (_imgBackground != null)
        {
            _imgBackground.sprite = background;
        }
    }

    /// <summary>
    /// A null cost hides the cost; a null colour keeps the background's current tint.
    /// </summary>
    private void SetCost(string cost, Color? resourceBackgroundColour)
    {
        if (_txtCost != null)
        {
            _txtCost.gameObject.SetActive(cost != null);
            _txtCost.text = cost ?? string.Empty;
        }
        if (_imgResourceBackground != null)
        {
            _imgResourceBackground.gameObject.SetActive(cost != null);
            if (resourceBackgroundColour.HasValue)
            {
                _imgResourceBackground.color = resourceBackgroundColour.Value;
            }
        }
    }

    /// <summary>
    /// Positions start at 2 (1 is the current research); 0 hides the queue position.
    /// </summary>
    private void SetQueuePosition(int position)
    {
        if (_pnlQueuePosition != null)
        {
            _pnlQueuePosition.SetActive(position > 0);
        }
        if (_txtQueuePosition != null)
        {
            _txtQueuePosition.text = position > 0 ? position.ToString() : string.Empty;
        }
    }

    private void SetProgress(float progress)
    {
        if (_imgProgress != null)
        {
            _imgProgress.fillAmount = Mathf.Clamp01(progress);
        }
    }
}
