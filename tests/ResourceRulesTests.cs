/*
 * Checks the player's resource rules on a game started as from the menu. A spending request that
 * would go below zero is refused whole, stored amounts are clamped between zero and their targets,
 * and producers add their per-second output on each update pass. Amounts change both through
 * PlayerResources calls and through console lines, which Terminal requires to succeed.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The player's resources in a new game: (500, 300, 100) to spend, nobody yet, targets of 1000 to collect each.
/// </summary>
public class ResourceRulesTests
{
    /// <summary>
    /// Requiring Success makes a mistyped or rejected console line fail the test, rather than leave
    /// the amounts unchanged without notice.
    /// </summary>
    static void Terminal(GameLogic logic, string line)
    {
        string output;
        Assert.Equal(TerminalCommandReturnValue.Success, logic.terminalHost.ParseAndProcessCommand(line, out output));
    }

    [Fact]
    public void ASpendingThatWouldGoBelowZeroIsRefusedWholeUnlessResourcesAreUnlimited()
    {
        TestWorld.Reset();
        PlayerResources resources = RulesWorld.NewGame().player.resources;
        Assert.Equal(new UsableResources(500, 300, 100), resources.usableResources);
        // 400 fits within 500, but 400 of the second amount exceeds the 300 held, so the whole
        // request is refused and nothing is taken.
        Assert.False(resources.AreUsableResourcesAvailable(new UsableResources(400, 400, 0)));
        Assert.False(resources.RequestUsableResources(new UsableResources(400, 400, 0)));
        Assert.Equal(new UsableResources(500, 300, 100), resources.usableResources);
        Assert.True(resources.RequestUsableResources(new UsableResources(500, 300, 100)));
        Assert.Equal(UsableResources.zero, resources.usableResources);

        resources.AddCollectableResources(new CollectableResources(30, 10, 0, 0));
        // 20 of the second amount exceeds the 10 held, so the first 20 is not taken either, even
        // though it would fit.
        Assert.False(resources.RequestCollectableResources(new CollectableResources(20, 20, 0, 0)));
        Assert.Equal(new CollectableResources(30, 10, 0, 0), resources.collectableResources);

        resources.unlimitedUsableResources = true;
        // With the flag on, a request far above the holdings succeeds. The test expects 99999 each
        // while the flag is on and 1000 each once it is off.
        Assert.True(resources.RequestUsableResources(new UsableResources(5000, 5000, 5000)));
        Assert.Equal(new UsableResources(99999f), resources.usableResources);
        resources.unlimitedUsableResources = false;
        Assert.Equal(new UsableResources(1000f), resources.usableResources);
    }

    [Fact]
    public void StoredAmountsStayBetweenZeroAndTheirTargets()
    {
        TestWorld.Reset();
        GameLogic logic = RulesWorld.NewGame();
        PlayerResources resources = logic.player.resources;
        int targetsReachedChanges = 0;
        resources.collectableResourcesTargetsReachedChanged += r => targetsReachedChanges++;

        // Removing 600 from 500 stops at 0, while removing 5 from 100 leaves 95.
        Terminal(logic, "resources usable remove 600 0 5");
        Assert.Equal(new UsableResources(0, 300, 95), resources.usableResources);
        Terminal(logic, "population add 5");
        // Removing 50 from 5 stops at 0, and the highest population reached stays at 5.
        Terminal(logic, "population remove 50");
        Assert.Equal(0, resources.population);
        Assert.Equal(5, resources.highestPopulationReached);

        // 2000 and 1000 are capped at the 1000 target, while 600 stays below it, so not every
        // target is reached yet.
        Terminal(logic, "resources collectable add 600 2000 1000 0");
        Assert.Equal(new CollectableResources(600, 1000, 1000, 0), resources.collectableResources);
        Assert.False(resources.AreAllCollectableResourcesTargetsReached());
        Terminal(logic, "resources collectable add 1000 0 0 1000");
        Assert.Equal(new CollectableResources(1000f), resources.collectableResources);
        Assert.True(resources.AreAllCollectableResourcesTargetsReached());
        Assert.Equal(2, targetsReachedChanges);

        // Starting collectables are kept up to their target.
        resources = new PlayerResources();
        resources.Init(0, 0, UsableResources.zero, new CollectableResources(200, 0, 0, 1500), new CollectableResources(1000f));
        // The 1500 is stored as its target of 1000, and the 200 is kept.
        Assert.Equal(new CollectableResources(200, 0, 0, 1000), resources.collectableResources);
    }

    /// <summary>
    /// Each producer makes (10, 0, 1) per second. Without a sector it produces on its own, and with
    /// one it produces from that sector.
    /// </summary>
    static ResourceProducer Producer(PlayerResources resources, Sector sector)
    {
        var producer = new GameObject("Producer").AddComponent<ResourceProducer>();
        producer.Init(resources);
        producer.usableResourcesProductionPerSecond = new UsableResources(10, 0, 1);
        if (sector == null)
            producer.StartProducing();
        else
            producer.StartProducingFromSector(sector);
        return producer;
    }

    [Fact]
    public void EveryProducerProducesOnceAPassWhenAMineRunsDryDuringItOrAVatIsDestroyed()
    {
        TestWorld.Reset();
        PlayerResources resources = RulesWorld.NewGame().player.resources;
        ResourceProducer vat = Producer(resources, null);
        ResourceProducer mine = Producer(resources, new GameObject("Sector").AddComponent<Sector>());
        Producer(resources, null);
        Producer(resources, null);

        resources.UpdateResourceProducers(2f);
        // The gain of (60, 0, 6) is three producers at (10, 0, 1) per second over 2 seconds, with
        // the mine no longer producing.
        Assert.False(mine.isProducing);
        Assert.Equal(new UsableResources(560, 300, 106), resources.usableResources);
        Object.DestroyImmediate(vat.gameObject);
        // With the vat destroyed and the mine idle, one second adds (20, 0, 2), which is the
        // output of the two producers left.
        resources.UpdateResourceProducers(1f);
        Assert.Equal(new UsableResources(580, 300, 108), resources.usableResources);
    }
}
