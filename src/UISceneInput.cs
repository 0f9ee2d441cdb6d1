/*
 * Routes scene input each frame to one handler, chosen by the selected unit's runtime type and the
 * current mode (selecting, moving or relocating). Handlers are built once into arrays indexed by
 * mode: one array per unit type plus a generic one. Lookup walks up base types, and an empty slot
 * falls back to the generic handler. A change of type or mode requested while a handler is running
 * is held as pending and applied right after, and each switch runs another update pass, capped per
 * frame. Relocation failures, changes of active handler and changes of the unit under the pointer
 * are re-raised as events.
 */
using Extensions.UnityEngine;
using UnityEngine;
using System;
using System.Collections.Generic;

public class UISceneInput
{
    public enum Mode
    {
        Selecting,
        Moving,
        Relocating
    }

    /// <summary>
    /// Raw layer masks taken from WorldUtils, returned by the int-typed getters below.
    /// </summary>
    int _interactiveLayerMask;
    int _terrainLayerMask;
    int _blockLayerMask;
    LayerMask _pointerMask;
    LayerMask _terrainMask;
    /// <summary>
    /// Runtime type of the selected unit; null selects the generic handler array.
    /// </summary>
    Type _type = null;
    Mode _mode = Mode.Selecting;
    UISceneInputHandler[] genericSceneInputHandlerList;
    UISceneInputHandler[] activeSceneInputHandlerList;
    /// <summary>
    /// True while a handler's Update or ProcessInput, or a handler switch, is running; requests
    /// made then are stored as pending instead of switching handlers under the running code.
    /// </summary>
    bool sceneInputHandlerProcessing = false;
    /// <summary>
    /// When set, delayedType and delayedMode hold the switch to apply once processing ends.
    /// </summary>
    bool delayedChange = false;
    Mode delayedMode;
    Type delayedType;
    IUnit _unitUnderPointer;
    /// <summary>
    /// ProcessUpdate is re-entered after each handler switch. This count, reset in Update, limits
    /// those passes to MAX_UPDATES_PER_FRAME, so handlers that keep switching modes cannot loop
    /// forever.
    /// </summary>
    int numUpdatesThisFrame = 0;
    const int MAX_UPDATES_PER_FRAME = 5;
    /// <summary>
    /// Lets ProcessInput run at most once per frame across repeated passes; because it starts true,
    /// a switch made before the first Update processes no input.
    /// </summary>
    bool processedInputThisFrame = true;

    /// <summary>
    /// Handler arrays keyed by unit type, indexed the same way as genericSceneInputHandlerList.
    /// </summary>
    Dictionary<Type, UISceneInputHandler[]> sceneInputHandlerMap = new Dictionary<Type, UISceneInputHandler[]>();

    /// <summary>
    /// The properties are assigned before InitSceneInputHandlers because it reads gameSettings.
    /// With _type null and mode Selecting, the handler enabled here is the generic selecting one.
    /// </summary>
    public UISceneInput(UIManager ui, GameSettings gameSettings, UIDragSelect dragSelect, RadialMenuPC radialMenuPC)
    {
        this.gameSettings = gameSettings;
        this.dragSelect = dragSelect;
        this.radialMenuPC = radialMenuPC;
        _interactiveLayerMask = WorldUtils.UIInteractionLayerMask;
        _terrainLayerMask = WorldUtils.TerrainLayerMask;
        _blockLayerMask = WorldUtils.UIBlockLayerMask;
        // The terrain ray also stops on blocking layers, and the pointer ray additionally hits
        // interactive objects.
        _terrainMask = WorldUtils.TerrainLayerMask | WorldUtils.UIBlockLayerMask;
        _pointerMask = WorldUtils.UIInteractionLayerMask | WorldUtils.TerrainLayerMask | WorldUtils.UIBlockLayerMask;
        InitSceneInputHandlers(ui);
        activeSceneInputHandler.OnEnable();
        activeSceneInputHandler.OnRelocateFailed += ActiveSceneInputHandler_OnRelocateFailed_Handler;
    }

