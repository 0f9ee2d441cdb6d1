/*
 * Runs a tech center's amplification deployment as a small state machine: NotDeployed, Deploying,
 * DeployingPaused, Deployed. StartDeploying checks the conditions, charges the cost and enters
 * Deploying. Update then recomputes the remaining time from the play clock until it reaches zero,
 * registers the amplification with the player's structures and shows its pooled model. Pausing
 * comes either from the player or from losing operational status, and deployingPausedByPlayer
 * keeps the two apart so only automatic pauses resume when power returns. Save and load store the
 * start time and state; the remaining time is recomputed once loading finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class TechCenterController : BuildingController
{
    /// <summary>
    /// Flags, so several blocking reasons can be combined; Yes is zero, meaning no bit is set.
    /// </summary>
    [System.Flags]
    public enum ECanStartDeployingReason
    {
        Yes = 0,
        StructureNotOperational = 1,
        AlreadyDeployingOrDeployed = 2,
        InvalidAmplification = 4,
        MissingResources = 8
    }

    public enum EDeployState
    {
        NotDeployed,
        Deploying,
        DeployingPaused,
        Deployed
    }

    [Header("Tech center")]
    [SerializeField] private Transform amplificationSpawnPoint;
    [SerializeField] private UnityEvent OnDeployingShow;
    [SerializeField] private UnityEvent OnDeployingHide;

    /// <summary>
    /// The pooled model taken in ShowAmplification and given back in HideAmplification; while it is
    /// non-null, ShowAmplification will not take another.
    /// </summary>
    private GameObject amplificationInstance;

    public TechCenterSubsettings techCenterSubsettings { get; private set; }
    public ETechCenterAmplification Amplification { get { return AmplificationData == null ? ETechCenterAmplification.None : AmplificationData.Amplification; } }
    public TechCenterAmplificationData AmplificationData { get; private set; }
    public EDeployState DeployState { get; private set; }
    public bool deployingPausedByPlayer { get; private set; }
    /// <summary>
    /// A value of GameLogic.instance.playTime, stored as float, from which the remaining time is
    /// always recomputed.
    /// </summary>
    public float deploymentTimeStart { get; private set; }
    public float deploymentTimeLeft { get; private set; }
    /// <summary>
    /// Example: a deploymentTime of 10 with 4 seconds left gives 1 - 4/10 = 0.6; with no
    /// amplification data the ratio is 0.
    /// </summary>
    public float deploymentRatioDone { get { return AmplificationData == null ? 0.0f : 1.0f - deploymentTimeLeft / AmplificationData.deploymentTime; } }

    public event System.Action<TechCenterController, TechCenterAmplificationData> OnAmplificationDataChanged = delegate { };
    public event System.Action<TechCenterController, EDeployState> OnDeployStateChanged = delegate { };
    public event System.Action<TechCenterController> OnDeploymentDataChanged = delegate { };

    protected override void Awake()
    {
        // Awake may be reached more than once; the awaked flag makes the later calls do nothing.
        if (awaked)
        {
            return;
        }

        base.Awake();

        if (amplificationSpawnPoint == null)
        {
            // Without a spawn point, the amplification model is parented to the tech center
            // itself.
            amplificationSpawnPoint = transform;
        }
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

        if (settings != null)
        {
            // Every later call to GetAmplificationData goes through this component, so the
            // settings passed in must carry a TechCenterSubsettings.
            techCenterSubsettings = settings.GetComponent<TechCenterSubsettings>();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Turns Update back on when the state is already Deploying at Start, for instance after it
        // was set before the object started.
        if (DeployState == EDeployState.Deploying)
        {
            enabled = true;
        }
    }

    /// <summary>
    /// Update runs only while Deploying; any other state disables the component, so idle tech
    /// centers pay no per-frame cost.
    /// </summary>
    private void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        if (DeployState == EDeployState.Deploying)
        {
            // A zero deltaTime frame, such as with time scale at zero, skips the recompute and the
            // completion check.
            if (0.0f < Time.deltaTime)
            {
                // Computed from the stored start rather than by subtracting deltaTime. Example:
                // start 100, duration 30, play time 120 gives max(0, 100 + 30 - 120) = 10.
                deploymentTimeLeft = Mathf.Max(0.0f, deploymentTimeStart + AmplificationData.deploymentTime - (float)GameLogic.instance.playTime);

                OnDeploymentDataChanged(this);

                // On completion the state becomes Deployed and the amplification is registered for
                // printing. The model is shown, listeners and action states are refreshed, the
                // deploying effect is hidden and Update is switched off.
                if (deploymentTimeLeft <= 0.0f)
                {
                    DeployState = EDeployState.Deployed;

                    player.structures.RegisterPrintAmplification(Amplification);

                    ShowAmplification(Amplification);

                    OnDeployStateChanged(this, DeployState);

                    RefreshActionStates();

                    if (OnDeployingHide != null)
                    {
                        OnDeployingHide.Invoke();
                    }

                    enabled = false;
                }
            }
        }
        else
        {
            enabled = false;
        }
    }

    public bool CanStartDeployingWithoutResourceCheck(ETechCenterAmplification amplification)
    {
        return CanStartDeployingWithoutResourceCheck(CanStartDeployingReason(amplification));
    }
    /// <summary>
    /// Masks out only the MissingResources bit. MissingResources alone gives true; MissingResources
    /// together with StructureNotOperational gives false.
    /// </summary>
    public bool CanStartDeployingWithoutResourceCheck(ECanStartDeployingReason reason)
    {
        return (reason & ~ECanStartDeployingReason.MissingResources) == ECanStartDeployingReason.Yes;
    }
    public bool CanStartDeploying(ETechCenterAmplification amplification)
    {
        return CanStartDeployingReason(amplification) == ECanStartDeployingReason.Yes;
    }
    /// <summary>
    /// Collects every applicable reason instead of stopping at the first one, so the UI can show
    /// all of them.
    /// </summary>
    public ECanStartDeployingReason CanStartDeployingReason(ETechCenterAmplification amplification)
    {
        var reason = ECanStartDeployingReason.Yes;

        if (!isOperational)
        {
            reason |= ECanStartDeployingReason.StructureNotOperational;
        }
        if (DeployState != EDeployState.NotDeployed)
        {
            reason |= ECanStartDeployingReason.AlreadyDeployingOrDeployed;
        }
        if (amplification == ETechCenterAmplification.None)
        {
            reason |= ECanStartDeployingReason.InvalidAmplification;
        }
        // An amplification with no data entry gets no resource check; StartDeploying catches this
        // later, when GetAmplificationData returns null.
        var ampData = techCenterSubsettings.GetAmplificationData(amplification);
        if (ampData != null && !player.resources.AreUsableResourcesAvailable(ampData.deploymentCost))
        {
            reason |= ECanStartDeployingReason.MissingResources;
        }

        return reason;
    }

    /// <summary>
    /// Does nothing unless every check passes. If the resource request fails, AmplificationData is
    /// reset to null so the controller stays without an amplification.
    /// </summary>
    public void StartDeploying(ETechCenterAmplification amplification)
    {
        if (CanStartDeploying(amplification))
        {
            AmplificationData = techCenterSubsettings.GetAmplificationData(amplification);
            if (AmplificationData != null)
            {
                if (player.resources.RequestUsableResources(AmplificationData.deploymentCost))
                {
                    deploymentTimeStart = (float)GameLogic.instance.playTime;
                    deploymentTimeLeft = AmplificationData.deploymentTime;

                    OnAmplificationDataChanged(this, AmplificationData);

                    player.structures.RegisterPrintAmplificationDeploy(Amplification);

                    // The state is set to DeployingPaused first because ResumeDeployingInternal
                    // only acts from that state; ResumeDeploying then moves it to Deploying,
                    // raises the events and enables Update.
                    DeployState = EDeployState.DeployingPaused;
                    deployingPausedByPlayer = false;

                    ResumeDeploying();

                    OnDeploymentDataChanged(this);

                    RefreshActionStates();
                }
                else
                {
                    AmplificationData = null;
                }
            }
        }
    }

    /// <summary>
    /// Marks the pause as the player's, so regaining operational status in OnIsOperationalChanged
    /// will not resume it automatically.
    /// </summary>
    public void PauseDeploying()
    {
        deployingPausedByPlayer = true;
        PauseDeployingInternal();
    }

    public void ResumeDeploying()
    {
        deployingPausedByPlayer = false;
        ResumeDeployingInternal();
    }

    /// <summary>
    /// Acts only from Deploying, so calling it in any other state does nothing and raises no
    /// events.
    /// </summary>
    private void PauseDeployingInternal()
    {
        if (DeployState == EDeployState.Deploying)
        {
            DeployState = EDeployState.DeployingPaused;

            enabled = false;

            OnDeployStateChanged(this, DeployState);

            RefreshActionStates();

            if (OnDeployingHide != null)
            {
                OnDeployingHide.Invoke();
            }
        }
    }

    /// <summary>
    /// Requires both the DeployingPaused state and operational status; otherwise the state does not
    /// change.
    /// </summary>
    private void ResumeDeployingInternal()
    {
        if (DeployState == EDeployState.DeployingPaused && isOperational)
        {
            DeployState = EDeployState.Deploying;
            enabled = true;

            OnDeployStateChanged(this, DeployState);

            RefreshActionStates();

            if (OnDeployingShow != null)
            {
                OnDeployingShow.Invoke();
            }
        }
    }

    /// <summary>
    /// Adds IsDeploying to the base lift reasons while a deployment is running or paused, so the
    /// structure cannot be lifted mid-deployment.
    /// </summary>
    public override ECanLiftReason CanLiftReason()
    {
        var reason = base.CanLiftReason();
		
        if (DeployState == EDeployState.Deploying || DeployState == EDeployState.DeployingPaused)
		{
            reason |= ECanLiftReason.IsDeploying;
		}
		
		return reason;
    }

    /// <summary>
    /// Power loss pauses a running deployment. Power return resumes it only if the player did not
    /// pause it. A finished amplification is registered or deregistered to match operational
    /// status.
    /// </summary>
    protected override void OnIsOperationalChanged(bool isOperational)
    {
        base.OnIsOperationalChanged(isOperational);

        if (isOperational && DeployState == EDeployState.DeployingPaused)
        {
            if (!deployingPausedByPlayer)
            {
                ResumeDeployingInternal();
            }
        }
        else if (!isOperational && DeployState == EDeployState.Deploying)
        {
            PauseDeployingInternal();
        }

        if (DeployState == EDeployState.Deployed)
        {
            if (isOperational)
            {
                player.structures.RegisterPrintAmplification(Amplification);
            }
            else
            {
                player.structures.DeregisterPrintAmplification(Amplification);
            }
        }
    }

    /// <summary>
    /// The deploy registration is removed before base.OnDied runs, and the pooled model is given
    /// back after it.
    /// </summary>
    protected override void OnDied()
    {

        if (DeployState == EDeployState.Deploying || DeployState == EDeployState.DeployingPaused || DeployState == EDeployState.Deployed)
        {
            player.structures.DeregisterPrintAmplificationDeploy(Amplification);
        }
        
        base.OnDied();

        HideAmplification();
    }

    private void ShowAmplification(ETechCenterAmplification amp)
    {
        if (techCenterSubsettings != null && amplificationSpawnPoint != null && amplificationInstance == null)
        {
            var ampData = techCenterSubsettings.GetAmplificationData(amp);

            if (ampData != null && ampData.prefabPool != null)
            {
                amplificationInstance = ampData.prefabPool.TakeInstance((inactiveInstance) =>
                {
                    inactiveInstance.transform.SetParent(amplificationSpawnPoint, false);
                    inactiveInstance.transform.localPosition = Vector3.zero;
                });
            }
        }
    }

    /// <summary>
    /// The instance goes back to the pool of the current amplification's data; if that data or pool
    /// is missing, the reference is kept.
    /// </summary>
    private void HideAmplification()
    {
        if (techCenterSubsettings != null && amplificationInstance != null)
        {
            var ampData = techCenterSubsettings.GetAmplificationData(Amplification);

            if (ampData != null && ampData.prefabPool != null)
            {
                ampData.prefabPool.ReturnInstance(amplificationInstance);
                amplificationInstance = null;
            }
        }
    }

    /// <summary>
    /// deploymentTimeLeft is not saved; DoOnLoadFinished recomputes it from the saved start time
    /// and the play time.
    /// </summary>
    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);

        ctx.Custom("Amplification", Amplification);
        ctx.Custom("DeployState", DeployState);
        ctx.Custom("deployingPausedByPlayer", deployingPausedByPlayer);
        ctx.Custom("deploymentTimeStart", deploymentTimeStart);
    }

    /// <summary>
    /// With a saved amplification of None, AmplificationData is left untouched. The cast values
    /// must match the keys and types written in DoSaveGame.
    /// </summary>
    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);

        var amp = (ETechCenterAmplification)ctx.Custom("Amplification");
        if (amp != ETechCenterAmplification.None)
        {
            AmplificationData = techCenterSubsettings.GetAmplificationData(amp);
        }

        DeployState = (EDeployState)ctx.Custom("DeployState");
        deployingPausedByPlayer = (bool)ctx.Custom("deployingPausedByPlayer");
        deploymentTimeStart = (float)ctx.Custom("deploymentTimeStart");
    }

    /// <summary>
    /// Example: saved start 50, duration 20, play time 60 gives 10 seconds left. A Deploying state
    /// turns Update and the deploying effect back on, and a Deployed state shows the model again.
    /// </summary>
    protected override void DoOnLoadFinished()
    {
        base.DoOnLoadFinished();

        if (AmplificationData != null)
        {
            deploymentTimeLeft = Mathf.Max(0.0f, deploymentTimeStart + AmplificationData.deploymentTime - (float)GameLogic.instance.playTime);

            if (DeployState == EDeployState.Deploying)
            {
                enabled = true;

                if (OnDeployingShow != null)
                {
                    OnDeployingShow.Invoke();
                }
            }
            else if (DeployState == EDeployState.Deployed)
            {
                ShowAmplification(Amplification);
            }
        }
        else
        {
            deploymentTimeLeft = 0.0f;
        }
    }
}
