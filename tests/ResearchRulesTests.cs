using UnityEngine;
using Xunit;

public class ResearchRulesTests
{
    /// <summary>
    /// A new game with one operational techshroom (research speed 1, as its ResearchController reports it) and
    /// the zapps of the terminal line given.
    /// </summary>
    static ResearchManager Research(out GameLogic logic, string resources)
    {
        logic = RulesWorld.NewGame();
        string output;
        // The seeding line must succeed, or the test fails here before any research is started.
        Assert.Equal(TerminalCommandReturnValue.Success, logic.terminalHost.ParseAndProcessCommand(resources, out output));
        // Speed 1 stands for one operational techshroom; with 0 nothing new may start, as the last
        // test shows.
        logic.ResearchManager.UpdateResearchSpeed(1);
        return logic.ResearchManager;
    }

    static void Seconds(int seconds) { StandInPlayer.Run(seconds * 30); }

    static EResearchState State(ResearchManager research, EResearch node) { return research.GetResearchNode(node).State; }

    [Fact]
    public void AResearchIsPaidAsItGoesAndWaitsWhileTheZappsAreAtTheReserve()
    {
        TestWorld.Reset();
        GameLogic logic;
        ResearchManager research = Research(out logic, "resources usable set 0 0 150");
        PlayerResources resources = logic.player.resources;
        float zappsWhenDone = -1;
        research.OnResearched += node => zappsWhenDone = resources.usableResources.resourceC;

        Assert.True(research.StartResearch(EResearch.Capacity1));
        // This second start goes into the queue behind Capacity1; the final assertions expect it
        // to become current once Capacity1 is done, leaving the queue empty.
        Assert.True(research.StartResearch(EResearch.DrillerUpgrade));
        // With 150 zapps the running payment drains them down to ResourceThreshold and the
        // research halts there, so after 40 seconds only 30 seconds count as researched.
        Seconds(40);
        Assert.True(research.pausedInsufficientResources);
        Assert.Equal(research.ResourceThreshold, resources.usableResources.resourceC);
        Assert.Equal(30f, research.researchedTime);

        // Raising the zapps to 350 in all lets the research resume. The handler records the zapps
        // left when Capacity1 completes, which must be 350 minus its full researchCost, so across
        // the pause the cost is taken exactly once.
        resources.AddUsableResources(new UsableResources(0, 0, 200));
        Seconds(40);
        Assert.False(research.pausedInsufficientResources);
        Assert.Equal(EResearchState.Researched, State(research, EResearch.Capacity1));
        Assert.Equal(350 - research.GetResearchNode(EResearch.Capacity1).researchCost, zappsWhenDone);
        Assert.Same(research.GetResearchNode(EResearch.DrillerUpgrade), research.CurrentResearch);
        Assert.Empty(research.ResearchQueue);
    }

    [Fact]
    public void AResearchWaitsForItsParentAndItsPopulationAndStoppingTheParentDropsIt()
    {
        TestWorld.Reset();
        GameLogic logic;
        ResearchManager research = Research(out logic, "resources usable set 0 0 5000");
        // FlightLogistics2 is held back twice at first: its parent FlightLogistics1 has not been
        // started and the population is too low.
        Assert.Equal(EResearchState.LockedInsufficientPopulation, State(research, EResearch.FlightLogistics2));
        Assert.False(research.StartResearch(EResearch.FlightLogistics2));

        Assert.True(research.StartResearch(EResearch.FlightLogistics1));
        // Starting the parent lifts only the parent lock; the population lock still refuses the
        // start until the population command raises it to 2000.
        Assert.Equal(EResearchState.UnlockedInsufficientPopulation, State(research, EResearch.FlightLogistics2));
        Assert.False(research.StartResearch(EResearch.FlightLogistics2));
        string output;
        logic.terminalHost.ParseAndProcessCommand("population set 2000", out output);
        Assert.Equal(EResearchState.Unlocked, State(research, EResearch.FlightLogistics2));
        Assert.True(research.StartResearch(EResearch.FlightLogistics2));
        Assert.True(research.StartResearch(EResearch.Capacity1));
        Seconds(5);

        // Stopping the parent also drops its queued child, which falls back to Locked. Capacity1,
        // next in the queue, becomes current with the researched time reset to 0.
        Assert.True(research.StopResearch(EResearch.FlightLogistics1));
        Assert.Equal(EResearchState.Unlocked, State(research, EResearch.FlightLogistics1));
        Assert.Equal(EResearchState.Locked, State(research, EResearch.FlightLogistics2));
        Assert.Same(research.GetResearchNode(EResearch.Capacity1), research.CurrentResearch);
        Assert.Equal(0f, research.researchedTime);
        Assert.Empty(research.ResearchQueue);

        // Without an operational techshroom nothing new can start; what runs goes on.
        research.UpdateResearchSpeed(0);
        Assert.Equal(EResearchState.Locked, State(research, EResearch.FlightLogistics1));
        Assert.False(research.StartResearch(EResearch.FlightLogistics1));
        Assert.Equal(EResearchState.Researching, State(research, EResearch.Capacity1));
    }
}
