using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Extensions.UnityEngine;

public class BulletVsUnitController_test : MonoBehaviour, IShooter, ISaveLoad
{
	[ Header("Bullets") ]
	
	[ Tooltip("GameObject of which all children will fire bullets from their positions") ]
	public Transform bulletSpawns = null;
	
	public BulletControllerBase bulletPrefab = null;
	
	public LayerMask hitLayers;
	
	public float fireInterval = -1f;
	
	[ Header("Target") ]
	
	[ Tooltip("Targeted unit") ]
	public GameObject unitPrefab = null;
	
	public Transform unitSpawnPoint = null;
	
	GameObject unitInstance = null;
	
	float timeToNextFire = 0;
	
	GameSceneController sceneController = null;

	GameLogic gameLogic
	{
		get{ return sceneController.gameLogic; }
	}

	#region MonoBehaviour Methods
	
	void Awake()
	{
		// Missing references or a non-positive fireInterval disable this component's Update; the
		// scene controller below is still added.
		if( this.bulletSpawns == null|| 
		    this.bulletPrefab == null || 
		    this.fireInterval <= 0 || 
		    this.unitPrefab == null || 
		    this.unitSpawnPoint == null )
		{
			this.enabled = false;
		}
		
		// Deactivating during AddComponent delays the controller's Awake/OnEnable until its
		// references are set.
		gameObject.SetActive( false );
		sceneController = gameObject.AddComponent< GameSceneController >();
		sceneController.gameLogic = GameLogic.instance;
		sceneController.userInterface = UIManager.instance;
		gameObject.SetActive( true );
	}

	void Start()
	{
		this.timeToNextFire = 0;
		// The unit appears after one second, and after any save or load still in progress.
		StartCoroutine( SpawnUnit( 1f ) );
	}
	
	#endregion

	void Update()
	{
		// Nothing fires until the unit has been spawned.
		if( this.unitInstance == null )
		{
			return;
		}
		
		// Fires once the countdown reaches zero. The first volley comes on the first frame with a
		// unit, because the timer starts at 0.
		this.timeToNextFire -= Time.deltaTime;
		if( this.timeToNextFire > 0 )
		{
			return;
		}

		//reset timeout
		this.timeToNextFire = this.fireInterval;

		//reference to aiming point of our target
		ITargetable target = this.unitInstance.GetComponent< ITargetable >();
		//just an index counter
		int i = 0;
		//iterate over every spawn point
		foreach( Transform bs in this.bulletSpawns )
		{
			//look at target from current spawn point
			bs.LookAt( target.aimTarget.transform );
			//create a bullet instance
			var bulletInstance = bulletPrefab.InstantiateInactive();
			//name it
			bulletInstance.name = "Bullet " + bs.name;
			//set SpawnIndex to current index
			bulletInstance.SpawnIndex = i;
			//init bullet with this class (who shoots) and the target, remember bullets are non generic classes
			bulletInstance.Init( null, this, target );
			//activate it
			bulletInstance.gameObject.SetActive( true );
			//increase index
			i++;
		}
	}
	
	IEnumerator SpawnUnit( float delay )
	{
		yield return new WaitForSeconds( delay );
		if( GameLogic.isLoadingSaving )
			yield return new WaitWhileLoadingSaving();
		this.unitInstance = this.unitPrefab.InstantiateWithName( this.unitPrefab.name, this.unitSpawnPoint.position, this.unitSpawnPoint.rotation );
		this.unitInstance.SetActive( true );
	}

	#region IShooter Methods

	/// <summary>
	/// Index counts children of bulletSpawns from 0. The default of 1 is the second child.
	/// </summary>
	public Transform GetSpawnPoint( int index = 1 )
	{
		return this.bulletSpawns.GetChild( index );
	}
	
	public void HandleVictimsHit( IEnumerable<IHealth> victimsHit )
	{
		//noop
	}

	public void BulletDeactivated( BulletControllerBase bullet )
	{
		//noop
	}

	/// <summary>
	/// Nothing of this test controller is saved or restored.
	/// </summary>
	public void SaveGame( ISaveLoadContext ctx )
	{
		ctx.Empty ();
	}

	public void LoadGame( ISaveLoadContext ctx )
	{
		ctx.Empty ();
	}

	#endregion
}
