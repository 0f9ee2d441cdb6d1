/*
 * A hive type that marks its destruction with an explosion decal, two achievement increments and a
 * localized alert, then defers to the base hive. It always allows the hyperactive range effect.
 */
using UnityEngine;

public class LairHive : Hive
{
    public override void Init(bool gameLoading, GameLogic gameLogic, HiveManager hiveManager, NavigationManager navigationManager, EnemyManager enemyManager, HiveSettings settings, AIHivesSettings aiHivesSettings, ColorPool colorPool, GamePlayerSettings.Difficulty difficulty)
    {
        base.Init(gameLoading, gameLogic, hiveManager, navigationManager, enemyManager, settings, aiHivesSettings, colorPool, difficulty);
    }

    protected override bool CanShowHyperactiveRangeEffect()
    {
        return true;
    }

    protected override void OnDied(bool hiddenDestroy = false, bool destroy = true)
    {
        // Hidden destruction skips the decal, achievements and message, but still runs the base
        // death logic.
        if (!hiddenDestroy)
        {
            // The decal size is twice the hive radius.
            DecalSpawner.Spawn(hiveSettings.commonHiveSettings.ExplosionDecalPrefab, transform.position, radius * 2f, 10f);

            AchievementManager.instance.AddAmount(EAchievement.OneLessToWorryAbout, 1);
            AchievementManager.instance.AddAmount(EAchievement.TheCleaner, 1);

            MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/LairDestroyedHeader"), I2.Loc.ScriptLocalization.Get("Alerts/LairDestroyedBody"), transform.position, settings.icon);
        }

        base.OnDied(hiddenDestroy, destroy);
    }
}
