/*
 * Tracks progress toward one Steam goal: every amount change is pushed to Steam as a stat named
 * after the type, and reaching the goal unlocks the achievement whose name is that type prefixed
 * with "ac", after which updates are ignored.
 */
using System;
using UnityEngine;

[Serializable]
public class Achievement
{
	[HideInInspector]
	[SerializeField]
	private EAchievement _Type;

	[Tooltip("Leave the value at -1 if the stat has no achievement on steam.")]
	[SerializeField]
	private int _goalAmount = -1;


	public Achievement( EAchievement Type )
	{
			_Type = Type;
	}


	public bool IsCompleted { get; set; } 
	public EAchievement Type { get { return _Type; } }
	public int CurrentAmount { get; set; }
	public int GoalAmount { get { return _goalAmount; } }


	public void AddAmount( int amount )
	{
		SetAmount( CurrentAmount + amount );
	}

	public void SetAmount( int amount )
	{
		if ( IsCompleted )
			return;

		CurrentAmount = amount;
		SteamManager.StatsAndAchievements.SetStatValue( Type.ToString(), CurrentAmount );

		// With the default goal of -1 nothing unlocks. With a goal of 10, a current amount of 9
		// plus 1 gives 10 and completes the achievement.
		if ( CurrentAmount >= GoalAmount && GoalAmount >= 0 )
			CompleteAchievement();
	}

	private void CompleteAchievement()
	{
		SteamManager.StatsAndAchievements.UnlockAchievement( "ac" + Type.ToString() );
		IsCompleted = true;
	}
}
