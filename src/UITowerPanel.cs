using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

/// <summary>
/// One tower type in the progress window's towers panel: its name and icon, how many the player
/// has and has lost, and whether its upgrade is unlocked. A tower type not yet unlocked shows its
/// disabled progress icon and no counts. The Droner panel stays hidden until spring, when the
/// creatures it is made for arrive.
/// </summary>
public class UITowerPanel : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField] Localize _locTowerName;
    [SerializeField] Image _imgTower;
    [SerializeField] TextMeshProUGUI _txtTowerCount;
    [SerializeField] TextMeshProUGUI _txtTowersLost;
    [SerializeField] GameObject _pnlCounts;
    [SerializeField] GameObject _pnlUpgradeUnlocked;
    #endregion

    #region Public Fields
    public TowerSettings Settings { get { return _Settings; } private set { _Settings = value; } }

    [HideInInspector, SerializeField] TowerSettings _Settings;
    #endregion

    /// <summary>
    /// Editor-time setup of a panel copied from the template.
    /// </summary>
    public void Init(TowerSettings Settings)
    {
        this.Settings = Settings;

        // Unit names are looked up under the "UnitNames/" category, with no overriding category.
        _locTowerName.SetTerm("UnitNames/" + Settings.localizationKey, null);

        _imgTower.sprite = Settings.icon;
    }

    /// <summary>
    /// Points the panel at the game's instance of its tower settings and draws it once.
    /// </summary>
    public void UpdateSettings()
    {
        Settings = GameLogic.instance.gameSettings.Resolve(Settings);
        UpdateTowerPanel();
    }

    public void UpdateTowerPanel()
    {
        GameLogic gameLogic = GameLogic.instance;

        if (Settings.StructureType == EStructure.Droner && !gameLogic.enemyManager.IsSpring)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        PlayerStructures structures = gameLogic.player.structures;
        bool unlocked = structures.IsStructureUnlocked(Settings);
        bool upgradeUnlocked = unlocked && structures.IsTowerUpgradeUnlocked(Settings);

        if (unlocked)
            _imgTower.sprite = upgradeUnlocked && Settings.upgradedIcon != null ? Settings.upgradedIcon : Settings.icon;
        else
            _imgTower.sprite = Settings.progressDisableIcon != null ? Settings.progressDisableIcon : Settings.icon;

        if (_pnlCounts != null)
            _pnlCounts.SetActive(unlocked);
        if (_pnlUpgradeUnlocked != null)
            _pnlUpgradeUnlocked.SetActive(upgradeUnlocked);

        if (unlocked)
        {
            _txtTowerCount.text = FormatTextUtils.FormatNumber(structures.GetStructuresCount(Settings));
            _txtTowersLost.text = FormatTextUtils.FormatNumber(structures.GetStructuresLostCount(Settings));
        }
    }
}
