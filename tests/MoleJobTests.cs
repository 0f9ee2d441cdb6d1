using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The mole event in a deployed game: past its population threshold a mole comes up near the structures, where the
/// mothership's defences take it as a target, throws its rock at them, and killed it earns its achievement.
/// </summary>
public class MoleJobTests
{
    [Fact]
    public void AMoleComesUpNearTheStructuresThrowsItsRockAtThemAndKilledEarnsItsAchievement()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        // The level's five minutes before the first mole made a second.
        StandInPlayer.SetField(game.moleEsterManager, "_startWaitTime", 1f);
        Session.Do("key BackQuote", "frames 5", "type population add 65000", "key Return", "frames 5", "key BackQuote", "frames 5");
        MoleEsterController mole = null;
        for (int i = 0; i < 10 && (mole == null || !mole.isInteractive); i++)
        {
            Session.Do("frames 30");
            mole = game.moleEsterManager.GetComponentInChildren<MoleEsterController>();
        }
        Assert.True(mole.isInteractive);
        Assert.Contains(mole, game.player.structures.hq.GetComponentInChildren<DroneManager>().targets);
        // It throws its rock at the structures (a second after it came out, not the level's ten, before the HQ's drones
        // can kill it): the rock flies through the HQ's attack range onto the HQ and hurts it.
        StandInPlayer.SetField(mole, "_minAttackInterval", 1f);
        HQController hq = game.player.structures.hq;
        float health = hq.HealthValue();
        for (int i = 0; i < 20 && hq.HealthValue() == health; i++)
            Session.Do("frames 30");
        Assert.True(hq.HealthValue() < health);
        int moleester = AchievementManager.instance.GetAmount(EAchievement.Moleester);
        // A shot of the defences hits it: it dies, sinks back into its molehill and is gone.
        mole.Damage(new Damage("Blaster", 1000f));
        for (int i = 0; i < 10 && mole.gameObject.activeSelf; i++)
            Session.Do("frames 60");
        Assert.False(mole.gameObject.activeSelf);
        Assert.Equal(moleester + 1, AchievementManager.instance.GetAmount(EAchievement.Moleester));
    }
}
