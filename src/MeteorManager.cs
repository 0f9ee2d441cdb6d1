/*
 * Runs repeating meteor salvos once the player enters the asteroid belt. Each salvo picks a ground
 * point on a configured plane and drops one reused meteor per shift-array entry from a fixed
 * diagonal offset above that point, and it warns the player before the landing. Init builds the
 * meteor pool and wires the collision handlers. EnterAsteroidBelt starts the first salvo through
 * PrepareMeteorSpawn, which schedules one SpawnCoroutine per meteor and one AlertCoroutine, and
 * the last collision of a salvo calls PrepareMeteorSpawn again. Coroutines are not saved, so
 * SaveGame and LoadGame store the salvo state and OnLoadFinished restarts whatever was still
 * pending.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;

public class MeteorManager : MonoBehaviour, IShooter, ISaveLoad
{
    public event System.Action OnAsteroidBeltEntered;
    public event Action<bool> OnAlertCountdownShow;
    public event Action<UnityEngine.Vector3> OnMeteoriteImpact;

    public event Action OnStructureHitByMeteor;

    [SerializeField]
    [Tooltip("Size of the impact plane in x direction.")]
    private float _planeWidth;
    [SerializeField]
    [Tooltip("Size of the impact plane in z direction.")]
    private float _planeDepth;
    [Header("Impact plain")]
    [SerializeField]
    private Vector3 _planePosition = Vector3.zero;

    [Tooltip("Shortest possible time (in seconds) between two meteor spawns.")]
    [SerializeField]
    private float _minSpawnRate = 2;
    [Tooltip("Longest possible time (in seconds) between two meteor spawns.")]
    [SerializeField]
    private float _maxSpawnRate = 2;
    [Tooltip("Height relative to impact plain at which meterors will spawn.")]
    [SerializeField]
    private float _spawnHeight = 30;
    [SerializeField]
    private float _minMeteorScale = 1;
    [SerializeField]
    private float _maxMeteorScale = 1;
    [Header("Meteor")]
    [SerializeField]
    private GameObject _MeteorHandlerPrefab;
    /// <summary>
    /// One meteor is created per entry, so this array's length sets the salvo size. Each salvo
    /// rotates every entry by the same random yaw before adding it to the ground center.
    /// </summary>
    [SerializeField]
    [Tooltip("Impact positions of individual meteors relative to the common center.")]
    private Vector2[] _ImpactShiftArray;
    /// <summary>
    /// Read in parallel with _ImpactShiftArray, so it needs at least as many entries. Entry i
    /// delays meteor i's spawn, and so its landing, past spawnTime.
    /// </summary>
    [SerializeField]
    [Tooltip("Impact time delays (in seconds) of individual meteors.")]
    private float[] _ImpactTimeArray;

    [Header("Radar detection")]
    [SerializeField]
    [Tooltip("How many seconds befor the impact the player is alerted.")]
    private float _baseTime = 15;
    [Tooltip("How accurate is the warning in meters. If negative there is no accuracy.")]
    [SerializeField]
    private float _baseAccuracy = -1;
    [SerializeField]
    [Tooltip("Aleart time when radarbot is operational.")]
    private float _radarTime = 60;
    [SerializeField]
    [Tooltip("Alert accuracy when radarbot is operational.")]
    private float _radarAccuracy = 150;
    [SerializeField]
    [Tooltip("Alert time when upgraded radarbot is operational.")]
    private float _researchTime = 120;
    [SerializeField]
    [Tooltip("Alert accuracy when upgraded radarbot is operational.")]
    private float _researchAccuracy = 50;

    [Header("Effects")]
    [SerializeField]
    private GameObject _MeteorImpactAreaEffect;

    //Sounds
    [SerializeField]
    [Header("Sounds")]
    private AudioClip _MeteorHitVoice;
    public string MeteorHitVoice
    {
        get { return _MeteorHitVoice != null ? _MeteorHitVoice.name : null; }
    }

    private GameObject[] _Meteor;

    /// <summary>
    /// Offset from a meteor's ground target to its spawn point, set once in Init. Meteors fly back
    /// along its negation.
    /// </summary>
    private Vector3 _spawnVector;
    private float _alertAheadOfTime;
    private float _alertAccuracy;
    private float _meteorSpeed;

    /// <summary>
    /// Counts registered radars. Only the 0-to-1 and 1-to-0 transitions change the alert settings.
    /// </summary>
    private int _numberOfOperationalRadars = 0;
    /// <summary>
    /// Largest shift length plus the damage radius at maximum scale. It bounds how far any meteor's
    /// damage can reach from the salvo center.
    /// </summary>
    private float _totalImpactRadius;
    private Quaternion _impactShiftRotation;

    public bool asteroidBeltEntered { get; private set; }
    public Vector3 impactPosition { get; private set; }
    public double spawnTime { get; private set; }
    public float travelTime { get; private set; }

    /// <summary>
    /// Time until the undelayed landing at spawnTime + travelTime, floored at 0. Meteors with a
    /// positive entry in _ImpactTimeArray land later than this.
    /// </summary>
    public double TimeUntilImpact { get { return Mathf.Max((float)(spawnTime + travelTime - GameLogic.instance.playTime), 0); } }
    /// <summary>
    /// Null whenever the current alert accuracy is negative, so readers must check HasValue.
    /// </summary>
    public Vector3? ApproximateImpact { get; private set; }

    /// <summary>
    /// Reset to the meteor count per salvo and decremented on each collision. Reaching zero starts
    /// the next salvo.
    /// </summary>
    private int _impactsLeft;
    /// <summary>
    /// Lets HandleVictimsHit post at most one structure-hit warning per salvo. PrepareMeteorSpawn
    /// sets it back to true.
    /// </summary>
    private bool _showImpactWarning;

    /// <summary>
    /// Non-null only while an alert is still pending, because AlertCoroutine clears it when it
    /// finishes. ChangeAlertTime uses this to tell a pending alert from one already shown.
    /// </summary>
    private IEnumerator _AlertCoroutineHandle;

    private EffectSettings[] _EffectSettings;
    private EffectSettings _EffectSettingsPrefab;

    // damaging meteor
    private BulletDamagerDamage[] _BulletDamagerDamage;
    private BulletDamagerDamage _BulletDamagerDamagePrefab;

    // meteor damaging others
    private BulletDamageAreaSphere[] _BulletDamageAreaSphere;
    private BulletDamageAreaSphere _BulletDamageAreaSpherePrefab;

    private BulletControllerProjectile[] _ProjectileController;

    private GameObject[] _MeteorBall;

    private GameObject[] _ImpactEffect;

    /// <summary>
    /// Handle returned by ShowIcon, kept so the icon can be passed to RemoveIcon before it is
    /// replaced.
    /// </summary>
    private object _MiniMapObjectRef;

    /// <summary>
    /// Empty anchor placed at ApproximateImpact that the minimap icon and the hit warning follow.
    /// </summary>
    private GameObject _Impact;

    public bool AlertCountdownShow
    {
        get => _alertCountdownShow;
        // Raises OnAlertCountdownShow only when the value actually changes, so repeated sets cause
        // no extra events.
        private set
        {
            if (value != _alertCountdownShow)
            {
                _alertCountdownShow = value;
                OnAlertCountdownShow?.Invoke(_alertCountdownShow);
            }
        }
    }

    private bool _alertCountdownShow;


    /// <summary>
    /// Must run once before EnterAsteroidBelt, LoadGame or OnLoadFinished, because it creates the
    /// pool, the _Impact anchor and every per-meteor array those methods index.
    /// </summary>
    public void Init()
    {
        GameLogic.instance.ResearchManager.OnRadarbotUpgrade += OnRadarBotUpgrade_Handler;

        _Impact = new GameObject("Impact");
        _Impact.transform.parent = transform;

        _meteorSpeed = _MeteorHandlerPrefab.GetComponent<EffectSettings>().MoveSpeed;

        // Spawns at 45 degrees of elevation along the x/z diagonal. With a height of 30 this gives
        // (21.21, 30, 21.21), whose length is 30·√2 ≈ 42.43.
        _spawnVector = new Vector3(_spawnHeight / (float)Math.Sqrt(2), _spawnHeight, _spawnHeight / (float)(Math.Sqrt(2)));

        _alertAccuracy = _baseAccuracy;
        _alertAheadOfTime = _baseTime;

        // Instantiate copies the active state, so deactivating the prefab first makes every clone
        // start hidden until SpawnMeteor activates it.
        _MeteorHandlerPrefab.SetActive(false);

        _Meteor = new GameObject[_ImpactShiftArray.Length];
        _EffectSettings = new EffectSettings[_Meteor.Length];
        _EffectSettingsPrefab = _MeteorHandlerPrefab.GetComponent<EffectSettings>();

        _BulletDamagerDamage = new BulletDamagerDamage[_Meteor.Length];
        _BulletDamagerDamagePrefab = _MeteorHandlerPrefab.GetComponent<BulletDamagerDamage>();

        _BulletDamageAreaSphere = new BulletDamageAreaSphere[_Meteor.Length];
        _BulletDamageAreaSpherePrefab = _MeteorHandlerPrefab.GetComponent<BulletDamageAreaSphere>();

        _ProjectileController = new BulletControllerProjectile[_Meteor.Length];

        _MeteorBall = new GameObject[_Meteor.Length];

        _ImpactEffect = new GameObject[_Meteor.Length];

        _meteorScale_Save = new float[_Meteor.Length];
        _meteorHit_Save = new bool[_Meteor.Length];


        float maxShiftLength = 0;

        for (int i = 0; i < _Meteor.Length; i++)
        {
            // The impact-area markers are pooled one per meteor. GetApproximateImpact shows them
            // and the collision handler hides them.
            _ImpactEffect[i] = Instantiate(_MeteorImpactAreaEffect, transform);
            _ImpactEffect[i].SetActive(false);

            float shiftLength = _ImpactShiftArray[i].magnitude;
            if (shiftLength > maxShiftLength)
                maxShiftLength = shiftLength;

            _Meteor[i] = Instantiate(_MeteorHandlerPrefab);
            _Meteor[i].name = _MeteorHandlerPrefab.name;

            _Meteor[i].transform.parent = gameObject.transform;

            _EffectSettings[i] = _Meteor[i].GetComponent<EffectSettings>();
            _BulletDamagerDamage[i] = _Meteor[i].GetComponent<BulletDamagerDamage>();
            _BulletDamageAreaSphere[i] = _Meteor[i].GetComponent<BulletDamageAreaSphere>();

            // The child carrying ProjectileCollisionBehaviour is the visible ball that gets scaled
            // per meteor.
            _MeteorBall[i] = _Meteor[i].GetComponentInChildren<ProjectileCollisionBehaviour>().gameObject;

            _ProjectileController[i] = _Meteor[i].GetComponent<BulletControllerProjectile>();
            _ProjectileController[i].Init(null, this, null);

            // Meteors are deactivated rather than destroyed so the same objects serve every salvo.
            // Re-running Init on disable readies the controller for the next flight.
            _ProjectileController[i].destroyFunction = (obj) => { obj.SetActive(false); };

            // A per-iteration copy is needed because the lambdas below would otherwise capture the
            // single loop variable and all see _Meteor.Length.
            int tempIndex = i;

            // _meteorHit_Save[i] is true only between a meteor's collision and its effect
            // deactivation. Save and load use this to skip meteors that have already landed.
            _EffectSettings[i].EffectDeactivated += (o, e) => { _meteorHit_Save[tempIndex] = false; };
            _ProjectileController[i].OnBulletDisable += (obj) => { _ProjectileController[tempIndex].Init(null, this, null); };

            _EffectSettings[i].CollisionEnter += delegate (object sender, CollisionInfo e)
            {
                _ImpactEffect[tempIndex].SetActive(false);

                _meteorHit_Save[tempIndex] = true;

                // The final collision of a salvo clears the countdown and the minimap icon and
                // schedules the next salvo. Earlier collisions only shake the camera and report
                // the hit point.
                if (--_impactsLeft == 0)
                {
                    AlertCountdownShow = false;

                    if (_MiniMapObjectRef != null)
                    {
                        GameLogic.instance.miniMapRenderer.RemoveIcon(_MiniMapObjectRef);
                        _MiniMapObjectRef = null;
                    }

                    PrepareMeteorSpawn();
                }

                GameLogic.instance.mainCamera.ShakeCamera(_Meteor[tempIndex].transform.position, 1f);

                OnMeteoriteImpact?.Invoke(e.Hit.point);
            };

        }

        // Example: a largest shift of 5, a base damage radius of 3 and a maximum scale of 2 give 5
        // + 3·2 = 11.
        _totalImpactRadius = (maxShiftLength + _BulletDamageAreaSpherePrefab.radius * _maxMeteorScale);

        // Every meteor travels the full spawn-vector length, for example 42.43 / 10 speed ≈ 4.24
        // s, so one travelTime serves the whole salvo.
        travelTime = _spawnVector.magnitude / _meteorSpeed;
    }

    /// <summary>
    /// Called whenever player gets within of asteroid belt range (first time).
    /// </summary>
    public void EnterAsteroidBelt()
    {
        // Only the first call has any effect. Later calls return at once, so the first salvo and
        // the achievement are triggered once.
        if (asteroidBeltEntered)
            return;
        asteroidBeltEntered = true;

        OnAsteroidBeltEntered?.Invoke();

        PrepareMeteorSpawn();

        ResearchManager rm = GameLogic.instance.ResearchManager;
        rm.ShowHiddenResearch(EResearch.Radarbot, EResearch.RadarbotUpgrade);

        AchievementManager.instance.AddAmount(EAchievement.GetReadyForCraters, 1);
    }

    public void RegisterRadar()
    {

        _numberOfOperationalRadars++;

        // Further radars change nothing. A radar that registers after the upgrade research is
        // already complete gets the research values directly and reveals collectable sectors.
        if (_numberOfOperationalRadars == 1)
        {
            var isUpgraded = GameLogic.instance.ResearchManager.IsResearchComplete(EResearch.RadarbotUpgrade);

            ChangeAlertTime(
                isUpgraded ? _researchTime : _radarTime,
                isUpgraded ? _researchAccuracy : _radarAccuracy
            );

            if (isUpgraded)
                ShowCollectableResources();
        }

    }

    public void DeregisterRadar()
    {
        // Guards against the counter going negative, which would stop the return to base values
        // when it reaches zero.
        if (_numberOfOperationalRadars == 0)
        {
            Debug.LogWarning("DeregisterRadar() called more times than RegisterRadar().");
            return;
        }

        _numberOfOperationalRadars--;

        if (_numberOfOperationalRadars == 0)
            ChangeAlertTime(_baseTime, _baseAccuracy);
    }

    private void ChangeAlertTime(float alertAheadOfTime, float alertAccuracy)
    {
        // Skipping identical values avoids restarting the pending alert or redrawing the minimap
        // icon.
        if (_alertAheadOfTime == alertAheadOfTime && _alertAccuracy == alertAccuracy)
            return;

        _alertAheadOfTime = alertAheadOfTime; _alertAccuracy = alertAccuracy;

        if (asteroidBeltEntered)
        {
            // While the alert is still pending, it is restarted with the new lead time. For
            // example, switching from 15 s to 60 s can make the new alert time already past, so it
            // fires almost immediately.
            if (_AlertCoroutineHandle != null)
            {
                StopCoroutine(_AlertCoroutineHandle);
                CoroutineHelper.CheckedStartCoroutine(this, out _AlertCoroutineHandle, () => AlertCoroutine(spawnTime + travelTime - _alertAheadOfTime));
            }
            else if (TimeUntilImpact > 0)
            {
                // The alert has already fired but the impact is still ahead, so the location
                // estimate and icon are redone at the new accuracy. With a negative accuracy,
                // ApproximateImpact becomes null, no icon is shown and the area markers are
                // hidden.
                GetApproximateImpact();

                if (_MiniMapObjectRef != null)
                {
                    GameLogic.instance.miniMapRenderer.RemoveIcon(_MiniMapObjectRef);
                    _MiniMapObjectRef = null;
                }
                if (ApproximateImpact.HasValue)
                {

                    _Impact.transform.position = ApproximateImpact.Value;
                    _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(_Impact.transform, _alertAccuracy + _totalImpactRadius, MiniMapRenderer.EMiniMapIcon.METEOR_IMPACT, MiniMapRenderer.EArrayOffset.METEOR_IMPACT, false);
                }
            }
        }

    }

    public Transform GetSpawnPoint(int index = 1)
    {
        return null;
    }

    #region SPAWNING AND COUNTDOWN

    private void PrepareMeteorSpawn()
    {
        // spawnTime is on the game's playTime clock. With both rate bounds at their default of 2,
        // the spawn always comes 2 s after this call.
        spawnTime = UnityEngine.Random.Range(_minSpawnRate, _maxSpawnRate) + GameLogic.instance.playTime;

        InstantiateImpactPosition();

        for (int i = 0; i < _Meteor.Length; i++)
        {
            // The scale is rolled now rather than at spawn, because GetApproximateImpact sizes the
            // area markers from it before the meteor appears and it is saved for reload.
            _meteorScale_Save[i] = UnityEngine.Random.Range(_minMeteorScale, _maxMeteorScale);
            int meteorIndex = i;

            CoroutineHelper.CheckedStartCoroutine(this, () => SpawnCoroutine(spawnTime + _ImpactTimeArray[meteorIndex], meteorIndex));

        }

        // A pending alert from an earlier salvo is stopped so that only one AlertCoroutine holds
        // the handle.
        if (_AlertCoroutineHandle != null)
        {
            Log.LogError("Previous alert hasn't been triggered yet. Only one AlertCoroutine should be running at any given time.");
            StopCoroutine(_AlertCoroutineHandle);
        }
        CoroutineHelper.CheckedStartCoroutine(this, out _AlertCoroutineHandle, () => AlertCoroutine(spawnTime + travelTime - _alertAheadOfTime));

        _impactsLeft = _Meteor.Length;
        _showImpactWarning = true;
    }

    private string GetTimeToImpactString(double alertTime)
    {
        // alertTime is the impact time minus _alertAheadOfTime, so this equals the seconds left
        // until the undelayed landing, rounded up. Firing 0.3 s late with a 15 s lead gives
        // ceil(14.7) = "15".
        return Math.Ceiling(_alertAheadOfTime + (alertTime - GameLogic.instance.playTime)).ToString("N0");
    }

    private IEnumerator AlertCoroutine(double alertTime)
    {
        // The frame loop covers any remainder after the wait, so the alert never fires before
        // playTime reaches alertTime.
        yield return new WaitForSeconds((float)(alertTime - GameLogic.instance.playTime));
        while (alertTime > GameLogic.instance.playTime) yield return null;

        // Waiting out load and save keeps the message and icon from appearing mid-save or from
        // state that a load is about to replace.
        while (GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();

        AlertCountdownShow = true;

        GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.Angry);

        // A non-negative accuracy adds a located message and a minimap circle of radius accuracy +
        // _totalImpactRadius. A negative one gives only a timed message.
        if (_alertAccuracy >= 0)
        {
            GetApproximateImpact();

            MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/IncomingMeteorHeader"), ScriptLocalization.Get("Alerts/IncomingMeteorBody").Replace("{[NUM]}", GetTimeToImpactString(alertTime)), ApproximateImpact.Value, sprMeteor);

            _Impact.transform.position = ApproximateImpact.Value;
            if (_MiniMapObjectRef != null)
            {
                GameLogic.instance.miniMapRenderer.RemoveIcon(_MiniMapObjectRef);
                _MiniMapObjectRef = null;
            }
            _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(_Impact.transform, _alertAccuracy + _totalImpactRadius, MiniMapRenderer.EMiniMapIcon.METEOR_IMPACT, MiniMapRenderer.EArrayOffset.METEOR_IMPACT, false);
        }
        else
            MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/IncomingMeteorHeader"), ScriptLocalization.Get("Alerts/IncomingMeteorBody").Replace("{[NUM]}", GetTimeToImpactString(alertTime)), sprMeteor);

        // Clearing the handle marks the alert as fired for ChangeAlertTime and PrepareMeteorSpawn.
        _AlertCoroutineHandle = null;
    }

    private void GetApproximateImpact()
    {
        if (_alertAccuracy >= 0)
        {
            // The estimate lies up to _alertAccuracy metres from the true center. It is clamped to
            // the full plane, not the inset range, and then dropped onto the ground.
            var rndVect = UnityEngine.Random.insideUnitCircle * _alertAccuracy;
            var rawImpactLocation = new Vector3(impactPosition.x + rndVect.x, impactPosition.y, impactPosition.z + rndVect.y);
            var clampedImpactLocation = new Vector3(
                Mathf.Clamp(rawImpactLocation.x, _planePosition.x, _planePosition.x + _planeWidth),
                rawImpactLocation.y,
                Mathf.Clamp(rawImpactLocation.z, _planePosition.z, _planePosition.z + _planeDepth)
            );
            ApproximateImpact = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, clampedImpactLocation);

            for (var i = 0; i < _ImpactEffect.Length; i++)
            {
                // Each marker starts from that meteor's real rotated target. The raycast runs from
                // the spawn point back along the flight path for 5 × height, well beyond the path
                // length of about 1.41 × height, to find the terrain point.
                var shiftedLocation = impactPosition + (_impactShiftRotation * new Vector3(_ImpactShiftArray[i].x, 0, _ImpactShiftArray[i].y));
                RaycastHit hit;
                if (Physics.Raycast(shiftedLocation + _spawnVector, -_spawnVector, out hit, 5 * _spawnHeight, WorldUtils.TerrainLayerMask))
                {
                    // Each marker gets its own blur offset, so markers do not reveal the exact
                    // pattern.
                    rndVect = UnityEngine.Random.insideUnitCircle * _alertAccuracy;
                    _ImpactEffect[i].transform.position = new Vector3(hit.point.x + rndVect.x, hit.point.y, hit.point.z + rndVect.y);
                    var scale = _ImpactEffect[i].transform.localScale;
                    // The diameter covers the blur plus the scaled damage radius. For example,
                    // with accuracy 50, radius 3 and scale 1.5 the result is 2·(50 + 4.5) = 109.
                    scale.x = 2 * (_alertAccuracy + _BulletDamageAreaSpherePrefab.radius * _meteorScale_Save[i]);
                    scale.z = scale.x;
                    _ImpactEffect[i].transform.localScale = scale;
                    _ImpactEffect[i].SetActive(true);
                }
            }
        }
        else
        {
            ApproximateImpact = null;
            for (var i = 0; i < _ImpactEffect.Length; i++)
            {
                _ImpactEffect[i].SetActive(false);
            }
        }

    }

    private IEnumerator SpawnCoroutine(double spawnTime, int index)
    {
        // Same timing rule as AlertCoroutine: the spawn waits for playTime and for any load or
        // save to finish.
        yield return new WaitForSeconds((float)(spawnTime - GameLogic.instance.playTime));
        while (spawnTime > GameLogic.instance.playTime) yield return null;

        while (GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();

        SpawnMeteor(index);
    }

    private void InstantiateImpactPosition()
    {
        // Insetting both ranges by _totalImpactRadius keeps every rotated shift and its damage
        // sphere on the plane. For example, a width of 100 from x = 0 with a radius of 11 gives x
        // in [11, 89].
        float x = UnityEngine.Random.Range(_planePosition.x + _totalImpactRadius, _planePosition.x + _planeWidth - _totalImpactRadius);
        float y = _planePosition.y;
        float z = UnityEngine.Random.Range(_planePosition.z + _totalImpactRadius, _planePosition.z + _planeDepth - _totalImpactRadius);
        impactPosition = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, new Vector3(x, y, z));

        // A random yaw turns the whole shift pattern around the center. Lengths do not change, so
        // the inset above still holds.
        _impactShiftRotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
    }

    private void SpawnMeteor(int index)
    {
        // The start point is the rotated target plus the spawn vector, so moving along
        // -_spawnVector leads straight back to that target.
        _Meteor[index].transform.position = impactPosition + _impactShiftRotation * new Vector3(_ImpactShiftArray[index].x, 0, _ImpactShiftArray[index].y) + _spawnVector;

        //set scale
        _MeteorBall[index].transform.localScale = _MeteorHandlerPrefab.transform.localScale * _meteorScale_Save[index];

        _BulletDamagerDamage[index].amount = _BulletDamagerDamagePrefab.damage.amount * _meteorScale_Save[index];

        _BulletDamageAreaSphere[index].radius = _BulletDamageAreaSpherePrefab.radius * _meteorScale_Save[index];
        _EffectSettings[index].ColliderRadius = _EffectSettingsPrefab.ColliderRadius * _meteorScale_Save[index];

        _EffectSettings[index].MoveVector = -_spawnVector.normalized;
        _EffectSettings[index].UseMoveVector = true;
        // A move distance of 3 × height exceeds the path length of about 1.41 × height, so the
        // meteor reaches the ground before its travel limit.
        _EffectSettings[index].MoveDistance = _spawnHeight * 3;
        _EffectSettings[index].IsHomingMove = false;

        _Meteor[index].SetActive(true);

        // The deactivation mode is set after activation and before the effect finishes.
        // OnLoadFinished sets it again for restored meteors.
        _EffectSettings[index].InstanceBehaviour = EffectSettings.DeactivationEnum.Deactivate;


        AL.SoundManager.SoundManager.instance.PlaySoundEffect("meteor");
    }

    private void OnRadarBotUpgrade_Handler()
    {
        // Without an operational radar the upgrade is only recorded. RegisterRadar picks it up
        // when the first radar arrives.
        if (_numberOfOperationalRadars > 0)
        {
            ChangeAlertTime(_researchTime, _researchAccuracy);
            ShowCollectableResources();
        }
    }

    private void ShowCollectableResources()
    {
        // Marks every collectable sector as discovered and shows its minimap icon. This runs
        // whenever upgraded radar coverage starts.
        foreach (var sector in GameLogic.instance.sectorManager.collectableSectors)
        {
            sector.isDiscovered = true;
            sector.ShowMinimapIcon();
        }
    }

    public void HandleVictimsHit(IEnumerable<IHealth> victimsHit)
    {

        // Called with the victims of a meteor's damage. A live structure sets the flag, but any
        // dead structure met in the list ends the loop with no warning and suppresses warnings for
        // the rest of the salvo.
        bool hit = false;

        foreach (IHealth health in victimsHit)
        {

            if (health is StructureController)
            {

                hit = true;

                if (!((StructureController)health).IsAlive())
                {
                    _showImpactWarning = false;
                    hit = false;
                    break;
                }

            }

        }

        // _showImpactWarning turns false after the first warning, so only one message, minimap
        // warning, event and voice line fire per salvo.
        if (hit && _showImpactWarning)
        {

            MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/MeteorImpactHeader"), ScriptLocalization.Get("Alerts/MeteorImpactBody"), impactPosition, sprMeteor);

            //show minimap warning
            GameLogic.instance.miniMapRenderer.ShowWarning(_Impact.transform);

            OnStructureHitByMeteor?.Invoke();

            AL.SoundManager.SoundManager.instance.PlaySoundEffect(MeteorHitVoice);

            _showImpactWarning = false;
        }

    }

    #endregion

    #region SAVING AND LOADING

    [SerializeField]
    private Sprite sprMeteor;

    private float[] _meteorScale_Save;

    private bool[] _meteorHit_Save;

    public void BulletDeactivated(BulletControllerBase bullet) { }

    public void SaveGame(ISaveLoadContext ctx)
    {

        ctx.Custom("asteroidBeltEntered", asteroidBeltEntered);

        ctx.Custom("_alertAheadOfTime", _alertAheadOfTime);
        ctx.Custom("_alertAccuracy", _alertAccuracy);

        ctx.Custom("_numberOfOperationalRadars", _numberOfOperationalRadars);

        // Salvo state exists only after entering the belt. LoadGame reads the same keys under the
        // same condition.
        if (asteroidBeltEntered)
        {

            ctx.Custom("_impactsLeft", _impactsLeft);
            ctx.Custom("_showImpactWarning", _showImpactWarning);
            ctx.Custom("_impactShiftRotation", _impactShiftRotation);

            ctx.Custom("spawnTime", spawnTime);
            ctx.Custom("impactPosition", impactPosition);

            // A nullable value is stored as a presence flag plus a value, and LoadGame reads the
            // value only when the flag is true.
            ctx.Custom("ApproximateImpactExists", ApproximateImpact.HasValue);
            if (ApproximateImpact.HasValue)
                ctx.Custom("ApproximateImpact", ApproximateImpact.Value);

            ctx.Custom("_alertCountdownShow", _alertCountdownShow);

            ctx.Custom("_meteorScale_Save", _meteorScale_Save);
            ctx.Custom("_meteorHit_Save", _meteorHit_Save);

            ctx.Trans("impact", _Impact, true, false, false);

            // Active states are stored separately because the markers are shown and hidden by
            // code, not by the transform data.
            for (int i = 0; i < _ImpactEffect.Length; i++)
            {
                ctx.Trans($"ImpactEffect{i}", _ImpactEffect[i], true, false, true);
                ctx.Custom($"ImpactEffectShown{i}", _ImpactEffect[i].activeSelf);
            }

        }

    }

    /// <summary>
    /// Expects Init to have run, since it writes into _Impact, _ImpactEffect and the pooled arrays.
    /// travelTime is not saved and comes from Init.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {

        asteroidBeltEntered = (bool)ctx.Custom("asteroidBeltEntered");

        _alertAheadOfTime = (float)ctx.Custom("_alertAheadOfTime");
        _alertAccuracy = (float)ctx.Custom("_alertAccuracy");

        _numberOfOperationalRadars = (int)ctx.Custom("_numberOfOperationalRadars");


        if (asteroidBeltEntered)
        {

            _impactsLeft = (int)ctx.Custom("_impactsLeft");

            if (ctx.Version < 5)
            {
                ctx.Custom("_decalsLeft");
            }

            _showImpactWarning = (bool)ctx.Custom("_showImpactWarning");

            _impactShiftRotation = (Quaternion)ctx.Custom("_impactShiftRotation");

            spawnTime = (double)ctx.Custom("spawnTime");
            impactPosition = (Vector3)ctx.Custom("impactPosition");

            if ((bool)ctx.Custom("ApproximateImpactExists"))
                ApproximateImpact = (Vector3)ctx.Custom("ApproximateImpact");

            _alertCountdownShow = (bool)ctx.Custom("_alertCountdownShow");

            // The current arrays are passed as defaults for the read.
            _meteorScale_Save = (float[])ctx.Custom("_meteorScale_Save", _meteorScale_Save);
            _meteorHit_Save = (bool[])ctx.Custom("_meteorHit_Save", _meteorHit_Save);

            ctx.Trans("impact", _Impact, true, false, false);

            for (int i = 0; i < _ImpactEffect.Length; i++)
            {
                ctx.Trans($"ImpactEffect{i}", _ImpactEffect[i], true, false, true);
                _ImpactEffect[i].SetActive((bool)ctx.Custom($"ImpactEffectShown{i}"));
            }

        }

    }

    /// <summary>
    /// Rebuilds the coroutines that were running at save time, using the restored spawnTime against
    /// the current playTime.
    /// </summary>
    public void OnLoadFinished()
    {

        if (asteroidBeltEntered)
        {

            if (_impactsLeft > 0)
            {
                double alertTime = spawnTime + travelTime - _alertAheadOfTime;
                // If the alert had not fired yet it is restarted. Otherwise only the minimap
                // circle is redrawn at the saved _Impact position, and only when accuracy is
                // non-negative.
                if (alertTime > GameLogic.instance.playTime)
                {
                    CoroutineHelper.CheckedStartCoroutine(this, out _AlertCoroutineHandle, () => AlertCoroutine(spawnTime + travelTime - _alertAheadOfTime));
                }
                else
                {
                    if (_alertAccuracy >= 0)
                    {
                        _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(_Impact.transform, _alertAccuracy + _totalImpactRadius, MiniMapRenderer.EMiniMapIcon.METEOR_IMPACT, MiniMapRenderer.EArrayOffset.METEOR_IMPACT, false);
                    }
                }
            }

            for (int i = 0; i < _Meteor.Length; i++)
            {

                // Meteors that had already hit are only reset to not-hit. Unspawned ones are
                // rescheduled, and ones already in flight get their scaled settings back from
                // SpawnMeteor, without repositioning, before the projectile controller resumes.
                if (!_meteorHit_Save[i])
                {

                    if (spawnTime + _ImpactTimeArray[i] > GameLogic.instance.playTime)
                    {
                        int meteorIndex = i;
                        CoroutineHelper.CheckedStartCoroutine(this, () => SpawnCoroutine(spawnTime + _ImpactTimeArray[meteorIndex], meteorIndex));
                    }
                    else
                    {
                        _MeteorBall[i].transform.localScale = _MeteorHandlerPrefab.transform.localScale * _meteorScale_Save[i];

                        _BulletDamagerDamage[i].amount = _BulletDamagerDamagePrefab.damage.amount * _meteorScale_Save[i];

                        _BulletDamageAreaSphere[i].radius = _BulletDamageAreaSpherePrefab.radius * _meteorScale_Save[i];
                        _EffectSettings[i].ColliderRadius = _EffectSettingsPrefab.ColliderRadius * _meteorScale_Save[i];

                        _EffectSettings[i].MoveVector = -_spawnVector.normalized;
                        _EffectSettings[i].UseMoveVector = true;
                        _EffectSettings[i].MoveDistance = _spawnHeight * 3;
                        _EffectSettings[i].IsHomingMove = false;

                        _ProjectileController[i].OnLoadFinished();
                    }

                }
                else
                    _meteorHit_Save[i] = false;

                // Applied to every pooled meteor, matching what SpawnMeteor sets after activation.
                _EffectSettings[i].InstanceBehaviour = EffectSettings.DeactivationEnum.Deactivate;

            }

        }

    }
    #endregion
}
