/*
 * Counts enemy kills per enemy type and in total, plus destroyed hives. Each event updates the
 * counters, notifies subscribers and, for kills, advances two achievements. The three counters
 * persist through SaveGame and LoadGame under fixed keys.
 */
using System;
using System.Collections.Generic;

public class PlayerEnemies : ISaveLoad {
	public event Action<EEnemy> OnEnemyKilled; 
	public event Action OnHiveDestroyed; 

	/// <summary>
	/// Capacity is preset to the number of enemy types.
	/// </summary>
	Dictionary<EEnemy, int> EnemiesKilledDictionary = new Dictionary<EEnemy, int>( Enum.GetValues(typeof(EEnemy)).Length );

    public int HivesDestroyedCount { get; private set; }
    public int TotalEnemiesKilledCount { get; private set; }

	public void EnemyKilled(EEnemy EnemyType) {
		int numberOfEnemiesKilled;

		// For a type not yet in the dictionary, TryGetValue leaves the count at 0, so the first
		// kill stores 1.
		EnemiesKilledDictionary.TryGetValue(EnemyType, out numberOfEnemiesKilled);
		EnemiesKilledDictionary[EnemyType] = numberOfEnemiesKilled + 1;

		TotalEnemiesKilledCount += 1;

		if (OnEnemyKilled != null)
			OnEnemyKilled(EnemyType);

		// Every kill adds 1 to both achievements, whatever the enemy type.
		AchievementManager.instance.AddAmount(EAchievement.StandingYourGround, 1);
		AchievementManager.instance.AddAmount(EAchievement.DontTreadOnMe, 1);
    }

    public void HiveDestroyed() {
        HivesDestroyedCount += 1;

		AL.SoundManager.SoundManager.instance.PlaySoundEffect( "voice.comments.lair.destroyed.1" );

		if (OnHiveDestroyed != null)
			OnHiveDestroyed();
    }

	public int GetEnemiesKilledCount( EEnemy EnemyType ) {
		int count;
		// Returns 0 for types never killed, because TryGetValue leaves the default value.
		EnemiesKilledDictionary.TryGetValue(EnemyType, out count);
		return count;
	}



    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom<Dictionary<EEnemy, int>>("EnemiesKilledDictionary", EnemiesKilledDictionary);
        ctx.Custom<int>("HivesDestroyedCount", HivesDestroyedCount);
        ctx.Custom<int>("TotalEnemiesKilledCount", TotalEnemiesKilledCount);
    }
    public void LoadGame(ISaveLoadContext ctx) {
        EnemiesKilledDictionary = (Dictionary<EEnemy, int>)ctx.Custom<Dictionary<EEnemy, int>>("EnemiesKilledDictionary", EnemiesKilledDictionary);
        HivesDestroyedCount = (int)ctx.Custom("HivesDestroyedCount");
        TotalEnemiesKilledCount = (int)ctx.Custom("TotalEnemiesKilledCount");
    }
}
