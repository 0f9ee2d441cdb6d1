using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The selection panel of the game UI (UIUnitControlManager): its blocks (title, picture, health, the structure's
/// actions, the printers' print menu and queue, ...) and which of them each kind of unit shows. The blocks' widgets
/// are filled as a designer laid them out (GameScene.Fill); lists of widgets the blocks read in child order (the
/// print buttons, the queue slots, the selection cells) are laid out here.
/// </summary>
public static class GameSceneUnitControl
{
    /// <summary>Slots of a tab of the print menu (the game's tabs hold ten structures each).</summary>
    const int PrintSlots = 10;
    const int QueueSlots = 5;
    const int SelectionCells = 12;
    /// <summary>Rows of the stat block: the most a unit fills is the gunk vat's four (range, capacity, growth, production).</summary>
    const int StatRows = 4;

    public static void Build(UIUnitControlManager manager)
    {
        Transform t = manager.transform;
        // Shown for every structure.
        var title = Block<UITitleDisplayName>("UITitleDisplayName", t);
        var image = Block<UIUnitImage>("UIUnitImage", t);
        var health = Block<UIHealthInfo>("UIHealthInfo", t);
        UIInfluencesInfo influences = Influences(t);
        var activity = Block<UIStructureActivity>("UIStructureActivity", t);
        var actions = Block<UIStructureActions>("UIStructureActions", t);
        var influenceRange = Block<UIBuildingInfluenceInfo>("UIBuildingInfluenceInfo", t);
        // Shown for some kinds.
        UIBuildingPrintList printList = PrintList(t);
        var printQueue = PrintQueue<UIBuildingPrintQueue>("UIBuildingPrintQueue", t);
        var consoleQueue = PrintQueue<UIConsolePrintQueue>("UIConsolePrintQueue", t);
        var population = Block<UITextWithSlider>("UITextWithSlider", t);
        var deposit = Block<UICountWithSlider>("UICountWithSlider", t);
        var research = Block<UIResearchInfo>("UIResearchInfo", t);
        var towerUpgrade = Block<UITowerUpgrade>("UITowerUpgrade", t);
        var waves = Block<UIWaveInfo>("UIWaveInfo", t);
        var meteorInfo = Block<UIMeteorInfo>("UIMeteorInfo", t);
        var portal = Block<UIPortalInfo>("UIPortalInfo", t);
        var obliterator = Block<UIObliterator>("UIObliterator", t);
        UIMultipleStructures selection = Selection(t);
        var prison = Block<UIPrison>("UIPrison", t);
        UIAmplification amplification = Amplification(t);

        UIUnitControlBlock[] structure = { title, image, health, influences, actions };
        var map = new List<object>
        {
            Entry("Selection", UnitType.UNIT, selection, actions),
            Entry("Building", UnitType.BUILDING, structure),
            Entry("Influence", UnitType.BUILDING_WITH_INFLUENCE, With(structure, influenceRange)),
            Entry("PopulationModifier", UnitType.BUILDING_WITH_POPULATION_MODIFIER, With(structure, influenceRange)),
            Entry("Population", UnitType.BUILDING_WITH_POPULATION, With(structure, population)),
            Entry("Mining", UnitType.BUILDING_WITH_MINING, With(structure, activity, deposit)),
            Entry("Printing", UnitType.BUILDING_WITH_PRINTING, With(structure, printList, printQueue, consoleQueue)),
            Entry("Research", UnitType.BUILDING_WITH_RESEARCH, With(structure, activity, research)),
            Entry("Amplification", UnitType.BUILDING_WITH_AMPLIFICATION, With(structure, amplification, (UISlidingBlock)Field(amplification, "uiSlidingBlock"))),
            Entry("Tower", UnitType.TOWER, With(structure, towerUpgrade, (UISlidingBlock)Field(actions, "uiSlidingBlock"))),
            Entry("MeteorDetection", UnitType.BUILDING_WITH_METEOR_DETECTION, With(structure, meteorInfo)),
            Entry("Portal", UnitType.PORTAL, With(structure, portal)),
            Entry("Obliterator", UnitType.OBLITERATOR, With(structure, obliterator)),
            Entry("Hive", UnitType.HIVE, title, image, health, waves),
            Entry("Prison", UnitType.PRISON, With(structure, prison, (UISlidingBlock)Field(prison, "uiSlidingBlock"))),
            Entry("Enemy", UnitType.ENEMY, title, image, health),
        };
        StatBlocks(t, map);
        Type entryType = typeof(UIUnitControlManager).GetNestedType("UnitTypeToBlocks", BindingFlags.NonPublic);
        Array entries = Array.CreateInstance(entryType, map.Count);
        for (int i = 0; i < map.Count; i++)
            entries.SetValue(map[i], i);
        SceneKit.Set(manager, "unitTypeToBlocksList", entries);
    }

    /// <summary>
    /// The selected unit's stat rows (UIRowDataManager) for the kinds whose controllers it reads (a tower's range, fire
    /// rate and damage, a creature's attack, a driller's mining, a crib's growth, a booster's reach and bonus, the
    /// fixycoil's repair, the gunk vat's production a minute), and the capacity (UICapacityInfo) of every structure.
    /// </summary>
    static void StatBlocks(Transform parent, List<object> map)
    {
        var rows = SceneKit.UI("UIRowDataManager", parent).AddComponent<UIRowDataManager>();
        // The rows in child order, each its name and its value.
        Transform group = SceneKit.UI("grpRows", rows.transform).transform;
        for (int i = 0; i < StatRows; i++)
        {
            Transform row = SceneKit.UI("Row" + i, group).transform;
            SceneKit.UI("txtName", row).AddComponent<TextMeshProUGUI>();
            SceneKit.UI("txtValue", row).AddComponent<TextMeshProUGUI>();
        }
        SceneKit.Set(rows, "grpRows", group);
        // The gunk vat's production a minute, a text a resource.
        GameObject resources = SceneKit.UI("pnlResources", rows.transform);
        SceneKit.Set(rows, "pnlResources", resources);
        foreach (string text in new[] { "txtOmnifoam", "txtMulticrete", "txtZapp" })
            SceneKit.Set(rows, text, SceneKit.UI(text, resources.transform).AddComponent<TextMeshProUGUI>());
        GameScene.Fill(rows);
        var capacity = Block<UICapacityInfo>("UICapacityInfo", parent);

        UnitType[] withRows = { UnitType.BUILDING_WITH_INFLUENCE, UnitType.BUILDING_WITH_POPULATION_MODIFIER, UnitType.BUILDING_WITH_POPULATION,
            UnitType.BUILDING_WITH_MINING, UnitType.TOWER, UnitType.ENEMY };
        Type entryType = typeof(UIUnitControlManager).GetNestedType("UnitTypeToBlocks", BindingFlags.NonPublic);
        FieldInfo blocks = entryType.GetField("blocks");
        foreach (object entry in map)
        {
            var unitType = (UnitType)entryType.GetField("unitType").GetValue(entry);
            var more = new List<UIUnitControlBlock>();
            if (Array.IndexOf(withRows, unitType) >= 0)
                more.Add(rows);
            if (unitType != UnitType.UNIT && unitType != UnitType.HIVE && unitType != UnitType.ENEMY)
                more.Add(capacity);
            blocks.SetValue(entry, With((UIUnitControlBlock[])blocks.GetValue(entry), more.ToArray()));
        }
    }

    static T Block<T>(string name, Transform parent) where T : UIUnitControlBlock
    {
        var block = SceneKit.UI(name, parent).AddComponent<T>();
        GameScene.Fill(block);
        return block;
    }

    static UIUnitControlBlock[] With(UIUnitControlBlock[] common, params UIUnitControlBlock[] more)
    {
        var blocks = new List<UIUnitControlBlock>(common);
        blocks.AddRange(more);
        return blocks.ToArray();
    }

    static object Entry(string name, UnitType unitType, params UIUnitControlBlock[] blocks)
    {
        Type entryType = typeof(UIUnitControlManager).GetNestedType("UnitTypeToBlocks", BindingFlags.NonPublic);
        object entry = System.Activator.CreateInstance(entryType, name, unitType);
        entryType.GetField("blocks").SetValue(entry, blocks);
        return entry;
    }

    /// <summary>The influences a structure takes: the icon template, cloned once an influence.</summary>
    static UIInfluencesInfo Influences(Transform parent)
    {
        var influences = SceneKit.UI("UIInfluencesInfo", parent).AddComponent<UIInfluencesInfo>();
        GameObject templateObject = SceneKit.UI("pnlTemplate", influences.transform);
        // Each icon tells what its influence is and which structure sends it.
        templateObject.AddComponent<Tooltip>();
        var template = templateObject.AddComponent<UIInfluencesInfoIcon>();
        GameScene.Fill(template);
        SceneKit.Set(influences, "pnlTemplate", template.gameObject);
        GameScene.Fill(influences);
        return influences;
    }

    /// <summary>The print menu: three tabs (one toggle group), a row of print buttons, the popup's three stat lines.</summary>
    static UIBuildingPrintList PrintList(Transform parent)
    {
        var list = SceneKit.UI("UIBuildingPrintList", parent).AddComponent<UIBuildingPrintList>();
        var buttons = SceneKit.UI("grpPrintButtons", list.transform);
        SceneKit.Set(list, "grpPrintButtons", buttons.transform);
        for (int i = 0; i < PrintSlots; i++)
        {
            var button = SceneKit.UI("PrintButton" + i, buttons.transform).AddComponent<UIPrintButton>();
            GameScene.Fill(button);
        }
        var stats = new TextMeshProUGUI[3];
        for (int i = 0; i < stats.Length; i++)
            stats[i] = SceneKit.UI("txtStructureStat" + i, list.transform).AddComponent<TextMeshProUGUI>();
        SceneKit.Set(list, "txtStructureStatArray", stats);
        GameScene.Fill(list);
        var tabs = SceneKit.UI("Tabs", list.transform).AddComponent<ToggleGroup>();
        foreach (string tab in new[] { "tglFirstTab", "tglSecondTab", "tglThirdTab" })
            ((Toggle)Field(list, tab)).group = tabs;
        ((Toggle)Field(list, "tglFirstTab")).isOn = true;
        // The popup shows while the pointer is over a print button.
        ((GameObject)Field(list, "pnlPopUp")).SetActive(false);
        return list;
    }

    /// <summary>The print queue (mouse and keyboard) and its gamepad variant: five slots, each an idle and an active
    /// panel and the button that cancels it.</summary>
    static T PrintQueue<T>(string name, Transform parent) where T : UIUnitControlBlock
    {
        var queue = SceneKit.UI(name, parent).AddComponent<T>();
        Type dataType = typeof(T).GetNestedType("ButtonData", BindingFlags.NonPublic);
        bool console = dataType.GetConstructors()[0].GetParameters().Length == 4;
        Array slots = Array.CreateInstance(dataType, QueueSlots);
        for (int i = 0; i < QueueSlots; i++)
        {
            GameObject slot = SceneKit.UI("Slot" + i, queue.transform);
            GameObject idle = SceneKit.UI("pnlIdle", slot.transform);
            GameObject active = SceneKit.UI("pnlActive", slot.transform);
            GameObject icon = SceneKit.UI("Button", active.transform);
            icon.AddComponent<Image>();
            var button = icon.AddComponent<Button>();
            var structureIcon = icon.AddComponent<UIButtonStructureIcon>();
            SceneKit.Set(structureIcon, "_Button", button);
            GameScene.Fill(structureIcon);
            object data = console ? System.Activator.CreateInstance(dataType, idle, active, button, structureIcon)
                : System.Activator.CreateInstance(dataType, idle, active, structureIcon);
            slots.SetValue(data, i);
        }
        SceneKit.Set(queue, "buttons", slots);
        GameScene.Fill(queue);
        return queue;
    }

    /// <summary>The selection of several structures: a pool of cells, one a structure.</summary>
    static UIMultipleStructures Selection(Transform parent)
    {
        var selection = SceneKit.UI("UIMultipleStructures", parent).AddComponent<UIMultipleStructures>();
        for (int i = 0; i < SelectionCells; i++)
            GameScene.Fill(SceneKit.UI("Cell" + i, selection.transform).AddComponent<UIMultipleStructuresCell>());
        GameScene.Fill(selection);
        return selection;
    }

    /// <summary>
    /// The printamp's amplifications: a button an amplification in the panel shown while none is deployed (pressed, the
    /// deploy panel slides out with the amplification's cost, time and the structures it lets be printed; its Confirm
    /// deploys it; the panel is a block of its own, given the printamp); the structures' icons (five slots in each
    /// panel) carry the tooltips the block fills with their names.
    /// </summary>
    static UIAmplification Amplification(Transform parent)
    {
        var amplification = Block<UIAmplification>("UIAmplification", parent);
        var slide = (UISlidingBlock)Field(amplification, "uiSlidingBlock");
        SceneKit.Set(slide, "imgArray", new UIImageObject[5]);
        GameScene.Fill(slide, 1);
        var buttons = new List<UIAmpButton>();
        Transform undeployed = ((GameObject)Field(amplification, "pnlUndeployed")).transform;
        foreach (ETechCenterAmplification amp in Enum.GetValues(typeof(ETechCenterAmplification)))
        {
            if (amp == ETechCenterAmplification.None)
                continue;
            GameObject go = SceneKit.UI("btnAmp" + amp, undeployed);
            var button = go.AddComponent<Button>();
            button.targetGraphic = go.AddComponent<Image>();
            var ampButton = go.AddComponent<UIAmpButton>();
            SceneKit.Set(ampButton, "_amp", amp);
            SceneKit.Set(ampButton, "uiAmplification", amplification);
            SceneKit.Set(ampButton, "btnAmp", button);
            GameScene.Fill(ampButton);
            buttons.Add(ampButton);
        }
        SceneKit.Set(amplification, "ampButtons", buttons.ToArray());
        foreach (UIImageObject icon in amplification.GetComponentsInChildren<UIImageObject>(true))
            icon.img.gameObject.AddComponent<Tooltip>();
        return amplification;
    }

    static object Field(object owner, string name)
    {
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null)
                return f.GetValue(owner);
        }
        return null;
    }
}
