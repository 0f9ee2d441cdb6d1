using System.Text;

/// <summary>
/// How a hive attacks: the base of the normal (war and hyperactive), support and final battle
/// strategies. The hive that owns a strategy drives its life cycle: Activate while the hive is awake
/// (Ready or active), StartAttacking when the hive starts an attack, StoppedSpawning when the hive's
/// spawner is stopped from outside, Deactivate when the hive goes back to sleep and Destroy when the
/// strategy is replaced. The strategy drives the waves: StartWave hands a wave to the owner's
/// spawner, EndWave closes it, and StopAttacking ends the attack and tells the owner, which leaves
/// its attacking state.
/// </summary>
public abstract class HiveAttackStrategy : ISaveLoad
{
    private Hive _owner;

    /// <summary>
    /// For the loader and for subclasses; the owning hive attaches itself when it takes the
    /// strategy.
    /// </summary>
    protected HiveAttackStrategy()
    {
    }

    #region State

    /// <summary>
    /// True from Activate to Deactivate, while the owning hive is awake.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// True from a successful StartAttacking to StopAttacking.
    /// </summary>
    public bool IsAttacking { get; private set; }

    /// <summary>
    /// True from a successful StartWave to EndWave (or the end of the attack).
    /// </summary>
    public bool IsWaveActive { get; private set; }

    #endregion State

    #region Derived interface

    /// <summary>
    /// The structure the strategy's enemies go for, or null when it has none.
    /// </summary>
    public abstract StructureController targetStructure { get; }

    /// <summary>
    /// The target choice for an enemy the owning hive spawns.
    /// </summary>
    public abstract StructurePriority CreateStructurePriority(EnemySettings enemySettings);

    /// <summary>
    /// Starts the attack (usually its first wave). False when the attack cannot start.
    /// </summary>
    protected abstract bool DoStartAttacking();

    protected abstract void DoStopAttacking();

    protected abstract void DoActivate();

    protected abstract void DoDeactivate();

    protected abstract void DoDestroy();

    protected abstract void DoDrawGizmos();

    /// <summary>
    /// The owner's spawner was stopped before the wave had spawned all of its enemies.
    /// </summary>
    protected abstract void DoStoppedSpawning();

    /// <summary>
    /// One of the strategy's enemies damaged a structure.
    /// </summary>
    public abstract void StructureDamaged(EnemyController enemy, StructureController structure);

    /// <summary>
    /// A tower hit an enemy of the owning hive.
    /// </summary>
    public abstract void EnemyDamaged(TowerController tower, EnemyController enemy);

    /// <summary>
    /// A tower hit the owning hive.
    /// </summary>
    public abstract void HiveDamaged(TowerController tower);

    /// <summary>
    /// The owning hive was destroyed; the strategy may still be finishing its attack.
    /// </summary>
    public abstract void HiveDestroyed();

    #endregion Derived interface

    #region Owner interface

    /// <summary>
    /// Called by the owning hive when it takes this strategy.
    /// </summary>
    internal void Attach(Hive hive)
    {
        _owner = hive;
    }

    public void Activate()
    {
        if (!IsActive)
        {
            IsActive = true;
            DoActivate();
        }
    }

    /// <summary>
    /// A running attack is stopped first.
    /// </summary>
    public void Deactivate()
    {
        if (IsActive)
        {
            StopAttacking();
            IsActive = false;
            DoDeactivate();
        }
    }

    /// <summary>
    /// Ends the strategy for good: it is deactivated, cleans up, and lets go of its owner.
    /// </summary>
    public void Destroy()
    {
        Deactivate();
        DoDestroy();
        _owner = null;
    }

    /// <summary>
    /// Only an active strategy can attack. IsAttacking is already true while DoStartAttacking runs,
    /// because the first wave is started from there; when it fails, the attack is stopped again and
    /// false is returned.
    /// </summary>
    public bool StartAttacking()
    {
        if (!IsActive)
        {
            return false;
        }
        if (IsAttacking)
        {
            return true;
        }

        IsAttacking = true;
        if (DoStartAttacking())
        {
            return IsAttacking;
        }

        StopAttacking();
        return false;
    }

