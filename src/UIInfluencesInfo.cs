/*
 * Shows one icon per influence type for the selected structure, marking each as active or inactive
 * and as required, optional or boosting. Init clones a hidden template once for each type in the
 * game settings. SetUnit moves the influencesInChanged subscription to the new structure, and each
 * update checks every icon against the structure's incoming influences. Maintenance icons stay
 * hidden until the maintenance event starts. At that point a one-shot handler redraws the icons
 * once and unsubscribes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using Extensions.UnityEngine;

public class UIInfluencesInfo : UIUnitControlBlock
{
    [SerializeField]
    private RectTransform imgContainer;
    [SerializeField]
    private GameObject pnlTemplate;
    /// <summary>
    /// The four background sprites cover both combinations of required-or-not and
    /// active-or-inactive. SetInfluenceIcon picks one from each pair.
    /// </summary>
    [SerializeField]
    private Sprite sprEssentialActive;
    [SerializeField]
    private Sprite sprNonessentialActive;
    [SerializeField]
    private Sprite sprEssentialInactive;
    [SerializeField]
    private Sprite sprNonessentialInactive;

    /// <summary>
    /// The structure currently shown, or null. SetInfluenceIcon reads its settings, so it is only
    /// reached while this is set; a null structure passes an empty influence list and never gets
    /// there.
    /// </summary>
    private StructureController structure;

    /// <summary>
    /// Lets the Awake body run only once, whether Unity or Init calls it first.
    /// </summary>
    private bool awoken;
    /// <summary>
    /// Holds one icon per influence type, in settings order. Only Init fills it, so it stays empty
    /// if the template or the container is unassigned, and every update then does nothing.
    /// </summary>
    private List<UIInfluencesInfoIcon> influenceIcons = new List<UIInfluencesInfoIcon>();

    private void Awake()
    {
        // because I will need to access this panel before UIManager.Init is executed,
        // I'm trying to sneakily initialize pnlTemplate inside Awake.
        // There is no guarantee that this will get executed before UIManager.Init is called though, if I understand Unity properly.
        if (awoken)
            return;
        awoken = true;

        if (pnlTemplate != null)
            pnlTemplate.SetActive(false);
    }

    public override void Init(UIManager ui)
    {
        // Calling Awake directly hides the template before cloning, even if Unity has not woken
        // this object yet; the flag turns the later engine call into a no-op.
        Awake();
        base.Init(ui);

        if (pnlTemplate != null && imgContainer != null)
        {
            pnlTemplate.SetActive(false);
            var settings = ui.gameSettings.influences;
            foreach (var type in settings.influenceTypes)
            {
                var go = pnlTemplate.InstantiateWithName("pnl" + type);
                // Passing false keeps each clone's local layout under the container instead of
                // preserving its world position.
                go.transform.SetParent(imgContainer, false);
                var icon = go.GetComponent<UIInfluencesInfoIcon>();
                icon.InfluenceSettings = settings.InfluenceSettings(type);
                influenceIcons.Add(icon);
            }
        }
        // The handler removes itself after its first call, so it is only attached while the event
        // is still pending.
        if (!GameLogic.instance.maintenanceManager.EventStarted)
            GameLogic.instance.maintenanceManager.OnMaintenanceEventStarted += OnMaintenanceEventStarted_Handler;
    }

    /// <summary>
    /// Every icon starts hidden and is shown only if some incoming influence has the same type and
    /// passes the visibility test. Its images then reflect whether that influence is currently
    /// received.
    /// </summary>
    private void UpdateInfluenceIcons(IEnumerable<StructureInfluenceIn> structureInfluences)
    {
        foreach (var icon in influenceIcons)
        {
            // will re-enable if the structure uses this influence
            bool iconEnabled = false;
            foreach(var influence in structureInfluences)
            {
                if(icon.InfluenceSettings.type == influence.type)
                {
                    // The test reads as ((not a Purifier or not Riftborn) and not Maintenance) or
                    // event started. For example, a Purifier's Riftborn influence is hidden before
                    // the event, and a Maintenance influence is hidden on any structure until
                    // then. Once the event has started, every matching influence shows.
                    if((structure.structureSettings.StructureType != EStructure.Purifier || influence.type != StructureInfluenceType.Riftborn) && influence.type != StructureInfluenceType.Maintenance || GameLogic.instance.maintenanceManager.EventStarted)
                    { 
                    iconEnabled = true;
                    if (influence.isInfluenced)
                    {
                        icon.ImgStructure.sprite = icon.InfluenceSettings.smallIcon;
                        icon.ImgRedLight.enabled = false;
                        SetInfluenceIcon(icon, sprEssentialActive, sprNonessentialActive);
                    }
                    else // if recieving the influence but is inactive
                    {
                        icon.ImgStructure.sprite = icon.InfluenceSettings.disabledIcon;
                        icon.ImgRedLight.enabled = true;
                        SetInfluenceIcon(icon, sprEssentialInactive, sprNonessentialInactive);
                    }
                }
                }
            }
            // If no influence matched, the icon is hidden; an empty list hides them all.
            icon.gameObject.gameObject.SetActive(iconEnabled);
        }
    }

    /// <summary>
    /// A type listed as essential gets the "required" background and tooltip. One listed as
    /// nonessential gets the "optional" tooltip. Any other type gets the nonessential background
    /// and a tooltip with the population size and growth-per-minute boost taken from the
    /// structure's population settings.
    /// </summary>
    private void SetInfluenceIcon(UIInfluencesInfoIcon icon, Sprite sprEssential, Sprite sprNonessential)
    {
        if(structure.structureSettings.essentialInfluencesIn.Contains(icon.InfluenceSettings.type))
        {
            icon.ImgBackground.sprite = sprEssential;
            icon.gameObject.GetComponent<Tooltip>().localizedString = string.Format("{0} {1} ({2})", ScriptLocalization.Get("Common/RequiredC"), icon.InfluenceSettings.localizedName, icon.InfluenceSettings.PrimaryProducer.localizedName);
        }
        else
        {
            icon.ImgBackground.sprite = sprNonessential;
            if(structure.structureSettings.nonessentialInfluencesIn.Contains(icon.InfluenceSettings.type))
            {
                icon.gameObject.GetComponent<Tooltip>().localizedString = string.Format("{0} {1} ({2})", ScriptLocalization.Get("Common/OptionalC"), icon.InfluenceSettings.localizedName, icon.InfluenceSettings.PrimaryProducer.localizedName);
            }
            else //if neither required nor optional but still boosts population in some way
            {
                PopulationProducerSubsettings.PopulationModifier modifier;
                var subsettings = structure.structureSettings.GetSubsettings<PopulationProducerSubsettings>();
                // The out modifier supplies both numbers shown in the boost tooltip.
                subsettings.GetPopulationModifier(icon.InfluenceSettings.type, out modifier);
                icon.gameObject.GetComponent<Tooltip>().localizedString = string.Format("{0} {1} ({2}) | {3} +{4} | {5} +{6}", ScriptLocalization.Get("Common/BoostC"), icon.InfluenceSettings.localizedName, icon.InfluenceSettings.PrimaryProducer.localizedName, 
                    ScriptLocalization.Get("Common/PopulationC"), modifier.size, ScriptLocalization.Get("Common/GrowthC"), modifier.growth.PerMinute());
            }
        }
    }

    public override void SetUnit(IUnit unit)
    {
        // A unit that is not a StructureController becomes null, which clears the icons.
        SetStructure(unit as StructureController);
    }

    private void SetStructure(StructureController newStructure)
    {
        // Reselecting the same structure does nothing, so its event is never subscribed twice.
        if (newStructure != structure)
        {
            if (structure != null)
            {
                structure.influencesInChanged -= Structure_influencesInChanged;
            }
            structure = newStructure;
            if (newStructure != null)
            {
                newStructure.influencesInChanged += Structure_influencesInChanged;
                UpdateInfluenceIcons(newStructure.influencesIn);
            }
            else
            {
                // Passing an empty sequence hides every icon.
                UpdateInfluenceIcons(Enumerable.Empty<StructureInfluenceIn>());
            }
        }
    }

    private void Structure_influencesInChanged(StructureController structure, IEnumerable<StructureInfluenceIn> influencesIn)
    {
        UpdateInfluenceIcons(influencesIn);
    }

    /// <summary>
    /// If no structure is selected, only the unsubscribe happens and the next SetUnit draws the
    /// icons with the event already started.
    /// </summary>
    private void OnMaintenanceEventStarted_Handler()
    {
        if (structure != null)
            UpdateInfluenceIcons(structure.influencesIn);

        GameLogic.instance.maintenanceManager.OnMaintenanceEventStarted -= OnMaintenanceEventStarted_Handler;
    }
}
