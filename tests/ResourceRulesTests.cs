using UnityEngine;
using Xunit;

public class ResourceRulesTests
{
    static void Terminal(GameLogic logic, string line)
    {
        string output;
        Assert.Equal(TerminalCommandReturnValue.Success, logic.terminalHost.ParseAndProcessCommand(line, out output));
    }

    [Fact]
    public void ASpendingThatWouldGoBelowZeroIsRefusedWholeUnlessResourcesAreUnlimited()
    {
        TestWorld.Reset();
        PlayerResources resources = RulesWorld.Game().player.resources;
        Assert.False(resources.AreUsableResourcesAvailable(new UsableResources(60, 60, 0)));
        Assert.False(resources.RequestUsableResources(new UsableResources(60, 60, 0)));
        Assert.Equal(new UsableResources(100, 50, 20), resources.usableResources);
        Assert.True(resources.RequestUsableResources(new UsableResources(100, 50, 20)));
        Assert.Equal(UsableResources.zero, resources.usableResources);

        resources.AddCollectableResources(new CollectableResources(30, 10, 0, 0));
        Assert.False(resources.RequestCollectableResources(new CollectableResources(20, 20, 0, 0)));
        Assert.Equal(new CollectableResources(30, 10, 0, 0), resources.collectableResources);

        resources.unlimitedUsableResources = true;
        Assert.True(resources.RequestUsableResources(new UsableResources(5000, 5000, 5000)));
        Assert.Equal(new UsableResources(99999f), resources.usableResources);
        resources.unlimitedUsableResources = false;
        Assert.Equal(new UsableResources(1000f), resources.usableResources);
    }

    [Fact]
    public void StoredAmountsStayBetweenZeroAndTheirTargets()
    {
        TestWorld.Reset();
        GameLogic logic = RulesWorld.Game();
        PlayerResources resources = logic.player.resources;
        int targetsReachedChanges = 0;
        resources.collectableResourcesTargetsReachedChanged += r => targetsReachedChanges++;

        Terminal(logic, "resources usable remove 500 0 5");
        Assert.Equal(new UsableResources(0, 50, 15), resources.usableResources);
        Terminal(logic, "population remove 50");
        Assert.Equal(0, resources.population);
        Assert.Equal(5, resources.highestPopulationReached);

        Terminal(logic, "resources collectable add 25 90 40 0");
        Assert.Equal(new CollectableResources(25, 40, 40, 0), resources.collectableResources);
        Assert.False(resources.AreAllCollectableResourcesTargetsReached());
        Terminal(logic, "resources collectable add 100 0 0 40");
        Assert.Equal(new CollectableResources(40f), resources.collectableResources);
        Assert.True(resources.AreAllCollectableResourcesTargetsReached());
        Assert.Equal(2, targetsReachedChanges);
    }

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
        PlayerResources resources = RulesWorld.Game().player.resources;
        ResourceProducer vat = Producer(resources, null);
        ResourceProducer mine = Producer(resources, new GameObject("Sector").AddComponent<Sector>());
        Producer(resources, null);
        Producer(resources, null);

        resources.UpdateResourceProducers(2f);
        Assert.False(mine.isProducing);
        Assert.Equal(new UsableResources(160, 50, 26), resources.usableResources);
        Object.DestroyImmediate(vat.gameObject);
        resources.UpdateResourceProducers(1f);
        Assert.Equal(new UsableResources(180, 50, 28), resources.usableResources);
    }
}
