/*
 * Shows one enemy type's name, icon and kill count, and while creature capture is active, a
 * captured-out-of-goal count. Init binds the settings, name term and icon. UpdateSettings
 * re-resolves the settings and resets the panel to hidden and inactive. Repeated UpdateEnemyPanel
 * calls then move it forward from Hidden to Shown to Trapper and refresh the texts; only
 * UpdateSettings moves it back.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class UIEnemyPanel : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField] TextMeshProUGUI _txtKillCount;
    [SerializeField] Localize _locEnemyName;
    [SerializeField] Image _imgEnemy;

    [SerializeField] GameObject _pnlTrapped;
    [SerializeField] TextMeshProUGUI _txtTrapped;
    #endregion

    #region Panel State Machine
    /// <summary>
    /// Hidden waits for the enemy to unlock, Shown shows kills until capture turns on, and Trapper
    /// is final.
    /// </summary>
    enum EnemyPanelState { Hidden, Shown, Trapper }

    [SerializeField, HideInInspector] EnemyPanelState _State;
    #endregion

    #region Public Fields
    public EnemySettings Settings { get { return _Settings; } private set { _Settings = value; } }

    [HideInInspector, SerializeField] EnemySettings _Settings;

    [SerializeField] Material _AllCreaturesCapturedMaterial;
    [SerializeField] Material _PartialCreaturesCapturedMaterial;
    #endregion

    public void Init(EnemySettings Settings)
    {
        this.Settings = Settings;

        _locEnemyName.SetTerm("UnitNames/" + Settings.localizationKey, null);

        _imgEnemy.sprite = Settings.icon;
    }

    public void UpdateSettings()
    {
        Settings = GameLogic.instance.gameSettings.Resolve(Settings);
        // Resetting after re-resolving makes the next UpdateEnemyPanel check unlock again for the
        // new settings.
        _State = EnemyPanelState.Hidden;
        gameObject.SetActive(false);
        _pnlTrapped.SetActive(false);
    }

    public void UpdateEnemyPanel()
    {
        switch (_State)
        {
            case EnemyPanelState.Hidden:

                if (GameLogic.instance.enemyManager.IsEnemyUnlocked(Settings))
                {
                    _State = EnemyPanelState.Shown;
                    gameObject.SetActive(true);
                    // Running the Shown case straight away fills in the kill count in the same
                    // update. Trapper never recurses, so one update makes at most three calls.
                    UpdateEnemyPanel();
                }

                break;
            case EnemyPanelState.Shown:
                {
                    if (GameLogic.instance.player.CreatureCapture.IsCaptureActive)
                    {
                        _State = EnemyPanelState.Trapper;
                        // The trapped panel turns on only for capturable types. The Trapper case
                        // later reads its active flag to decide whether to show capture progress.
                        if (GameLogic.instance.player.CreatureCapture.IsCreatureCapturable(Settings.EnemyType))
                        {
                            _pnlTrapped.SetActive(true);
                        }
                        UpdateEnemyPanel();
                    }
                    else
                    {
                        _txtKillCount.text = FormatTextUtils.FormatNumber(GameLogic.instance.player.Enemies.GetEnemiesKilledCount(Settings.EnemyType));
                    }

                    break;
                }
            case EnemyPanelState.Trapper:
                {
                    _txtKillCount.text = FormatTextUtils.FormatNumber(GameLogic.instance.player.Enemies.GetEnemiesKilledCount(Settings.EnemyType));

                    if (_pnlTrapped.activeSelf)
                    {
                        // Passes the count, the goal and both materials, partial and all-captured.
                        _txtTrapped.text = FormatTextUtils.FormatTextValueOutOfMax(GameLogic.instance.player.CreatureCapture.GetCreatureCaptureCount(Settings.EnemyType),
                            GameLogic.instance.player.CreatureCapture.GetCreatureCaptureGoal(Settings.EnemyType), "/", _PartialCreaturesCapturedMaterial, _AllCreaturesCapturedMaterial);
                    }
                    break;
                }
        }
    }
}
