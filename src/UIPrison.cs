/*
 * Displays a prison structure's trap: its current state, the enemy it targets and a button that
 * toggles trap placement. SetUnit moves four event subscriptions to the new PrisonController and
 * syncs once. From then on every trap-state, operational or upgrade event rebuilds the display
 * through SetButtonState or SetUpgraded. SetButtonState decides which panels show from whether a
 * trap can be deployed and whether it is returning with a catch, then picks text, material,
 * rotation and sprites for each trap state. The relocate button flips the scene input handler's
 * deploying flag, which changes how the Docked state is drawn.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class UIPrison : UIUnitControlBlock
{
    [SerializeField]
    private GameObject pnlUpgrade;

    [SerializeField]
    private RectTransform rectTransformBtn;

    [SerializeField]
    private GameObject pnlAnyTarget;

    [SerializeField]
    private Button btnChooseTarget;

    [SerializeField]
    private Image imgTarget;
    [SerializeField]
    private TextMeshProUGUI txtTarget;

    [SerializeField]
    private UISlidingBlock uiSlidingBlock;

    [SerializeField]
    private TextMeshProUGUI txtTrapState;
    [SerializeField]
    private Material gradientBaseMat;
    [SerializeField]
    private Material standardMat;

    [SerializeField]
    private Button btnRelocatePrisonTrap;
    [SerializeField]
    private GameObject pnlCaughtTarget;
    [SerializeField]
    private Image imgCaughtTarget;

    [SerializeField]
    private Image imgPentagon;
    [SerializeField]
    private Image imgRing;
    [SerializeField]
    private Image imgRelocate;

    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite highlightedSprite;
    [SerializeField]
    private Sprite pressedSprite;
    [SerializeField]
    private Sprite blueRing;
    [SerializeField]
    private Sprite orangeRing;
    [SerializeField]
    private Sprite bluePentagon;
    [SerializeField]
    private Sprite orangePentagon;

    [SerializeField]
    private RotateGameObject rotateScript;

    [SerializeField]
    private GameObject pnlPlaceholder;

    /// <summary>
    /// Anchored positions applied to rectTransformBtn by SetUpgraded; the upgraded layout moves it
    /// from x 0 to x -105 at the same height.
    /// </summary>
    [SerializeField]
    private Vector2 defaultButtonPosition = new Vector2(0f, -19f);

    [SerializeField]
    private Vector2 upgradedButtonPosition = new Vector2(-105f, -19f);

    /// <summary>
    /// Set by SetUnit; the handlers that read it are subscribed only while it refers to a prison.
    /// </summary>
    PrisonController _prisonController;


    string Anyone { get {
    return ScriptLocalization.Get( "UnitControl/Anyone" );
}    }
    string TrapDeploy { get {
    return ScriptLocalization.Get( "UnitControl/TrapDeploy" );
}    }
    string TrapDeploying { get {
    return ScriptLocalization.Get( "UnitControl/TrapDeploying" );
}    }
    string TrapDeployed { get {
    return ScriptLocalization.Get( "UnitControl/TrapDeployed" );
}    }
    string TrapNotReachable { get {
    return ScriptLocalization.Get( "UnitControl/TrapNotReachable" );
}    }
    string TrapLocation { get {
    return ScriptLocalization.Get( "UnitControl/TrapLocation" );
}    }
    string TrapCaptured { get {
    // Its text may contain "{[MONSTRO]}", which SetButtonState replaces with the caught enemy's
    // name.
    return ScriptLocalization.Get( "UnitControl/TrapCaptured" );
}    }
    string TrapReturning { get {
    return ScriptLocalization.Get( "UnitControl/TrapReturning" );
}    }

    /// <summary>
    /// The upgrade panel shows only for an upgraded prison that can deploy a trap and isn't
    /// bringing a caught enemy back.
    /// </summary>
    private bool canShowUpgradedPanel
    {
        get
        {
            return _prisonController.CanDeployTrap() && _prisonController.IsUpgraded && _prisonController.trapState != PrisonTrap.EState.MovingToDockWithTrappedEnemy;
        }
    }

    /// <summary>
    /// Null when the scene input handler doesn't implement the prison interface; callers check for
    /// that.
    /// </summary>
    private IUISceneInputHandlerPrison prisonInputHandler{ get{ return userInterface.sceneInputHandler as IUISceneInputHandlerPrison; } }

    void Awake()
    {
        if( btnRelocatePrisonTrap != null )
        {
            btnRelocatePrisonTrap.onClick.AddListener( btnRelocatePrisonTrap_onClick );
        }
        if( btnChooseTarget != null )
        {
            // The target button only slides in the selection block.
            btnChooseTarget.onClick.AddListener( uiSlidingBlock.SlideIn );
        }
    }

    void Update()
    {
        if( GameLogic.isLoadingSaving )
        {
            return;
        }

        if( _prisonController  == null )
        {
            return;
        }
    }

    public override void SetUnit(IUnit unit)
    {
        // The old prison's handlers are removed first so it stops updating this panel once another
        // unit is selected.
        if( _prisonController != null )
        {
            _prisonController.OnTrapStateChanged -= OnTrapStateChanged;
            _prisonController.isOperationalChanged -= IsOperationalChanged;
            _prisonController.OnIsUpgradedChanged -= OnIsUpgradedChanged;
            _prisonController.OnTargetedEnemyTypeChanged -= OnTargetedEnemyTypeChanged;
        }

        _prisonController = unit as PrisonController;
        if( _prisonController == null )
        {
            // For a unit that isn't a prison, the panel keeps its last contents and no handlers
            // are attached.
            return;
        }

        _prisonController.OnTrapStateChanged += OnTrapStateChanged;
        _prisonController.isOperationalChanged += IsOperationalChanged;
        _prisonController.OnIsUpgradedChanged += OnIsUpgradedChanged;
        _prisonController.OnTargetedEnemyTypeChanged += OnTargetedEnemyTypeChanged;

        // Events report only changes, so the current upgrade and trap state are applied once here.
        SetUpgraded( _prisonController.IsUpgraded );
        SetButtonState( _prisonController.trapState );
    }

    private void SetButtonState( PrisonTrap.EState state )
    {
        // While the trap returns with a catch, the caught-target panel takes the place of the
        // relocate button.
        bool isTrapperReturningWithEnemy = state == PrisonTrap.EState.MovingToDockWithTrappedEnemy;

        pnlCaughtTarget.SetActive( ( _prisonController.CanDeployTrap() && isTrapperReturningWithEnemy ) );
        pnlUpgrade.SetActive( canShowUpgradedPanel );
        btnRelocatePrisonTrap.gameObject.SetActive( !isTrapperReturningWithEnemy && _prisonController.CanDeployTrap() );
        
        // When no trap can be deployed, the placeholder and the inoperative text are shown
        // instead.
        pnlPlaceholder.SetActive( !_prisonController.CanDeployTrap() );

        if( _prisonController.CanDeployTrap() )
        {
            // SpriteState is a struct, so a copy is edited here and written back to the button
            // after the switch. The highlighted sprite is reset on each call because one case
            // clears it.
            SpriteState sprState = btnRelocatePrisonTrap.spriteState;
            sprState.highlightedSprite = highlightedSprite;

            switch( state )
            {
                case PrisonTrap.EState.Docked:
                {
                    // Docked has two looks: a plain deploy prompt, or, while placement mode is on
                    // in the input handler, a location prompt with the button drawn pressed and no
                    // highlight.
                    if( prisonInputHandler == null || !prisonInputHandler.deployingPrisonTrap )
                    {
                        txtTrapState.fontMaterial = standardMat;
                        txtTrapState.enableVertexGradient = false;
                        txtTrapState.text = TrapDeploy;

                        rotateScript.enabled = false;
                        rotateScript.ResetRotation();
                        sprState.pressedSprite = pressedSprite;
                        imgRelocate.sprite = normalSprite;
                        imgPentagon.sprite = bluePentagon;
                        imgRing.sprite = blueRing;

                    }
                    else
                    {
                        txtTrapState.fontMaterial = standardMat;
                        txtTrapState.enableVertexGradient = false;
                        txtTrapState.text = TrapLocation;

                        sprState.pressedSprite = normalSprite;
                        sprState.highlightedSprite = null;
                        imgRelocate.sprite = pressedSprite;
                    } 
                }
                break;
                case PrisonTrap.EState.MovingToDeploy:
                {
                    // The moving states use the gradient material, a spinning icon and orange
                    // sprites; the resting states reset the rotation and use blue.
                    txtTrapState.fontMaterial = gradientBaseMat;
                    txtTrapState.enableVertexGradient = true;
                    txtTrapState.text = TrapDeploying;

                    rotateScript.enabled = true;
                    sprState.pressedSprite = normalSprite;
                    imgRelocate.sprite = pressedSprite;
                    imgPentagon.sprite = orangePentagon;
                    imgRing.sprite = orangeRing;
                }
                break;
                case PrisonTrap.EState.Deployed:
                case PrisonTrap.EState.Trapping:
                {
                    txtTrapState.enableVertexGradient = false;
                    // A deployed or trapping trap that can't be reached shows a red warning
                    // instead of the deployed text.
                    if( _prisonController.trap.isReachable )
                    {
                        txtTrapState.fontMaterial = standardMat;
                        txtTrapState.text = TrapDeployed;
                    }
                    else
                    {
                        txtTrapState.fontMaterial = UIManager.instance.matRed;
                        txtTrapState.text = TrapNotReachable;
                    }

                    rotateScript.enabled = false;
                    rotateScript.ResetRotation();
                    sprState.pressedSprite = pressedSprite;
                    imgRelocate.sprite = normalSprite;
                    imgPentagon.sprite = bluePentagon;
                    imgRing.sprite = blueRing;
                }
                break;
                case PrisonTrap.EState.MovingToDockWithTrappedEnemy:
                {
                    txtTrapState.fontMaterial = gradientBaseMat;
                    txtTrapState.enableVertexGradient = true;
                    // Joins the captured and returning texts with a space, then fills
                    // "{[MONSTRO]}" with the caught enemy's name. The rotation is stopped but not
                    // reset, and the sprites stay as they were.
                    txtTrapState.text = string.Format( "{0} {1}",
                        TrapCaptured,
                        TrapReturning ).Replace( "{[MONSTRO]}", _prisonController.trapTrappedEnemy.localizedName );

                    imgCaughtTarget.sprite = _prisonController.trapTrappedEnemy.icon;

                    rotateScript.enabled = false;
                }
                break;
                case PrisonTrap.EState.MovingToDock:
                {
                    txtTrapState.fontMaterial = gradientBaseMat;
                    txtTrapState.enableVertexGradient = true;
                    txtTrapState.text = TrapReturning;

                    rotateScript.enabled = true;
                    sprState.pressedSprite = normalSprite;
                    imgRelocate.sprite = pressedSprite;
                    imgPentagon.sprite = orangePentagon;
                    imgRing.sprite = orangeRing;
                }
                break;
            }

            btnRelocatePrisonTrap.spriteState = sprState;
        }
        else
        {
            // The sprite state isn't written back here, since the relocate button is hidden in
            // this branch.
            txtTrapState.fontMaterial = gradientBaseMat;
            txtTrapState.enableVertexGradient = true;
            txtTrapState.text = ScriptLocalization.Get( "UnitControl/TrapperInoperative" );

            rotateScript.enabled = false;
            rotateScript.ResetRotation();
        }
    }

    public void SetUpgraded(bool isUpgraded)
    {
        // The panel follows canShowUpgradedPanel, which also needs a deployable trap, not just the
        // upgrade.
        pnlUpgrade.SetActive( canShowUpgradedPanel );

        if( isUpgraded )
        {
            rectTransformBtn.anchoredPosition = upgradedButtonPosition;
            // The target display is refreshed when the upgrade turns on.
            OnTargetedEnemyTypeChanged( _prisonController, _prisonController.targetedEnemyType );
        }
        else
        {
            rectTransformBtn.anchoredPosition = defaultButtonPosition;
        }
    }

    public void IsOperationalChanged( StructureController sc, bool isOperational )
    {
        // Arguments are ignored; the whole display is rebuilt from the prison's current trap
        // state, since being operational decides which panels show.
        SetButtonState( _prisonController.trapState );
    }

    public void OnTrapStateChanged( PrisonController pc, PrisonTrap.EState state )
    {
        SetButtonState( state );
    }

    public void OnIsUpgradedChanged( PrisonController pc, bool b )
    {
        SetUpgraded( b );
    }

    public void OnTargetedEnemyTypeChanged( PrisonController pc, EnemySettings es )
    {
        // A null enemy type means any enemy: the icon is hidden and the "anyone" panel and text
        // are shown.
        if( es == null )
        {
            imgTarget.gameObject.SetActive( false );
            pnlAnyTarget.SetActive( true );
            txtTarget.text = Anyone;
        }
        else
        {
            imgTarget.gameObject.SetActive( true );
            pnlAnyTarget.SetActive( false );
            imgTarget.sprite = es.icon;
            txtTarget.text = es.localizedName;
        }
    }

    public void btnRelocatePrisonTrap_onClick()
    {
        if( prisonInputHandler != null )
        {
            // Toggles placement mode and redraws at once, because the Docked display depends on
            // that flag; without a prison input handler the click does nothing.
            prisonInputHandler.deployingPrisonTrap = !prisonInputHandler.deployingPrisonTrap;
            SetButtonState( _prisonController.trapState );
        }
    }
}
