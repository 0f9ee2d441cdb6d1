/*
 * A hive whose enemies emerge from child eggs. After each spawn it plays the current egg's spawn
 * animation and randomly picks a different egg for the next one. Animator state for the hive and
 * its eggs follows the attacking state while the hive is not visible. The spawner subscription is
 * made in Init for new games, or in OnLoadFinished after a load. Only the selected egg index is
 * saved.
 */
using System;
using System.Linq;
using UnityEngine;
using I2.Loc;

[RequireComponent(typeof(Animator))]
public class TreeHive : Hive
{
    [SerializeField]
    [Header("Eggs")]
    private Transform eggsCommonParent;

    [NonSerialized]
    private TreeHiveEgg[] eggs;

    private bool isEggSelected { get { return selectedEggIndex >= 0; } }

    /// <summary>
    /// Valid only when isEggSelected. An index of -1 means no egg has been chosen yet.
    /// </summary>
    private TreeHiveEgg selectedEgg { get { return eggs[selectedEggIndex]; } }

    private int selectedEggIndex = -1;

    protected override void Awake()
    {
        // The awaked flag guards against running the setup twice.
        if (awaked)
        {
            return;
        }

        base.Awake();

        if (eggsCommonParent == null)
        {
            eggsCommonParent = transform;
        }

        PrefabInstantiator.InstantiatePrefabsInChildren(eggsCommonParent);
        // Eggs are collected after the prefab instantiation call, so any eggs it creates under the
        // parent are included.
        eggs = eggsCommonParent.GetComponentsInChildren<TreeHiveEgg>().ToArray();

        if (animator != null)
        {
            // AlwaysAnimate is a Unity culling mode that keeps the animator running even when the
            // hive is not rendered.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }
    }

    public override void Init(bool gameLoading, GameLogic gameLogic, HiveManager hiveManager, NavigationManager navigationManager, EnemyManager enemyManager, HiveSettings settings, AIHivesSettings aiHivesSettings, ColorPool colorPool, GamePlayerSettings.Difficulty difficulty)
    {
        base.Init(gameLoading, gameLogic, hiveManager, navigationManager, enemyManager, settings, aiHivesSettings, colorPool, difficulty);

        // On load, the subscription is made in OnLoadFinished instead, which avoids subscribing
        // twice.
        if (gameLoading == false)
        {
            if (spawner != null)
            {
                spawner.spawned += Spawner_spawned;
            }

            SetNextSpawnPointPosition();
        }
    }

    private void SelectEggWithIndex(int index)
    {
        selectedEggIndex = index;
        // The spawner uses this egg as its spawn source.
        spawner.eggSpawn = eggs[index];
    }

    private void SetNextSpawnPointPosition()
    {
        // With no eggs, the current selection is left unchanged.
        if (eggs == null || eggs.Length == 0)
        {
            return;
        }

        if (eggs.Length == 1)
        {
            SelectEggWithIndex(0);
            return;
        }

        // Draws a random index and redraws while it equals the current egg. After at most 21 draws
        // it gives up and may keep the same egg.
        const int iterationsMax = 20;

        // Random.Range with integer arguments excludes the upper bound, so r ranges from 0 to
        // eggs.Length - 1.
        int r = UnityEngine.Random.Range(0, eggs.Length);
        for (int iterations = 0;
                r == selectedEggIndex;
                    r = UnityEngine.Random.Range(0, eggs.Length))
        {
            if (iterations >= iterationsMax)
            {
                break;
            }
            ++iterations;
        }

        SelectEggWithIndex(r);
    }

    #region Hive wave

    public override void SetAttackStrategy(Hive.AttackStrategyType newAttackStrategyType)
    {
        // NOTE: There are some lairs in the boss building (and they do not have waveset), disabling their attack startegies disables the animotion of the whole map.
        if (newAttackStrategyType == Hive.AttackStrategyType.Normal && HiveWaveDefinitionOverride == null)
        {
            newAttackStrategyType = Hive.AttackStrategyType.None;
        }

        base.SetAttackStrategy(newAttackStrategyType);
    }

    #endregion Hive wave

    protected override void OnStateChangedInternal_Handler(Hive.State state)
    {
        base.OnStateChangedInternal_Handler(state);

        var attackingState = (state == State.ActiveAttacking);
        // Only while the hive is not visible does the animator follow the attacking state.
        if (rendererEvents.isVisible == false)
        {
            if (attackingState)
            {
                EnableAnimator();
            }
            else
            {
                DisableAnimator();
            }
        }
    }

    protected override void EnableAnimator()
    {
        base.EnableAnimator();
        foreach (var item in eggs)
        {
            if (item != null)
            {
                item.EnableAnimator();
            }
        }
    }

    protected override void DisableAnimator()
    {
        // While attacking, the hive and eggs keep animating. A destroyed hive turns off its eggs
        // instantly instead of waiting for their idle state.
        if (state != State.ActiveAttacking)
        {
            base.DisableAnimator();
            foreach (var item in eggs)
            {
                if (item != null)
                {
                    item.DisableAnimator(state == State.Destroyed);
                }
            }
        }
    }

    protected override void OnDied(bool hiddenDestroy = false, bool destroy = true)
    {
        if (spawner != null)
        {
            // Unsubscribes before the base death logic so no further spawns reach this hive.
            spawner.spawned -= Spawner_spawned;
        }

        base.OnDied(hiddenDestroy, destroy);

        if (!hiddenDestroy)
        {
            AchievementManager.instance.AddAmount(EAchievement.FlySwatter, 1);

            MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/HiveDestroyedHeader"), I2.Loc.ScriptLocalization.Get("Alerts/HiveDestroyedBody"), transform.position, settings.icon);
        }
    }

    public override bool isInteractive
    {
        get
        {
            return base.isInteractive && !hiddenFromGame;
        }
    }

    private void Spawner_spawned(HiveEnemySpawner spawner, EnemyController enemy)
    {
        // Start egg animation afterwards.
        if (isEggSelected)
        {
            // Plays on the egg that was selected for this spawn, before the next egg is chosen.
            selectedEgg.PlaySpawn();
        }

        SetNextSpawnPointPosition();
    }

    #region Save Load

    protected override void SaveGameInternal(ISaveLoadContext ctx)
    {
        base.SaveGameInternal(ctx);

        ctx.Custom("selectedEggIndex", selectedEggIndex);
    }

    protected override void LoadGameInternal(ISaveLoadContext ctx)
    {
        base.LoadGameInternal(ctx);

        selectedEggIndex = (int)ctx.Custom("selectedEggIndex");
    }

    public override void OnLoadFinished(ColorPool colorPool)
    {
        base.OnLoadFinished(colorPool);

        // Only living hives resubscribe to the spawner after a load.
        if (spawner != null && IsAlive() == true)
        {
            spawner.spawned += Spawner_spawned;
        }
    }

    #endregion Save Load
}