    public int interactiveLayerMask
    {
        get
        {
            return _interactiveLayerMask;
        }
    }

    public int terrainLayerMask
    {
        get
        {
            return _terrainLayerMask;
        }
    }

    public int blockLayer
    {
        get
        {
            return _blockLayerMask;
        }
    }

    public IUnit unitUnderPointer
    {
        get
        {
            return _unitUnderPointer;
        }
        set
        {
            // Raises the event only on an actual change, so listeners are not called every frame.
            if (_unitUnderPointer != value)
            {
                _unitUnderPointer = value;
                OnUnitUnderPointerChanged?.Invoke(this, value);
            }
        }
    }

    public event Action<UISceneInput, IUnit> OnUnitUnderPointerChanged;

    public LayerMask pointerMask
    {
        get 
        {
            return _pointerMask;
        }
    }

    public LayerMask terrainMask
    {
        get
        {
            return _terrainMask;
        }
    }

    public Mode mode {
        get
        {
            // While a switch is deferred this reports the pending mode, so callers see the mode
            // that is about to take effect.
            return !delayedChange ? _mode : delayedMode;
        }
        set
        {
            // Keeps the current or pending type and changes only the mode.
            SetActiveSceneInputHandler(!delayedChange ? _type : delayedType, value);
        }
    }

    public GameSettings gameSettings
    {
        get;
        private set;
    }

    public UIDragSelect dragSelect
    {
        get;
        private set;
    }

    public RadialMenuPC radialMenuPC
    {
        get;
        private set;
    }

    public UISceneInputHandler activeSceneInputHandler
    {
        get 
        {
            // Reads the slot for _mode, not the pending mode, and a null slot uses the generic
            // handler. Example: with a tower selected the Selecting slot is null, so the generic
            // selecting handler runs.
            UISceneInputHandler handler = activeSceneInputHandlerList[(int)_mode];
            if (handler == null)
            {
                handler = genericSceneInputHandlerList[(int)_mode];
            }
            return handler;
        }
    }

    public event Action<UISceneInput, UISceneInputHandler> activeSceneInputHandlerChanged;
    public event Action<UISceneInput, UISceneInputHandler, string> OnRelocateFailed;

