/*
 * Checks the terminal host's parsing through refused and accepted commands in a new game. Wrong
 * parameters give the command's usage, with the reason before it when one is known. Unknown names
 * are matched against the known commands, and a cheat chosen while cheats are off waits until they
 * are switched on. Refused asserts the Error return and hands back the output for comparison.
 */
using UnityEngine;
using Xunit;

public class TerminalRulesTests
{
    static string Refused(GameLogic logic, string line)
    {
        string output;
        Assert.Equal(TerminalCommandReturnValue.Error, logic.terminalHost.ParseAndProcessCommand(line, out output));
        return output;
    }

    [Fact]
    public void ACommandWithWrongParametersGivesItsUsageAndChangesNothing()
    {
        TestWorld.Reset();
        GameLogic logic = RulesWorld.NewGame();
        const string usage = "Usage:\nresources (usable|collectable) (set|add|remove) <value> <value> <value> [<value>]";

        Assert.Equal(usage, Refused(logic, "resources usable"));
        Assert.Equal(usage, Refused(logic, "resources usable add 1 2"));
        // Collectable resources take four values, so three are refused here, though usable
        // resources accept three.
        Assert.Equal(usage, Refused(logic, "resources collectable add 1 2 3"));
        // The reason comes first and the usage follows it.
        Assert.Equal("Error: Invalid resources!\n" + usage, Refused(logic, "resources gold add 1 2 3"));
        Assert.Equal("Error: Invalid operation!\n" + usage, Refused(logic, "resources usable take 1 2 3"));
        Assert.Equal("Error: Could not parse 'x' to System.Single\n" + usage, Refused(logic, "resources usable set 1 x 3"));
        Assert.Equal("Usage:\npopulation (set|add|remove) <value>", Refused(logic, "population add"));
        Assert.StartsWith("Error: Missing closing quote!", Refused(logic, "population \"add 5"));

        // None of the refused lines changed resources or population, and none marked the player as
        // cheating.
        Assert.Equal(new UsableResources(500, 300, 100), logic.player.resources.usableResources);
        Assert.Equal(0, logic.player.resources.population);
        Assert.False(logic.playerCheating);
    }

    [Fact]
    public void AnUnknownCommandSaysSoAndNamesTheClosestCommands()
    {
        TestWorld.Reset();
        GameLogic logic = RulesWorld.NewGame();
        // One close name gives a single suggestion; the prefix "res" fits two commands and lists
        // both.
        Assert.Equal("Error: Unknown command 'resource'!\nDid you mean 'resources'?", Refused(logic, "resource usable add 1 2 3"));
        Assert.Equal("Error: Unknown command 'res'!\nMultiple matches:\n\tresearch\n\tresources\n", Refused(logic, "res"));
        string unknown = Refused(logic, "xyzzy");
        // With no close name the known commands are listed, starting with these five in
        // alphabetical order.
        Assert.StartsWith("Error: Unknown command 'xyzzy'!\nCommands: capture, cheats, health, hives, population", unknown);
        Assert.False(logic.playerCheating);

        string output;
        // Command names match without regard to case, and a successful cheat command marks the
        // player as cheating, unlike the refused ones.
        Assert.Equal(TerminalCommandReturnValue.Success, logic.terminalHost.ParseAndProcessCommand("Population add 3", out output));
        Assert.Equal(3, logic.player.resources.population);
        Assert.True(logic.playerCheating);
    }

    [Fact]
    public void ACheatChosenWhileCheatsAreOffTakesEffectOnlyWhenTheyAreSwitchedOn()
    {
        TestWorld.Reset();
        GameLogic logic = RulesWorld.NewGame();
        PlayerResources resources = logic.player.resources;
        string output;
        // The prefix "unlimited" picks unlimited_resources and reports it enabled, but it has no
        // effect while cheats are off.
        Assert.Equal(TerminalCommandReturnValue.Success, logic.terminalHost.ParseAndProcessCommand("cheats enable unlimited", out output));
        Assert.Equal("Cheat unlimited_resources enabled!", output);
        Assert.False(resources.unlimitedUsableResources);

        logic.terminalHost.ParseAndProcessCommand("cheats on", out output);
        Assert.True(resources.RequestUsableResources(new UsableResources(50000f)));
        Assert.Equal(new UsableResources(99999f), resources.usableResources);

        logic.terminalHost.ParseAndProcessCommand("cheats off", out output);
        // Switching cheats off leaves 1000 of each, not the amounts held before.
        Assert.Equal(new UsableResources(1000f), resources.usableResources);
        logic.terminalHost.ParseAndProcessCommand("cheats info", out output);
        // Carriage returns are stripped so the check holds whatever line endings the output uses;
        // the chosen cheat stays marked [X] while cheats are off.
        Assert.StartsWith("Cheats OFF\n", output.Replace("\r", ""));
        Assert.Contains("[X]    unlimited_resources", output);

        // A prefix fitting several cheats is refused, and the candidates are listed.
        Assert.StartsWith("Error: Multiple matches:\n\tfast_portal_construction\n\tfast_print_time", Refused(logic, "cheats enable fast"));
    }
}
