/*
 * Keeps the HUD resource panel in step with the player's state. Init subscribes to resource,
 * structure-capacity, portal and creature-capture events, then calls each refresh once so the
 * panel shows current values straight away. When a portal appears, its countdown and construction
 * events are hooked, driving the countdown panel and the row of construction columns. StartBlink
 * lets other code flash one of the three usable-resource indicators.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIResourcesManager : MonoBehaviour {

    [SerializeField]
    private GameObject pnlCountdown;
    [SerializeField]
    private TextMeshProUGUI txtTimer;

    [Header("Usable resources")]
    [SerializeField]
    private UIBlinkSequencer seqOmnifoam;
    [SerializeField]
    private UIBlinkSequencer seqMulticrete;
    [SerializeField]
    private UIBlinkSequencer seqZapp;

    [SerializeField]
    private TextMeshProUGUI txtUsableResourceA;
    [SerializeField]
    private TextMeshProUGUI txtUsableResourceB;
    [SerializeField]
    private TextMeshProUGUI txtUsableResourceC;

    [SerializeField]
    private UIPortalConstructionColumn[] uiPortalConstructionColumn = new UIPortalConstructionColumn[4];

    [Header("Collectable resources")]
    [SerializeField]
    private GameObject _pnlCollectableResources;
    [SerializeField]
    private GameObject _pnlStellarBridgeStages;
    [SerializeField]
    private GameObject _pnlCreatureCapture;

    [SerializeField]
    private TextMeshProUGUI txtCollectableResourceA;
    [SerializeField]
    private TextMeshProUGUI txtCollectableResourceB;
    [SerializeField]
    private TextMeshProUGUI txtCollectableResourceC;
    [SerializeField]
    private TextMeshProUGUI txtCollectableResourceD;

    [Header("Creature capture")]
    [SerializeField]
    private TextMeshProUGUI txtCreaturesCaptured;
    [SerializeField]
    private Button btnStats;

    [Header("Other resources")]
    [SerializeField]
    private Slider sliCapacity;
    [SerializeField]
    private TextMeshProUGUI txtCapacity;

    public GameObject pnlCollectableResources => _pnlCollectableResources;
    public GameObject pnlStellarBridgeStages => _pnlStellarBridgeStages;
    public GameObject pnlCreatureCapture => _pnlCreatureCapture;

    void Awake()
    {
        // Placeholder text shown until Init supplies real values.
        txtUsableResourceA.text = "0";
        txtUsableResourceB.text = "0";
        txtUsableResourceC.text = "0";

        txtCollectableResourceA.text = string.Format("{0}/{1}", 0, 0);
        txtCollectableResourceB.text = string.Format("{0}/{1}", 0, 0);
        txtCollectableResourceC.text = string.Format("{0}/{1}", 0, 0);
        txtCollectableResourceD.text = string.Format("{0}/{1}", 0, 0);

        txtCapacity.text = "0/0";

        btnStats.onClick.AddListener(() =>
        {
            UIManager.instance.ShowUIProgressWindowWithCreatureCapture();
        });
    }

    public void Init(PlayerResources resources, PlayerStructures structures)
    {
        resources.usableResourcesChanged += RefreshResources;

        // Both capacity events pass an int that is ignored; the refresh reads count and limit
        // straight from the PlayerStructures.
        structures.OnStructuresCapacityChanged += (PlayerStructures ps, int v) => RefreshStructuresCapacity(ps);
        structures.OnStructuresCapacityLimitChanged += (PlayerStructures ps, int v) => RefreshStructuresCapacity(ps);

        resources.collectableResourcesChanged += RefreshPortalResources;
        structures.OnPortalChanged += OnPortalExistsChanged;
        GameLogic.instance.player.CreatureCapture.OnCreatureCaptured += RefreshCreatureCapture;

        RefreshResources(resources, resources.usableResources);
        RefreshStructuresCapacity(structures);
        RefreshPortalResources(resources, resources.collectableResources);
        OnPortalExistsChanged(structures, structures.Portal);

        // The enemy argument is ignored by RefreshCreatureCapture, which reads only the overall
        // totals.
        RefreshCreatureCapture(EEnemy.Hammer);

        RefreshConstructionProgress(structures.Portal);
        // RefreshCountdown reads the portal directly, so it is skipped when there is no portal.
        if(structures.Portal != null)
        {
            RefreshCountdown(structures.Portal);
        }
    }

    /// <summary>
    /// For a new portal, subscribes its countdown, construction and activation events; with no
    /// portal, only the countdown panel is refreshed, which hides it.
    /// </summary>
    private void OnPortalExistsChanged(PlayerStructures ps, PortalController pc)
    {
        if (pc != null)
        {
            pc.OnActiveCountdownUpdated += RefreshCountdown;
            pc.OnConstructionUpdated += RefreshConstructionProgress;
            pc.OnPartConstructed += RefreshConstructionProgress;
            pc.OnActivated += RefreshCountdownPanel;
        }
        RefreshCountdownPanel(pc);
    }
    private void RefreshCountdownPanel(PortalController pc)
    {
        // The countdown panel is visible only while a portal exists and is active.
        bool isActive = pc != null && pc.isPortalActive;

        if(pnlCountdown.activeSelf != isActive)
        {
            pnlCountdown.SetActive(isActive);
        }

        if(isActive)
        {
            RefreshCountdown(pc);
        }
    }
    private void RefreshCountdown(PortalController pc)
    {
        // Formats the active countdown with the SecondsToDigitime extension.
        txtTimer.text = pc.activeCountdown.SecondsToDigitime();
    }
    /// <summary>
    /// E.g. 4 columns, 2 parts built and part 2 at ratio 0.5: columns 0 and 1 show completed,
    /// column 2 shows 50%, column 3 shows 0%. With no portal, every column shows in progress at 0%.
    /// </summary>
    private void RefreshConstructionProgress(PortalController pc)
    {
        int partsConstructed = 0;
        if(pc != null)
        {
            partsConstructed = pc.partsConstructed;
        }

        for(int i=0;i<uiPortalConstructionColumn.Length;i++)
        {
            if(i < partsConstructed)
            {
                uiPortalConstructionColumn[i].SetCompleted();
            }
            else
            {
                uiPortalConstructionColumn[i].SetInProgress();
                if(pc != null && pc.constructingPartIndex == i)
                {
                    uiPortalConstructionColumn[i].RefreshProgress(pc.partConstructionRatioDone);
                }
                else
                {
                    uiPortalConstructionColumn[i].RefreshProgress(0f);
                }
            }
        }
    }

    private void RefreshResources(PlayerResources pr, UsableResources ur)
    {
        // Casting to int truncates, so 12.9 is shown as "12".
        txtUsableResourceA.text = ((int)ur.resourceA).ToString();
        txtUsableResourceB.text = ((int)ur.resourceB).ToString();
        txtUsableResourceC.text = ((int)ur.resourceC).ToString();
    }

    private void RefreshStructuresCapacity(PlayerStructures ps)
    {
        // Float division: a limit of 0 gives NaN with 0 structures and Infinity otherwise.
        sliCapacity.value = (float)ps.StructuresCapacity / (float)ps.StructuresCapacityLimit;
        // TextMeshPro rich text puts a capacity sprite before the values and draws the current
        // count in a red material.
        txtCapacity.text = string.Format("<sprite=\"Capacity\" index=0><material=\"Gidole Red Standard\">{0}</material>/{1}", ps.StructuresCapacity, ps.StructuresCapacityLimit);
    }

    private void RefreshPortalResources(PlayerResources pr, CollectableResources cr)
    {
        // Each of the four collected amounts is truncated to int and shown against its target.
        txtCollectableResourceA.text = GetCollectableResourceString((int)cr.resourceA, (int)pr.collectableResourcesTarget.resourceA);
        txtCollectableResourceB.text = GetCollectableResourceString((int)cr.resourceB, (int)pr.collectableResourcesTarget.resourceB);
        txtCollectableResourceC.text = GetCollectableResourceString((int)cr.resourceC, (int)pr.collectableResourcesTarget.resourceC);
        txtCollectableResourceD.text = GetCollectableResourceString((int)cr.resourceD, (int)pr.collectableResourcesTarget.resourceD);
    }

    private void RefreshCreatureCapture(EEnemy e)
    {
        // While captures are below the goal, the count is drawn in orange; at or above the goal,
        // both numbers are blue.
        if(GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureCount < GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureGoal)
        {
            txtCreaturesCaptured.text = string.Format("<material=\"Gidole Orange Glow\">{0}</material> / <material=\"Gidole Blue Glow\">{1}</material>", GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureCount, GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureGoal);
        }
        else
        {
            txtCreaturesCaptured.text = string.Format("<material=\"Gidole Blue Glow\">{0}</material> / <material=\"Gidole Blue Glow\">{1}</material>", GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureCount, GameLogic.instance.player.CreatureCapture.TotalCreatureCaptureGoal);
        }
    }

    public void StartBlink(GameResources.UsableResourceType resourceType)
    {
        // Type A blinks seqOmnifoam, type B blinks seqMulticrete, and any other type falls through
        // to seqZapp.
        if (resourceType == GameResources.UsableResourceType.UsableResourceA)
        {
            seqOmnifoam.StartBlink();
        }
        else if (resourceType == GameResources.UsableResourceType.UsableResourceB)
        {
            seqMulticrete.StartBlink();
        }
        else
        {
            seqZapp.StartBlink();
        }
    }

    private void SetResourceFont(TMPro.TextMeshProUGUI txt, float current, float lowThreshold, float criticalThreshold)
    {
        if (current > lowThreshold)
        {
            txt.SetFontMaterial(UIManager.instance.matBlue);
        }
        else if (current > criticalThreshold)
        {
            txt.SetFontMaterial(UIManager.instance.matOrange);
        }
        else
        {
            txt.SetFontMaterial(UIManager.instance.matRed);
        }
    }

    private string GetCollectableResourceString(int avail, int need)
    {
        // An amount below its target is drawn in orange, e.g. 3 of 5; a met target stays plain,
        // e.g. 5/5.
        if (avail < need)
        {
            return string.Format("<material=\"Gidole Orange Standard\">{0}</material>/{1}", avail, need);
        }
        return string.Format("{0}/{1}", avail, need);
    }
}
