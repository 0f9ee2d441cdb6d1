using UnityEngine;
using Xunit;

/// <summary>
/// Jobs of the prison in a deployed game: its trap sent out onto the planet lures a creature that comes by, closes
/// on it and brings it back to the prison, where the capture is counted.
/// </summary>
public class PrisonJobTests
{
    const string Panel = "GameUI/UIManager/UIRoot/UIUnitControlManager/";

    [Fact]
    public void APrisonsTrapSentOutFromItsPanelCapturesACreatureThatComesByAndBringsItBack()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Vector3 hq = game.player.structures.hq.transform.position;
        var prison = (PrisonController)game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building(EStructure.Prison),
            hq + new Vector3(45f, 0f, 0f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(prison.Land());
        Session.Do("frames 150");
        Assert.Equal(PrisonTrap.EState.Docked, prison.trapState);
        // The prison clicked, its panel's trap button and a click on the planet: the trap flies out there, lands,
        // opens and waits for a creature.
        Session.ClickOn(prison.transform.position);
        Assert.Same(prison, UIManager.instance.selectedUnit);
        Session.Do("click " + Panel + "UIPrison/btnRelocatePrisonTrap", "frames 2");
        Session.ClickOn(hq + new Vector3(90f, 0f, 0f));
        Session.Do("frames 360");
        Assert.Equal(PrisonTrap.EState.Trapping, prison.trapState);
        // A creature heading for the prison passes by: lured onto the trap, it is shut in (captured, not killed) and
        // flown back to the prison, which takes it in.
        int killed = game.player.Enemies.TotalEnemiesKilledCount;
        EnemyController creature = game.enemyManager.SpawnEnemy(null, game.gameSettings.Enemy("Kamikaze"), hq + new Vector3(140f, 0f, 0f), Quaternion.identity);
        Session.Do("frames 300");
        Assert.False(creature.IsAlive());
        Assert.Equal(killed, game.player.Enemies.TotalEnemiesKilledCount);
        Assert.Equal(PrisonTrap.EState.MovingToDockWithTrappedEnemy, prison.trapState);
        Assert.Same(game.gameSettings.Enemy("Kamikaze"), prison.trapTrappedEnemy);
        Session.Do("frames 240");
        Assert.Null(prison.trapTrappedEnemy);
        Assert.False(prison.trapContainsTrappedEnemy);
        Assert.Equal(1, game.player.CreatureCapture.GetCreatureCaptureCount(EEnemy.Kamikaze));
        // Upgraded by its research (which the capture event reveals and a techshroom makes for 2,000 people), it is
        // given the kind its trap lures in its panel: the target button, the kind's button and Confirm.
        game.player.CreatureCapture.StartCreatureCaptureEvent();
        var techshroom = game.structureManager.SpawnBuilding(game.player, game.gameSettings.Building(EStructure.Techshroom),
            hq + new Vector3(0f, 0f, -50f), Quaternion.identity);
        Session.Do("frames 5");
        Assert.True(techshroom.Land());
        Session.Do("frames 150", "key BackQuote", "frames 5", "type population add 2000", "key Return", "frames 5",
            "type research all", "key Return", "frames 5", "key BackQuote", "frames 5");
        Assert.True(prison.IsUpgraded);
        Session.ClickOn(prison.transform.position);
        Session.Do("click " + Panel + "UIPrison/btnChooseTarget", "frames 30",
            "click " + Panel + "UIPrison/uiSlidingBlock/btnTrapTargets0/btnMonstro", "frames 5",
            "click " + Panel + "UIPrison/uiSlidingBlock/btnConfirm", "frames 5");
        Assert.Same(game.gameSettings.Enemy("Kamikaze"), prison.targetedEnemyType);
        // Sent out again, its trap shows the kamikaze's hologram; a kind without one (the mole) takes it away, and
        // the kamikaze chosen again brings it back.
        Session.Do("click " + Panel + "UIPrison/btnRelocatePrisonTrap", "frames 2");
        Session.ClickOn(hq + new Vector3(90f, 0f, 0f));
        Session.Do("frames 360");
        Assert.Equal(PrisonTrap.EState.Trapping, prison.trapState);
        Assert.True(prison.TargetEnemy(game.gameSettings.Enemy("MoleEster")));
        Session.Do("frames 2");
        Assert.True(prison.TargetEnemy(game.gameSettings.Enemy("Kamikaze")));
    }
}
