/*
 * Handles pointer input while the selected structure is being moved, or relocated when the
 * relocating flag is set. OnEnable takes the structure from the single or multiple selection and
 * binds the pointer and moving utilities to it. When relocating, it also attaches a preview of the
 * structure's first outgoing influence effect to the pointer destination; OnDisable undoes all of
 * this. Each Update refreshes hit tests and landing checks through UpdateUtils, then picks the
 * action effect in UpdateEffects. ProcessInput commits a move or relocation when the pointer
 * button is released. Returning a change to Selecting ends this mode, for example when there is no
 * structure.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions.UnityEngine;
using UnityEngine;

public class UISceneInputHandlerMoving : UISceneInputHandler
{
    /// <summary>
    /// Filled in OnEnable only when relocating, and hidden and cleared in OnDisable.
    /// </summary>
    private List<EffectController> influenceEffectControllers = new List<EffectController>();

    public UISceneInputHandlerMoving(UIManager ui, UISceneInput si, UIActionPlaceholderManager actionPlaceholderManager, bool relocating)
        : base(ui, si)
    {
        this.relocating    = relocating;
        this.canDeselect   = true;
        this.canChangeMode = true;

        this.utilPointer = new UISceneInputUtilPointer(
            actionPlaceholderManager,
            ui.gameSettings.unit.onUnitActionVerticalOffset,
            ui.gameSettings.unit.offUnitActionVerticalOffset);
        this.utilPointer.DisableHighlighting();

        // Each utility dependency is null when GameLogic has no instance or the scene input has no
        // game settings.
        var sectorManager = GameLogic.instanceExists ? GameLogic.instance.sectorManager           : null;
        var pointerPool   = sceneInput.gameSettings  ? sceneInput.gameSettings.structure.pointerDestinationPool : null;
        this.utilMoving = new UISceneInputUtilMoving(ui.gameSettings, sectorManager, pointerPool);
        this.utilMoving.EnableSectorHighlighting();
        this.utilMoving.EnableHiveRangesHighlighting();
        this.utilMoving.EnablePointerDestination();

        this.relocateYesActionPrefab          = sceneInput.gameSettings.unit.relocateYesActionEffect;
        this.relocateNoActionPrefab           = sceneInput.gameSettings.unit.relocateNoActionEffect;
        this.relocateHyperactiveYesActionPrefab = sceneInput.gameSettings.unit.relocateHyperactiveYesActionEffect;
        this.relocateYesClickActionPrefab     = sceneInput.gameSettings.unit.relocateYesClickActionEffect;
    }

    protected bool relocating { get; private set; }

    /// <summary>
    /// True from pointer press until release or cancel; while true, the pointer is treated as
    /// inside the scene in Update and ProcessInput.
    /// </summary>
    protected bool moveButtonDown { get; set; }
    protected bool canDeselect    { get; set; }
    /// <summary>
    /// Gates the right-click return to Selecting in ProcessInput.
    /// </summary>
    protected bool canChangeMode  { get; set; }

    protected StructureController structure { get; private set; }

    protected UISceneInputUtilPointer utilPointer { get; private set; }
    protected UISceneInputUtilMoving utilMoving{ get; private set; }


    protected GameObject                         relocateYesActionPrefab          { get; private set; }
    protected GameObject                         relocateNoActionPrefab           { get; private set; }
    protected GameObject                         relocateHyperactiveYesActionPrefab { get; private set; }
    protected
        PooledMonoBehaviour relocateYesClickActionPrefab     { get; private set; }

    public override void OnEnable()
    {
        DisableDraggingAndRadialMenuPC();

        // Prefers the single selected structure and falls back to the multiple selection's chosen
        // structure. If neither exists, structure stays null and the next Update returns to
        // Selecting.
        this.structure = this.userInterface.selectedStructure;
        if (this.structure == null && this.userInterface.selectedMultipleStructures != null)
        {
            this.structure = this.userInterface.selectedMultipleStructures.selectedStructure;
        }

        if (this.structure != null)
        {
            this.moveButtonDown = false;

            this.utilPointer.EnableActionPlaceholder();
            this.utilPointer.DisableHighlighting();

            this.utilMoving.SetMover(this.structure);

            // If we're relocating, show the influence display as a non-interactive preview.
            if (this.relocating && this.utilMoving.pointerDestinationTransform != null)
            {
                var influencesOut = this.structure.influencesOut;
                // Only the first outgoing influence is previewed.
                if (influencesOut.Any())
                {
                    var influenceOut = influencesOut.First();

                    var structureInfluenceOutEffect =
                        this.structure.structureSettings.commonStructureSettings.GetSelectedInfluenceOutEffect(
                            influenceOut.type);
                    var influenceEffectController = new EffectController(this.structure.gameObject, structureInfluenceOutEffect);

                    // Unity doesn't allow us to set fields before Awake and OnEnable are called,
                    // so we need to use EffectController's OnPreInit feature.
                    influenceEffectController.OnPreInit = inactiveEffect =>
                    (
                        inactiveEffect as StructureInfluenceOutEffect
                    ).influenceType = influenceOut.type;
                    influenceEffectController.Show();

                    // Passing worldPositionStays false keeps the effect's local offset, so it
                    // follows the pointer destination.
                    influenceEffectController.effect.transform.SetParent(this.utilMoving.pointerDestinationTransform,
                        false);

                    this.influenceEffectControllers.Add(influenceEffectController);
                }
            }
        }
    }

    public override void OnDisable()
    {
        this.moveButtonDown = false;

        // Influence controllers are only created when relocating, so only that case has any to
        // hide.
        if (this.relocating)
        {
            foreach (var influenceController in this.influenceEffectControllers)
            {
                influenceController.Hide();
            }

            this.influenceEffectControllers.Clear();
        }

        this.utilPointer.SetAction(null);
        this.utilPointer.DisableActionPlaceholder();
        this.utilPointer.ClearUnit();

        this.utilMoving.ClearMover();
        this.utilMoving.ClearHiveRanges();
        this.utilMoving.ClearSectors();

        this.structure = null;
    }

    public override UISceneInputHandler.ModeChange Update(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // Without a structure there is nothing to move, so the mode ends.
        if (this.structure == null)
        {
            return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
        }

        // A plain move is only valid while airborne: a grounded structure ends the mode unless it
        // is relocating.
        if (!this.relocating && this.structure.IsOnGround())
        {
            return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
        }

        if (this.moveButtonDown)
        {
            // Keeps hit tests and effects running while the button is held, even after the pointer
            // leaves the scene.
            pointerInsideScene = true;
        }

        UpdateUtils(pointerInsideScene, uiSceneInputInfo);

        UpdateEffects(pointerInsideScene, uiSceneInputInfo.mouseHit, uiSceneInputInfo.mouseTerrainHit);

        this.unitUnderPointer = this.utilPointer.unitUnderPointer;

        return UISceneInputHandler.ModeChange.none;
    }

    protected virtual void UpdateUtils(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        // Hit points are not refreshed while the button is held, or while a controller holds
        // LeftTrigger without keyboard input.
        if (!this.moveButtonDown)
        {
            if(MainLogic.KeyboardInput || !InputManager.GetControllerButton("LeftTrigger"))
            {
                this.utilPointer.UpdateHit(pointerInsideScene, uiSceneInputInfo, sceneInput.interactiveLayerMask, IgnoreUnit);
                // The terrain hit replaces the main hit when the ray hit terrain and either the
                // main hit is that same collider or no unit is under the pointer. The moving
                // utility then aims at the terrain point.
                if(uiSceneInputInfo.mouseTerrainHit.collider != null && ((uiSceneInputInfo.mouseHit.collider == uiSceneInputInfo.mouseTerrainHit.collider) || 
                    utilPointer.unitUnderPointer == null))
                {
                    uiSceneInputInfo.mouseHit = uiSceneInputInfo.mouseTerrainHit;
                }
                this.utilMoving.UpdateHitPoint(pointerInsideScene, uiSceneInputInfo, sceneInput.terrainLayerMask);
            }
        }

        this.utilPointer.Update(pointerInsideScene);
        // Movement and landing checks are delegated to the structure's CanMoveTo and CanLand; no
        // rotation delegate is supplied here.
        this.utilMoving.Update(relocating, pointerInsideScene,
            (IMover mover, Vector3 position, out Vector3 movePosition) =>
            {
                return (mover as StructureController).CanMoveTo(position, out movePosition);
            },
            (IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations) =>
            {
                return (mover as StructureController).CanLand(position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
            },
            null);
    }

    protected virtual void UpdateEffects(bool pointerInsideScene, RaycastHit hit, RaycastHit hitTerrain)
    {
        // Pointing at a different unit shows no action effect.
        if (this.utilPointer.unitUnderPointer != null && this.utilPointer.unitUnderPointer != this.structure)
        {
            this.utilPointer.SetAction(null);
        }
        else if (this.utilMoving.targetPosition.HasValue)
        {
            // A landable target picks one of three effects. It is "no" when the structure cannot
            // relocate; otherwise it is the hyperactive "yes" inside a hyperactive range, or the
            // plain "yes" outside it.
            if (this.utilMoving.canLand)
            {
                if (!CanStructureRelocate())
                {
                    this.utilPointer.SetAction(this.relocateNoActionPrefab);
                }
                else if (!this.utilMoving.insideHyperactiveRange)
                {
                    this.utilPointer.SetAction(this.relocateYesActionPrefab);
                }
                else
                {
                    this.utilPointer.SetAction(this.relocateHyperactiveYesActionPrefab);
                }
            }
            else
            {
                this.utilPointer.SetAction(null);
            }
        }
        else
        {
            this.utilPointer.SetAction(null);
        }
    }

    public override UISceneInputHandler.ModeChange ProcessInput(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo)
    {
        if (this.moveButtonDown)
        {
            pointerInsideScene = true;
        }

        if (pointerInsideScene)
        {
            // A press arms the move; the matching release commits it.
            if (!this.moveButtonDown && InputManager.PointerKeyDown())
            {
                this.moveButtonDown = true;
            }
            else if (this.moveButtonDown && InputManager.PointerKeyUp())
            {
                this.moveButtonDown = false;

                // A plain move calls MoveTo and stays in this mode for further moves. A relocation
                // calls Relocate, returns to Selecting on success, and raises OnRelocateFailed
                // with a null key on failure.
                if (!this.relocating)
                {
                    if (this.utilMoving.targetPosition != null)
                    {
                        if (this.structure.MoveTo(this.utilMoving.targetPosition.Value,
                            this.utilMoving.targetRotation))
                        {
                            this.utilPointer.SpawnClickAction(this.relocateYesClickActionPrefab);
                            AL.SoundManager.SoundManager.instance.PlaySoundEffect(this.structure.structureSettings.commonStructureSettings.relocateSound);
                            AL.SoundManager.SoundManager.instance.PlaySoundEffect("place_building");
                        }
                    }
                }
                else
                {
                    if (this.utilMoving.targetPosition != null)
                    {
                        if (this.structure.Relocate(this.utilMoving.targetPosition.Value,
                            this.utilMoving.targetRotation))
                        {
                            this.utilPointer.SpawnClickAction(this.relocateYesClickActionPrefab);
                            // HQ relocations skip the two sound effects.
                            if (!(this.structure is HQController))
                            {
                                AL.SoundManager.SoundManager.instance.PlaySoundEffect(this.structure.structureSettings.commonStructureSettings.relocateSound);
                                AL.SoundManager.SoundManager.instance.PlaySoundEffect("place_building");
                            }
                            return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
                        }
                        else
                        {
                            NotifyRelocateFailed();
                        }
                    }
                }
            }
            else if (this.moveButtonDown && !InputManager.PointerKeyHeld())
            {
                this.moveButtonDown = false;
            }
            else if (InputExtensions.GetMouseButtonClick(1, 5f))
            {
                if (!this.moveButtonDown)
                {
                    if (this.canChangeMode)
                    {
                        return new UISceneInputHandler.ModeChange(UISceneInput.Mode.Selecting);
                    }
                }
                else
                {
                    this.moveButtonDown = false;
                }
            }
        }

        return UISceneInputHandler.ModeChange.none;
    }

    protected virtual bool CanStructureRelocate()
    {
        // Allowed when airborne, or when grounded and able to lift.
        return this.structure != null && (!this.structure.IsOnGround() || this.structure.CanLift());
    }

    protected virtual bool IgnoreUnit(IUnit otherUnit)
    {
        // Every unit counts as ignorable here; subclasses narrow this.
        return true;
    }
}
