using UnityEngine;
using Xunit;

/// <summary>
/// The ends of a game: the HQ lost in a deployed game (game over, back to the menu), and the outro after the final
/// battle (its scene through the credits, back to the menu), driven through the start's typed commands.
/// </summary>
public class EndJobTests
{
    const string Menu = "MainMenuCanvas/MainMenu/";
    const string UIRoot = "GameUI/UIManager/UIRoot/";

    static bool Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    [Fact]
    public void TheHQDestroyedEndsTheGameAndItsPanelReturnsToTheMenu()
    {
        GameLogic game = GameJobTests.NewGameDeployed();
        Assert.False(Shown(Menu + "TglNewGame"));
        IHealth hq = game.player.structures.hq;
        // Deals its whole health through the game's damage path, as the terminal's "health kill" does.
        hq.Damage(hq.HealthValue(), null);
        Session.Do("frames 60");
        Assert.Null(game.player.structures.hq);
        Assert.Equal(GameLogic.GameState.GameOver, game.gameState);
        Assert.True(Shown(UIRoot + "UIGameOver"));
        Session.Do("click " + UIRoot + "UIGameOver/btnReturnToMainMenu", "frames 60");
        Assert.True(Shown(Menu + "TglNewGame"));
    }

    [Fact]
    public void TheOutroRunsThroughItsCreditsAndTheMenuComesBack()
    {
        GameJobTests.NewGameDeployed();
        Assert.False(Shown(Menu + "TglNewGame"));
        Session.Do("call MainLogic.LoadOutroScene", "frames 30");
        OutroManager outro = Session.Find<OutroManager>();
        Assert.NotNull(outro);
        Assert.False(Shown(Menu + "TglNewGame"));
        // The credits roll before the outro ends and the menu is back.
        bool credits = false;
        for (int i = 0; i < 60 && Session.Find<OutroManager>() != null; i++)
        {
            credits |= outro.rctCredits.gameObject.activeSelf;
            Session.Do("frames 100");
        }
        Assert.True(credits);
        Assert.Null(Session.Find<OutroManager>());
        Assert.True(Shown(Menu + "TglNewGame"));
    }
}
