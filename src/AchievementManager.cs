/*
 * Routes progress changes to serialized achievements by type. On singleton awake the array is
 * copied into a dictionary keyed by type and then dropped, so the calls work only after awake. A
 * type not in the array makes the dictionary indexer throw.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
{
	[SerializeField]
	private Achievement[] _AchievementArray;

	public const string SINGLETON_GAME_OBJECT_TAG = "SteamManager";

	public Dictionary<EAchievement, Achievement> AchievementDictionary { get; private set; }

	public static AchievementManager instance { get { return Instance( SINGLETON_GAME_OBJECT_TAG ); } }
	public static AchievementManager tryInstance { get { return TryInstance( SINGLETON_GAME_OBJECT_TAG ); } }
	public static bool instanceExists { get { return InstanceExists( SINGLETON_GAME_OBJECT_TAG ); } }

	protected override void AwakeSingleton()
	{
		// Two entries with the same type make Add throw, which stops the dictionary from being
		// built.
		AchievementDictionary = new Dictionary<EAchievement, Achievement>( _AchievementArray.Length );
		for ( int i = 0; i < _AchievementArray.Length; i++ )
			AchievementDictionary.Add( _AchievementArray[i].Type, _AchievementArray[i] );

		_AchievementArray = null;
	}


	public void AddAmount( EAchievement Achievement, int amount )
	{
		// Zero or negative increments are ignored, but SetAmount accepts any value, including a
		// lower one.
		if ( amount <= 0 )
			return;

		AchievementDictionary[Achievement].AddAmount( amount );
	}

	public void SetAmount( EAchievement Achievement, int amount )
	{
		AchievementDictionary[Achievement].SetAmount( amount );
	}

	public int GetAmount( EAchievement Achievement )
	{
		return AchievementDictionary[Achievement].CurrentAmount;
	}

}