    /// <summary>
    /// All handlers share one pointer-action placeholder, created beside the UI root and loaded
    /// with every pointer effect prefab from settings. Some groups share a context object across
    /// their three modes, and the HQ and print building handlers share the same rally point
    /// context.
    /// </summary>
    void InitSceneInputHandlers(UIManager ui)
    {
        GameObject pointerAction = new GameObject("PointerAction");
        pointerAction.transform.SetParent(ui.transform.parent, false);
        UIActionPlaceholderManager activeStateEffectManager = new UIActionPlaceholderManager(pointerAction);
        foreach (var actionPrefab in gameSettings.unit.pointerActionEffectPrefabs)
        {
            activeStateEffectManager.AddAction(actionPrefab);
        }

        // Sized by the number of Mode names so that (int)mode indexes it; this relies on the enum
        // values running from zero without gaps.
        genericSceneInputHandlerList = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
        genericSceneInputHandlerList[(int)Mode.Selecting] = new UISceneInputHandlerSelecting(ui, this, activeStateEffectManager);
        genericSceneInputHandlerList[(int)Mode.Moving] = new UISceneInputHandlerMoving(ui, this, activeStateEffectManager, false);
        genericSceneInputHandlerList[(int)Mode.Relocating] = new UISceneInputHandlerMoving(ui, this, activeStateEffectManager, true);

        {
            UISceneInputHandler[] sceneInputHandlers;
            UISceneInputHandlerRallyPointSharedContext rallyPointSharedContext = new UISceneInputHandlerRallyPointSharedContext(ui, this, activeStateEffectManager);
            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            sceneInputHandlers[(int)Mode.Selecting] = new UISceneInputHandlerSelectingHQ(ui, this, activeStateEffectManager, rallyPointSharedContext);
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingHQ(ui, this, activeStateEffectManager, false, rallyPointSharedContext);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingHQ(ui, this, activeStateEffectManager, true, rallyPointSharedContext);
            sceneInputHandlerMap[typeof(HQController)] = sceneInputHandlers;


            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            sceneInputHandlers[(int)Mode.Selecting] = new UISceneInputHandlerSelectingPrintBuilding(ui, this, activeStateEffectManager, rallyPointSharedContext);
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingPrintBuilding(ui, this, activeStateEffectManager, false, rallyPointSharedContext);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingPrintBuilding(ui, this, activeStateEffectManager, true, rallyPointSharedContext);
            sceneInputHandlerMap[typeof(BuildingPrintControllerBase)] = sceneInputHandlers;

            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            // Left null so that selecting this unit type falls back to the generic selecting
            // handler.
            sceneInputHandlers[(int)Mode.Selecting] = null;
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingTower(ui, this, activeStateEffectManager, false);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingTower(ui, this, activeStateEffectManager, true);
            sceneInputHandlerMap[typeof(TowerController)] = sceneInputHandlers;

            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            sceneInputHandlers[(int)Mode.Selecting] = null;
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingMine(ui, this, activeStateEffectManager, false);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingMine(ui, this, activeStateEffectManager, true);
            sceneInputHandlerMap[typeof(MineController)] = sceneInputHandlers;

            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            sceneInputHandlers[(int)Mode.Selecting] = null;
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingRecycle(ui, this, activeStateEffectManager, false);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingRecycle(ui, this, activeStateEffectManager, true);
            sceneInputHandlerMap[typeof(RecycleController)] = sceneInputHandlers;

            sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
            sceneInputHandlers[(int)Mode.Selecting] = null;
            sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingRadar(ui, this, activeStateEffectManager, false);
            sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingRadar(ui, this, activeStateEffectManager, true);
            sceneInputHandlerMap[typeof(RadarController)] = sceneInputHandlers;

            {
                UISceneInputHandlerPrisonSharedContext prisonSharedContext = new UISceneInputHandlerPrisonSharedContext(ui, this, activeStateEffectManager);
                sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
                sceneInputHandlers[(int)Mode.Selecting] = new UISceneInputHandlerSelectingPrison(ui, this, activeStateEffectManager, prisonSharedContext);
                sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingPrison(ui, this, activeStateEffectManager, false, prisonSharedContext);
                sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingPrison(ui, this, activeStateEffectManager, true, prisonSharedContext);
                sceneInputHandlerMap[typeof(PrisonController)] = sceneInputHandlers;

                {
                    UISceneInputHandlerObliteratorSharedContext oblitSharedContext = new UISceneInputHandlerObliteratorSharedContext(ui, this, activeStateEffectManager);
                    sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
                    sceneInputHandlers[(int)Mode.Selecting] = new UISceneInputHandlerSelectingObliterator(ui, this, activeStateEffectManager, oblitSharedContext);
                    sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingObliterator(ui, this, activeStateEffectManager, false, oblitSharedContext);
                    sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingObliterator(ui, this, activeStateEffectManager, true, oblitSharedContext);
                    sceneInputHandlerMap[typeof(ObliteratorController)] = sceneInputHandlers;


                    sceneInputHandlers = new UISceneInputHandler[Enum.GetNames(typeof(Mode)).Length];
                    sceneInputHandlers[(int)Mode.Selecting] = new UISceneInputHandlerSelectingMultipleStructures(ui, this, activeStateEffectManager);
                    sceneInputHandlers[(int)Mode.Moving] = new UISceneInputHandlerMovingMultipleStructures(ui, this, activeStateEffectManager, false);
                    sceneInputHandlers[(int)Mode.Relocating] = new UISceneInputHandlerMovingMultipleStructures(ui, this, activeStateEffectManager, true);
                    sceneInputHandlerMap[typeof(MultipleStructuresUnit)] = sceneInputHandlers;

                    // Starts on the generic array to match _type being null.
                    _type = null;
                    activeSceneInputHandlerList = genericSceneInputHandlerList;
                }
            }
        }
    }

