/*
 * Tracks one player's economy: spendable resources and their running total, collectable resources
 * capped by per-type targets, and population with its target and highest value reached. Every
 * value goes through a private setter that clamps it, raises a change event only on a real change,
 * and for targets checks whether the reached state flipped. Init must run first, because it fills
 * the values in a set order, builds the two producer managers that receive this instance, and
 * subscribes to the war status. Saving and loading read and write the backing fields directly, so
 * loading skips every setter, clamp and event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerResources : ISaveLoad
{
	#region Properties
	UsableResources _usableResources = UsableResources.zero;
	public UsableResources usableResources {
		get { return _usableResources; }
		private set {
			UsableResources oldValue = _usableResources;
			_usableResources = value;

			// A negative component is replaced through EachMax against zero before any listener
			// sees the value, so a subtraction that overshoots is not stored as a negative.
			if( !_usableResources.allNonNegative )
				_usableResources = UsableResources.EachMax( UsableResources.zero, _usableResources );

			// The event fires only when the stored value differs from the previous one, and it
			// receives the clamped value, not the raw one.
			if( null != usableResourcesChanged && oldValue != usableResources )
				usableResourcesChanged( this, usableResources );
		}
	}

	UsableResources _totalUsableResources = UsableResources.zero;
	public UsableResources TotalUsableResources {
		get { return _totalUsableResources; }
		private set {
			// Unlike usableResources, this setter raises its event on every assignment, even when
			// the value is unchanged, and it applies no clamp.
			_totalUsableResources = value;

			if( null != OnTotalUsableResourcesChanged )
				OnTotalUsableResourcesChanged( _totalUsableResources );
		}
	}
    #endregion

    #region Events
    public event System.Action<PlayerResources, UsableResources> usableResourcesChanged;
	public event System.Action<UsableResources> OnTotalUsableResourcesChanged;
	#endregion

    #region Properties
    CollectableResources _collectableResources = CollectableResources.zero;
	public CollectableResources collectableResources {
		get { return _collectableResources; }
		private set { 
			CollectableResources oldValue = _collectableResources;
			_collectableResources = value;

			if( !_collectableResources.allNonNegative )
				_collectableResources = CollectableResources.EachMax( CollectableResources.zero, _collectableResources );

			// The EachMin against the target makes the target a ceiling, so anything collected
			// beyond it is discarded; with a target of zero for a type, nothing of that type is
			// kept.
			_collectableResources = CollectableResources.EachMin( _collectableResources, _collectableResourcesTarget );

			if( null != collectableResourcesChanged && oldValue != collectableResources )
				collectableResourcesChanged( this, collectableResources );

			// The old amount is paired with the current target so that the reached check measures
			// only this change; the target setter mirrors this by pairing the current amount with
			// the old target.
			NotifyIfCollectableResourcesTargetReachedChanged( oldValue, collectableResourcesTarget );
		}
	}

	CollectableResources _collectableResourcesTarget = CollectableResources.zero;
	public CollectableResources collectableResourcesTarget {
		get { return _collectableResourcesTarget; }
		private set {
			CollectableResources oldValue = _collectableResourcesTarget;
			_collectableResourcesTarget = value;

			if( !_collectableResourcesTarget.allNonNegative )
				_collectableResourcesTarget = CollectableResources.EachMax( CollectableResources.zero, _collectableResourcesTarget );

			NotifyIfCollectableResourcesTargetReachedChanged( collectableResources, oldValue );
		}
	}

	bool _unlimitedUsableResources = false;
	public bool unlimitedUsableResources {
		get { return _unlimitedUsableResources; }
		set {
			// The setter acts only on a real change, and it replaces the balance outright:
			// switching off sets each component to 1000 whatever was held before, and switching on
			// sets each to 99999.
			if( _unlimitedUsableResources != value ) {
				_unlimitedUsableResources = value;

				if (_unlimitedUsableResources) {
                    usableResources = new UsableResources() { resourceA = UNLIMITED_USABLE_RESOURCES_VALUE, resourceB = UNLIMITED_USABLE_RESOURCES_VALUE, resourceC = UNLIMITED_USABLE_RESOURCES_VALUE };
				} else {
                    usableResources = new UsableResources() { resourceA = LIMITED_USABLE_RESOURCES_VALUE, resourceB = LIMITED_USABLE_RESOURCES_VALUE, resourceC = LIMITED_USABLE_RESOURCES_VALUE };
                }
			}
		}
	}

	int _population = 0;
	public int population {
    	get { return _population; }
		private set {
			int oldValue = _population;
			_population = value;

			// Negative population is clamped to zero, so SubtractPopulation(50) at a population of
			// 30 leaves 0.
			if( _population < 0)
				_population = 0;

			// The high-water mark and the change event run only on a real change, but the target
			// check below runs on every assignment.
			if( oldValue != population ) {
				highestPopulationReached = population;

				if( null != populationChanged )
					populationChanged( this, population );
			}
			
			NotifyIfPopulationTargetReachedChanged( oldValue, populationTarget );
		}
	}

    int _highestPopulationReached = 0;
    public int highestPopulationReached {
        get { return _highestPopulationReached; }
        private set {
            // The value only ever rises, so assigning a lower population is ignored and no
            // achievement is updated.
            if (value > _highestPopulationReached) {
                _highestPopulationReached = value;
                if (null != OnHighestPopulationReachedChanged)
                    OnHighestPopulationReachedChanged(this, _highestPopulationReached);
                // Population is read here instead of value; they match because this setter is only
                // assigned from the population setter.
                AchievementManager.instance.SetAmount(EAchievement.PopulationGrowth, population);
                AchievementManager.instance.SetAmount(EAchievement.PopulationStability, population);
            }
        }
    }

    int _populationTarget;
	public int populationTarget {
		get { return _populationTarget; }
		private set {
			int oldValue = _populationTarget;
			_populationTarget = value;

			if( _populationTarget < 0)
				_populationTarget = 0;

			NotifyIfPopulationTargetReachedChanged( population, oldValue );
		}
	}

	public int PopulationTargetPercentage{
		get{ 
			// A target of zero or less counts as fully reached and returns 100, which also avoids
			// dividing by zero.
			if( _populationTarget <= 0 )
				return 100;
			// Integer division truncates: population 59 with target 60 gives 5900 / 60 = 98, and
			// population 70 with target 60 gives 116, capped to 100.
			int percentage = (100 * _population) / _populationTarget;
			return percentage <= 100 ? percentage : 100;
		}
	}

    /// <summary>
    /// Casualties counted since the last time the war status turned inactive.
    /// </summary>
    int _casualtiesInWarCycle;

    /// <summary>
    /// Play time of the last population change; the reminder measures elapsed time from here.
    /// </summary>
    double _populationChangedInGameTime;
    #endregion

    #region Events
    public event Action<PlayerResources, CollectableResources> collectableResourcesChanged;
	public event Action<PlayerResources> collectableResourcesTargetsReachedChanged;
	public event Action<PlayerResources, int> populationChanged;
	public event Action<PlayerResources, int> OnHighestPopulationReachedChanged;
	public event Action<PlayerResources> populationTargetReachedChanged;
    #endregion

    #region Fields
    GameLogic _Logic;

	PlayerResourceProducerManager _ResourceProducerManager;
	PlayerPopulationProducerManager _PopulationProducerManager;

    const int UNLIMITED_USABLE_RESOURCES_VALUE = 99999;
    const int LIMITED_USABLE_RESOURCES_VALUE = 1000;

    /// <summary>
    /// Holds the fractional part of resourceC that has not been reported to the achievement yet.
    /// </summary>
    float _zappAchievementBuffer;
    #endregion

    #region Public Methods
    /// <summary>
    /// Order matters here. Population is set before its target, and collectables after their
    /// target, which caps them. Each setter's notification compares against the starting default
    /// of zero. This must be called before any producer call, since the managers are created here.
    /// </summary>
    public void Init( int startingPopulation, int populationTarget, UsableResources startingUsableResources, CollectableResources startingCollectableResources, CollectableResources collectableResourcesTarget ) {
		_Logic = GameLogic.instance;

		population = startingPopulation;
		this.populationTarget = populationTarget;
		usableResources = startingUsableResources;
		TotalUsableResources = startingUsableResources;
		this.collectableResourcesTarget = collectableResourcesTarget;
		collectableResources = startingCollectableResources;

		_ResourceProducerManager = new PlayerResourceProducerManager( this );
		_PopulationProducerManager = new PlayerPopulationProducerManager( this );

		_Logic.hiveManager.warStatus.activeChanged += OnWarStatusActiveChanged_Handler;
	}

	//
	// 	Examples: 
	//			AddUsableResources( new UsableResources( 200, 0, 50 ) );
	//			AddUsableResources( new UsableResources( 100, 300, 0 ) );
	//			AddUsableResources( UsableResources.zero );
	// 
	public void AddUsableResources( UsableResources amount ) {
		if( !unlimitedUsableResources ) {
			// Additions go to both the balance and the running total; in unlimited mode neither
			// changes.
			usableResources += amount;
			TotalUsableResources +=  amount;
			_zappAchievementBuffer += amount.resourceC;
			// Only the whole part is reported and the fraction carries over: a buffer of 0.5 plus
			// 2 gives 2.5, so 2 is reported and 0.5 stays.
			if( _zappAchievementBuffer >= 1f  ) {
				int resourceC = (int)_zappAchievementBuffer;
				_zappAchievementBuffer -= resourceC;
				AchievementManager.instance.AddAmount( EAchievement.ZappsWhereItsAt, resourceC );
			}
		}
	}

	//
	//	Examples: 
	//			ReturnUsableResources( new UsableResources( 150, 0, 30 ) );
	//			ReturnUsableResources( new UsableResources( 10, 120, 0 ) );
	//			ReturnUsableResources( UsableResources.zero );
	//
	public void ReturnUsableResources( UsableResources amount ) {
		if( !unlimitedUsableResources ) {
			// Refunds restore the balance but do not count toward TotalUsableResources or the
			// achievement buffer.
			usableResources += amount;
		}
	}

	//
	// 	Examples: 
	//			bool gotResources = RequestUsableResources( new UsableResources( 200, 0, 50 ) );
	//			bool gotResources = RequestUsableResources( new UsableResources( 0, 120, 200 ) );
	//			bool gotResources = RequestUsableResources( UsableResources.zero );
	// 
	public bool RequestUsableResources( UsableResources amount ) {
		if( !unlimitedUsableResources ) {
			// The whole request either succeeds or nothing changes: holding (100, 50, 0) and
			// asking for (200, 0, 50) leaves (-100, 50, -50), so it returns false and the balance
			// stays as it was.
			UsableResources remainder = usableResources - amount;

			if( remainder.allNonNegative ) {
				usableResources = remainder;
				return true;
			} else {
				return false;
			}
		} else {
			// In unlimited mode every request succeeds and nothing is deducted.
			return true;
		}
	}

	//
	// 	Examples: 
	//			bool enoughResources = AreUsableResourcesAvailable( new UsableResources( 200, 0, 50 ) );
	//			bool enoughResources = AreUsableResourcesAvailable( new UsableResources( 0, 120, 200 ) );
	//			bool enoughResources = AreUsableResourcesAvailable( UsableResources.zero );
	// 
	public bool AreUsableResourcesAvailable( UsableResources amount ) {
		if( !unlimitedUsableResources ) {
			UsableResources remainder = usableResources - amount;
			return remainder.allNonNegative;
		} else {
			return true;
		}
	}




    //
    // 	Examples: 
    //			AddCollectableResources( new CollectableResources( 200, 50 ) );
    //			AddCollectableResources( new CollectableResources( 0, 500 ) );
    //			AddCollectableResources( CollectableResources.zero );
    // 
    public void AddCollectableResources( CollectableResources amount ) {
		// Amounts above the target are dropped by the setter's cap, so the return from a later
		// request cannot exceed the target.
		collectableResources += amount;
	}

	//
	// 	Examples: 
	//			bool gotResources = RequestCollectableResources( new CollectableResources( 200, 50 ) );
	//			bool gotResources = RequestCollectableResources( new CollectableResources( 0, 0 ) );
	//			bool gotResources = RequestCollectableResources( CollectableResources.zero );
	// 
	public bool RequestCollectableResources( CollectableResources amount ) {
		// As with usable resources, nothing is deducted unless every component stays non-negative.
		CollectableResources remainder = collectableResources - amount;

		if( remainder.allNonNegative ) {
			collectableResources = remainder;
			return true;
		} else {
			return false;
		}
	}

	//
	// 	Examples: 
	//			bool enoughResources = AreCollectableResourcesAvailable( new CollectableResources( 200, 50 ) );
	//			bool enoughResources = AreCollectableResourcesAvailable( new CollectableResources( 0, 100 ) );
	//			bool enoughResources = AreCollectableResourcesAvailable( CollectableResources.zero );
	// 
	public bool AreCollectableResourcesAvailable( CollectableResources amount ) {
		CollectableResources remainder = collectableResources - amount;
		return remainder.allNonNegative;
	}






	public bool IsCollectableResourceTargetReached( GameResources.CollectableResourceType type ) {
		return IsCollectableResourceTargetReached( type, collectableResources, collectableResourcesTarget );
	}




	public bool AreAllCollectableResourcesTargetsReached() {
		// All targets count as reached when no component is lower than its target, so equal values
		// count as reached.
		return !collectableResources.AnyLowerThan( collectableResourcesTarget );
	}




	public void AddPopulation(int amount ) {
		population += amount;
	}

	public void SubtractPopulation(int amount ) {
		population -= amount;
	}



	public void PopulationChanging() {
		// Resets the reminder timer, postponing the next population warning by a full interval.
		_populationChangedInGameTime = _Logic.playTime;
	}

	public void UpdateIncreasePopulationReminder() {
		// Fires once the configured interval has passed since the last change; the timer is reset
		// first, so even an early return below waits a full interval before checking again.
		if ( _populationChangedInGameTime <= _Logic.playTime - _Logic.gameSettings.player.timeTillPopulationWarning) {
			_populationChangedInGameTime = _Logic.playTime;

			StructureSettings cribSettings = _Logic.gameSettings.Structure(EStructure.Crib);
			System.Collections.Generic.IEnumerable<StructureController> structures = _Logic.player.structures.Structures(cribSettings);
			bool hasPopulationBooster = false;
			// Any crib that is not full ends the check silently; warnings play only when every
			// crib is full. With no cribs the loop does not run and the plain population warning
			// plays.
			foreach( StructureController structure in structures ) {
				ResidentialController residence = structure as ResidentialController;
				if (residence.maxPopulation != residence.population) {
					return;
				}
				// A crib that is full but still below maxPossiblePopulation selects the booster
				// warning over the plain one.
				if( residence.populationProducerSettings.maxPossiblePopulation != residence.population )
						hasPopulationBooster = true;
			}

			if (hasPopulationBooster) {
				AL.SoundManager.SoundManager.instance.PlaySoundEffect( _Logic.gameSettings.player.BoosterWarningSound);
				MessageManager.instance.AddMessage( I2.Loc.ScriptLocalization.Get("Alerts/PopulationBoosterWarningHeader"), I2.Loc.ScriptLocalization.Get("Alerts/PopulationBoosterWarningBody"), cribSettings.icon );
			}else{
				AL.SoundManager.SoundManager.instance.PlaySoundEffect( _Logic.gameSettings.player.PopulationWarningSound);
				MessageManager.instance.AddMessage( I2.Loc.ScriptLocalization.Get("Alerts/PopulationWarningHeader"), I2.Loc.ScriptLocalization.Get("Alerts/PopulationWarningBody"), cribSettings.icon );
			}
		}
	}




	public void AddCasualties(int amount ) {
		_casualtiesInWarCycle += amount;

		// The achievement is set to the running total for the current war cycle, not incremented
		// by this amount.
		AchievementManager.instance.SetAmount( EAchievement.OhNo, _casualtiesInWarCycle );
	}

	//
	// Pass through to ResourceProducerManager
	//
	public void UpdateResourceProducers( float deltaTime ) {
		_ResourceProducerManager.Update( deltaTime );
	}

	public void RegisterResourceProducer( ResourceProducer resourceProducer ) {
		_ResourceProducerManager.RegisterProducer( resourceProducer );
	}
		
	public void DeregisterResourceProducer( ResourceProducer resourceProducer ) {
		_ResourceProducerManager.DeregisterProducer( resourceProducer );
	}
	public void UpdatePopulationProducers( float deltaTime ) {
		_PopulationProducerManager.Update( deltaTime );
	}

	public void RegisterPopulationProducer( PopulationProducer populationProducer ) {
		_PopulationProducerManager.RegisterProducer( populationProducer );
	}

	public void DeregisterPopulationProducer( PopulationProducer populationProducer ) {
		_PopulationProducerManager.DeregisterProducer( populationProducer );
	}
    #endregion

    #region Event Handlers

    void OnWarStatusActiveChanged_Handler( IWarStatus WarStatus, bool active ) {
		// Only the change to inactive resets the count, so casualties accumulate across one whole
		// war cycle.
		if( !active )
			_casualtiesInWarCycle = 0;
	}
    #endregion

    #region Private Methods
    public bool IsPopulationTargetReached() {
		return IsPopulationTargetReached( population, populationTarget );
	}

	/// <summary>
	/// Compares one type's amount with its target through GameResources.GetCollectableResource, so
	/// a target of 0 counts as reached.
	/// </summary>
	bool IsCollectableResourceTargetReached( GameResources.CollectableResourceType type, CollectableResources resources, CollectableResources resourcesTarget ) {
		// Will return true if a target of zero for this type, even if value is zero
		return GameResources.GetCollectableResource( resourcesTarget, type ) <= GameResources.GetCollectableResource( resources, type );
	}

	void NotifyIfCollectableResourcesTargetReachedChanged( CollectableResources oldResources, CollectableResources oldResourcesTarget ) {
		bool hasChanged = false;

		// Stops at the first type whose reached state flipped, so the tipson action and the event
		// fire at most once for each call, however many types flipped.
		for( int i = 0; i < GameResources.CollectableResourceTypeValues.Length; ++i ) {
			GameResources.CollectableResourceType type = GameResources.CollectableResourceTypeValues[ i ];
			if( IsCollectableResourceTargetReached( type, oldResources, oldResourcesTarget ) != IsCollectableResourceTargetReached( type, collectableResources, collectableResourcesTarget ) ) {
				hasChanged = true;
				GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.WaveRight);
				break;
			}
		}

		if( hasChanged && null != collectableResourcesTargetsReachedChanged )
			collectableResourcesTargetsReachedChanged( this );
	}



	bool IsPopulationTargetReached( int population, int populationTarget ) {
		// Will return true if a target of zero, even if value is zero
		return populationTarget <= population;
	}

	void NotifyIfPopulationTargetReachedChanged( int oldPopulation, int oldPopulationTarget ) {
		// The event fires only when the reached state flips: with a target of 100, going from 99
		// to 100 fires it, and going from 100 to 150 does not.
		if( IsPopulationTargetReached( oldPopulation, oldPopulationTarget ) != IsPopulationTargetReached( population, populationTarget ) ) {
			if( null != populationTargetReachedChanged )
				populationTargetReachedChanged( this );
		}
	}
	#endregion

	#region ISaveLoad
	public void SaveGame( ISaveLoadContext ctx ) {
		// Each backing field is stored under its own name; LoadGame reads the same keys and casts
		// them, so the key strings and types must match on both sides.
		ctx.Custom( "_usableResources", _usableResources );
        ctx.Custom( "_totalUsableResources", _totalUsableResources );
        ctx.Custom( "_collectableResources", _collectableResources );
        ctx.Custom( "_population", _population );
        ctx.Custom( "_highestPopulationReached", _highestPopulationReached );
        ctx.Custom( "_casualtiesInWarCycle", _casualtiesInWarCycle );
		ctx.Custom( "_zappAchievementBuffer", _zappAchievementBuffer );
	}

	public void LoadGame( ISaveLoadContext ctx ) {
        // Assigning the fields directly skips the setters, so no clamps, change events or
        // achievement updates run during loading.
        _usableResources = (UsableResources)ctx.Custom( "_usableResources" );
        _totalUsableResources = (UsableResources)ctx.Custom( "_totalUsableResources" );
        _collectableResources = (CollectableResources)ctx.Custom( "_collectableResources" );
		_population = (int)ctx.Custom( "_population" );
        _highestPopulationReached = (int)ctx.Custom( "_highestPopulationReached" );
        _casualtiesInWarCycle = (int)ctx.Custom( "_casualtiesInWarCycle" );
		_zappAchievementBuffer = (float)ctx.Custom("_zappAchievementBuffer");
	}

	public void OnLoadFinished() {
		// The reminder timer is based on play time and is not saved, so it restarts from the
		// moment loading ends.
		_populationChangedInGameTime = _Logic.playTime;
	}
	#endregion
}
