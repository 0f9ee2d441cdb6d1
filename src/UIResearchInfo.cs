/*
 * Shows the research currently running in the global ResearchManager, with its name, remaining
 * time and progress, or a no-research panel when none runs. SetUnit subscribes to the manager's
 * events for a non-null unit and unsubscribes for null. Started, canceled and finished events then
 * redraw through RefreshResearch, and time events update the timer and slider.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIResearchInfo : UIUnitControlBlock
{
    [SerializeField] 
    private TextMeshProUGUI    txtResearchName;
    [SerializeField]
    private GameObject          pnlResearch;
    [SerializeField]
    private GameObject          pnlNoResearch;
    [SerializeField]
    private Button              btnResearch;
    [SerializeField]
    private Button              btnResearch2;
    [SerializeField]
    private TextMeshProUGUI    txtTimer;
    [SerializeField]
    private Slider              sliTime;

    void Awake()
    {
        // Both buttons toggle the research window.
        btnResearch.onClick.AddListener(btnResearch_OnClick);
        btnResearch2.onClick.AddListener(btnResearch_OnClick);
    }

    public override void SetUnit( IUnit unit )
    {
        ResearchManager researchMan = GameLogic.instance.ResearchManager;

        // A null unit only detaches the four handlers.
        if( unit == null )
        {
            researchMan.OnResearchTimeChanged -= OnResearchTimeChanged;
            researchMan.OnResearchCanceled -= ResearchCanceled;
            researchMan.OnResearchStarted -= ResearchStarted;
            researchMan.OnResearched -= ResearchFinished;
        }
        else
        {
            researchMan.OnResearchTimeChanged += OnResearchTimeChanged;
            researchMan.OnResearchCanceled += ResearchCanceled;
            researchMan.OnResearchStarted += ResearchStarted;
            researchMan.OnResearched += ResearchFinished;

            // Events report only changes, so the current research is drawn once when a unit is
            // set.
            RefreshResearch( GameLogic.instance.ResearchManager.CurrentResearch );
        }
    }

    private void RefreshResearch( ResearchNode researchNode )
    {
        if( researchNode == null )
        {
            txtResearchName.text = string.Empty;
            SetResearchActive( false );
        }
        else
        {
            txtResearchName.text = researchNode.LocalizedName;
            SetResearchActive( true );
            // Fills the timer and slider straight away instead of waiting for the first time
            // event.
            OnResearchTimeChanged( researchNode );
        }
    }

    private void ResearchStarted( ResearchNode researchNode )
    {
        RefreshResearch( researchNode );
    }

    private void ResearchCanceled( ResearchNode researchNode )
    {
        // Canceling and finishing both switch to the no-research panel.
        RefreshResearch( null );
    }

    private void ResearchFinished( ResearchNode researchNode )
    {
        RefreshResearch( null );
    }

    public void OnResearchTimeChanged( ResearchNode researchNode )
    {
        txtTimer.text = researchNode.remainingTime.SecondsToDigitime();
        sliTime.value = researchNode.progress;
    }

    private void SetResearchActive( bool isActive )
    {
        pnlResearch.SetActive( isActive );
        pnlNoResearch.SetActive( !isActive );
    }

    public void btnResearch_OnClick()
    {
        UIManager.instance.ToggleUIResearchWindow();
    }
}