    /// <summary>
    /// Mouse click states for three buttons are refreshed before any handler reads them. The
    /// per-frame counters are then reset, any change still pending is applied, and one update pass
    /// runs.
    /// </summary>
    public void Update()
    {
        InputExtensions.UpdateMouseButtonClick(0);
        InputExtensions.UpdateMouseButtonClick(1);
        InputExtensions.UpdateMouseButtonClick(2);
        processedInputThisFrame = false;
        numUpdatesThisFrame = 0;
        CheckDelayedHandlerChange();
        ProcessUpdate();
    }
    
    /// <summary>
    /// Always returns to Selecting, and reloadIfEqual forces a switch even for the same type and
    /// mode, so the handler is disabled and enabled again.
    /// </summary>
    public void SetUnit(IUnit unit)
    {
        SetActiveSceneInputHandler(unit == null ? null : unit.GetType(), Mode.Selecting, true);
    }

    /// <summary>
    /// Returns the raw slot without the generic fallback, so the result can be null, for example
    /// for a tower in Selecting mode.
    /// </summary>
    public UISceneInputHandler GetHandler(IUnit unit, Mode mode)
    {
        UISceneInputHandler[] sceneInputHandlerList = GetSceneInputHandlerList(unit == null ? null : unit.GetType());
        return sceneInputHandlerList[(int)mode];
    }

    void ProcessUpdate()
    {
        if (MAX_UPDATES_PER_FRAME <= numUpdatesThisFrame) return; //to prevent infinite execution when changing unit states
        numUpdatesThisFrame++;

        // Set before the handler runs, so any switch it requests is deferred.
        sceneInputHandlerProcessing = true;

        UISceneInputInfo sceneInputInfo = new UISceneInputInfo();

        bool pointerValid = false;
        // Mouse path: two rays are cast from the pointer, one against the pointer mask and one
        // against the terrain mask. The Raycast return values are not checked; on a miss the hit
        // stays default.
        if (MainLogic.KeyboardInput)
        {
            RaycastHit rayHit;
            RaycastHit terrainRay;

            sceneInputInfo.keyboardInput = true;
            Ray ray;
            if (UIManager.GetRayFromPointerIntoScene(out ray))
            {
                pointerValid = true;
                Physics.Raycast(ray, out rayHit, Camera.main.farClipPlane, pointerMask);
                Physics.Raycast(ray, out terrainRay, Camera.main.farClipPlane, terrainMask);
            }
            else
            {
                // With no ray, the pointer is reported invalid and both hits are left empty.
                pointerValid = false;
                rayHit = new RaycastHit();
                terrainRay = new RaycastHit();
            }
            sceneInputInfo.mouseHit = rayHit;
            sceneInputInfo.mouseTerrainHit = terrainRay;
        }
        else
        {
            // Controller path: the info comes from the controller manager, the terrain position
            // comes from the camera's point of interest, and the pointer always counts as valid.
            pointerValid = true;
            sceneInputInfo = UIManager.instance.ControllerManager.UISceneInputInfo;
            sceneInputInfo.controllerTerrainPosition = GameLogic.instance.mainCamera.PointOfInterest.transform.position;
        }

        // A mode change requested by Update makes this pass skip ProcessInput.
        UISceneInputHandler.ModeChange modeChange = activeSceneInputHandler.Update(pointerValid, sceneInputInfo);
        unitUnderPointer = activeSceneInputHandler.unitUnderPointer;
        if (unitUnderPointer == null)
        {
            GameLogic.instance.CursorManager.DeregisterControl(CursorManager.CursorControl.Mouseover);            
        } else
        {
            GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.Mouseover, CursorManager.CursorState.Mouseover);
        }
        if (!modeChange.change && !processedInputThisFrame)
        {
            processedInputThisFrame = true;
            modeChange = activeSceneInputHandler.ProcessInput(pointerValid, sceneInputInfo);
        }
        // Ignored if a switch is already pending. Because processing is still flagged, this
        // request is stored as pending; CheckDelayedHandlerChange below then applies it, which
        // runs another pass under the new handler.
        if (modeChange.change && !delayedChange)
        {
            SetActiveSceneInputHandler(_type, modeChange.mode);
        }
        sceneInputHandlerProcessing = false;