    /// <summary>
    /// Ends the attack: the running wave is closed, the strategy cleans up and the owner leaves its
    /// attacking state. Calls while not attacking do nothing.
    /// </summary>
    public void StopAttacking()
    {
        if (!IsAttacking)
        {
            return;
        }

        // Cleared first, so calls made while stopping (support hives, handlers) see the attack as
        // over and cannot stop it twice.
        IsAttacking = false;
        if (IsWaveActive)
        {
            EndWave();
        }

        DoStopAttacking();

        if (_owner != null)
        {
            _owner.AttackStrategy_StoppedAttacking(this);
        }
    }

    /// <summary>
    /// The owner's spawner was stopped from outside (the hive died, a support was released...).
    /// </summary>
    public void StoppedSpawning()
    {
        if (IsAttacking)
        {
            DoStoppedSpawning();
        }
    }

    public void DrawGizmos()
    {
        if (IsActive)
        {
            DoDrawGizmos();
        }
    }

    #endregion Owner interface

    #region Waves

    /// <summary>
    /// Hands the wave to the owner's spawner. Only an attacking strategy can start a wave; a wave
    /// still running is ended first. False when there is no wave to spawn or the owner cannot spawn
    /// it.
    /// </summary>
    protected bool StartWave(HiveWaveDefinition waveDef)
    {
        if (!IsAttacking || waveDef == null || waveDef.Count <= 0 || _owner == null)
        {
            return false;
        }
        if (IsWaveActive)
        {
            EndWave();
        }

        IsWaveActive = true;
        if (!_owner.AttackStrategy_StartWave(this, waveDef))
        {
            IsWaveActive = false;
            return false;
        }
        return true;
    }

    protected void EndWave()
    {
        if (IsWaveActive)
        {
            IsWaveActive = false;
            if (_owner != null)
            {
                _owner.AttackStrategy_WaveEnded(this);
            }
        }
    }

    /// <summary>
    /// The usual target choice of a hive's enemies: they follow this strategy's target and any
    /// override target the strategy sets on them.
    /// </summary>
    protected StructurePriority CreateDefaultStructurePriority(Hive hive, EnemySettings enemySettings)
    {
        return new HiveStructurePriority(hive, this);
    }

    /// <summary>
    /// The strategy another hive uses now, or null.
    /// </summary>
    protected static HiveAttackStrategy GetAttackStrategy(Hive hive)
    {
        return hive != null ? hive.attackStrategy : null;
    }

    #endregion Waves

    #region Statistics

    public virtual void GetStatsData(StringBuilder text)
    {
        text.AppendFormat("  Strategy: {0} | active {1} | attacking {2} | wave active {3}\n",
            GetType().Name, IsActive, IsAttacking, IsWaveActive);
    }

    #endregion Statistics

    #region ISaveLoad

    public virtual void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_owner", _owner);
        ctx.Custom("IsActive", IsActive);
        ctx.Custom("IsAttacking", IsAttacking);
        ctx.Custom("IsWaveActive", IsWaveActive);
    }

    /// <summary>
    /// The flags are restored without running any of the activation or attack steps; the
    /// subclasses restore their subscriptions in OnLoadFinished.
    /// </summary>
    public virtual void LoadGame(ISaveLoadContext ctx)
    {
        _owner = (Hive)ctx.Custom("_owner", _owner);
        IsActive = (bool)ctx.Custom("IsActive");
        IsAttacking = (bool)ctx.Custom("IsAttacking");
        IsWaveActive = (bool)ctx.Custom("IsWaveActive");
    }

    /// <summary>
    /// Called by the owner once everything is loaded. A wave can only run inside an attack and an
    /// attack only while active, so flags left over from an older save are brought back in line.
    /// </summary>
    public virtual void OnLoadFinished()
    {
        if (!IsActive)
        {
            IsAttacking = false;
        }
        if (!IsAttacking)
        {
            IsWaveActive = false;
        }
    }

    #endregion ISaveLoad
}
