/*
 * Shows a localized hint for each waiting step of the starting-structures tutorial. Init
 * subscribes to the tutorial's state event and hides the object, so the guide first appears when a
 * step with text is reported. States without text hide it again. Because the subscription is a
 * plain C# event, the handler still runs while the GameObject is inactive, and that is how it
 * reappears.
 */
using I2.Loc;
using UnityEngine;
using TMPro;

public class UIGuide : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _txtGuide;

    public void Init(GameLogic gameLogic)
    {
        gameLogic.startingStructuresTutorial.OnTutorialStateChanged += OnTutorialStateChanged_Handler;

        // The guide starts hidden until the tutorial reports a step with text.
        this.gameObject.SetActive(false);
    }

    void OnTutorialStateChanged_Handler(StartingStructuresTutorial.TutorialState state)
    {
        switch (state)
        {
            case StartingStructuresTutorial.TutorialState.WaitRelayPrinted:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageRelayPrint"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitRelayLanded:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageRelayLand"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitPurifierPrinted:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStagePurifierPrint"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitPurifierLanded:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStagePurifierLand"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitDrillerPrinted:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageDrillerPrint"));
                break;
            // The text keys do not all share their state's name. The mining step shows the
            // driller-landing line, the residential step shows the crib line, and the tower step
            // shows the armory line.
            case StartingStructuresTutorial.TutorialState.WaitMiningMine:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageDrillerLand"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitProducingResidential:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageCribPrint"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitOperationalTower:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageArmoryPrint"));
                break;
            case StartingStructuresTutorial.TutorialState.WaitForOperationalTechshroom:
                ShowGuide(ScriptLocalization.Get("Tutorial/TutorialStageTechshroomPrint"));
                break;
            // These states have no hint and hide the guide. A state not listed here leaves the
            // guide unchanged, since the switch has no default.
            case StartingStructuresTutorial.TutorialState.NotStarted:
            case StartingStructuresTutorial.TutorialState.WaitHQLanded:
            case StartingStructuresTutorial.TutorialState.Completed:
                this.gameObject.SetActive(false);
                break;
        }
    }

    void ShowGuide(string text)
    {
        _txtGuide.text = text;
        // The text is set before activation, so the guide appears with the new line already in
        // place.
        this.gameObject.SetActive(true);
    }
}