        CheckDelayedHandlerChange();
    }

    /// <summary>
    /// Compares against the current type and mode, not the pending ones. With a switch pending, a
    /// differing request overwrites it, while a request matching the current state leaves the
    /// earlier pending switch in place.
    /// </summary>
    private void SetActiveSceneInputHandler(Type newType, Mode newMode, bool reloadIfEqual = false)
    {
        if (!delayedChange)
        {
            if (newType != _type || newMode != _mode || reloadIfEqual)
            {
                if (!sceneInputHandlerProcessing)
                {
                    ChangeActiveInputHandlerTo(newType, newMode);
                }
                else
                {
                    delayedChange = true;
                    delayedType = newType;
                    delayedMode = newMode;
                }
            }
        }
        else
        {
            if (newType != _type || newMode != _mode || reloadIfEqual)
            {
                delayedType = newType;
                delayedMode = newMode;
                if (!sceneInputHandlerProcessing)
                {
                    CheckDelayedHandlerChange();
                }
            }
        }
    }

    /// <summary>
    /// Disables and unsubscribes the old handler before _type, the array and _mode change, because
    /// activeSceneInputHandler reads them. The changed event fires only when the instance differs;
    /// going from no unit to a tower in Selecting mode, for example, yields the same generic
    /// selecting handler. Requests made from OnDisable, OnEnable or listeners are deferred by the
    /// flag, and the closing ProcessUpdate counts toward the per-frame cap.
    /// </summary>
    private void ChangeActiveInputHandlerTo(Type newType, Mode newMode)
    {
        sceneInputHandlerProcessing = true;
        UISceneInputHandler previouslActiveSceneInputHandler = activeSceneInputHandler;
        previouslActiveSceneInputHandler.OnRelocateFailed -= ActiveSceneInputHandler_OnRelocateFailed_Handler;
        previouslActiveSceneInputHandler.OnDisable();
        _type = newType;
        activeSceneInputHandlerList = GetSceneInputHandlerList(newType);
        _mode = newMode;
        UISceneInputHandler newActiveSceneInputHandler = activeSceneInputHandler;
        newActiveSceneInputHandler.OnEnable();
        newActiveSceneInputHandler.OnRelocateFailed += ActiveSceneInputHandler_OnRelocateFailed_Handler;
        if (activeSceneInputHandlerChanged != null && previouslActiveSceneInputHandler != newActiveSceneInputHandler)
        {
            activeSceneInputHandlerChanged(this, newActiveSceneInputHandler);
        }

        sceneInputHandlerProcessing = false;
        ProcessUpdate();
    }

    /// <summary>
    /// Tries the exact type first, then each base type in turn; past the root the base type is
    /// null, so the generic array is returned. Example: a class derived from TowerController gets
    /// the tower array.
    /// </summary>
    private UISceneInputHandler[] GetSceneInputHandlerList(Type type)
    {
        if (type == null)
        {
            return genericSceneInputHandlerList;
        }
        UISceneInputHandler[] list;
        if (sceneInputHandlerMap.TryGetValue(type, out list))
        {
            return list;
        }

        return GetSceneInputHandlerList(type.BaseType);
    }

    /// <summary>
    /// Applies a pending switch only outside handler processing. The flag is cleared first, so
    /// requests made during the switch start a new pending change instead of editing this one.
    /// </summary>
    private void CheckDelayedHandlerChange()
    {
        if (delayedChange && !sceneInputHandlerProcessing)
        {
            delayedChange = false;
            ChangeActiveInputHandlerTo(delayedType, delayedMode);
        }
    }

    /// <summary>
    /// The subscription moves with each switch, so only the active handler is subscribed and
    /// listeners hear failures from it alone.
    /// </summary>
    void ActiveSceneInputHandler_OnRelocateFailed_Handler(UISceneInputHandler sceneInputHandler, string messageKey)
    {
        if (OnRelocateFailed != null)
        {
            OnRelocateFailed(this, sceneInputHandler, messageKey);
        }
    }
}
