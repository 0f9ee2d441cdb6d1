using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SceneControllerTests
{
    class RootScene : SceneController { protected override void DoInitScene(object context) { } }
    class ChildScene : SceneController { protected override void DoInitScene(object context) { } }
    class GrandChildScene : SceneController { protected override void DoInitScene(object context) { } }

    static void Register<T>(string name) where T : SceneController
    {
        StandInPlayer.RegisterScene(name, () => new GameObject(name, typeof(T)));
    }

    [Fact]
    public void ExitingASceneExitsItsChildrenFirstAndExitingTheRootQuits()
    {
        TestWorld.Reset();
        Register<RootScene>("Root");
        Register<ChildScene>("Child");
        Register<GrandChildScene>("GrandChild");
        StandInPlayer.LoadScene("Root");
        var root = Object.FindObjectOfType<RootScene>();
        Assert.True(root.sceneInitialized);

        ChildScene child = null;
        // This callback receives the loaded child and initializes it itself; the grandchild below
        // gets a null context and still ends up initialized.
        root.LoadScene<ChildScene>("Child", c => { child = c; c.InitScene(); });
        StandInPlayer.Run(3);
        Assert.NotNull(child);
        child.LoadScene<GrandChildScene>("GrandChild", (object)null);
        StandInPlayer.Run(3);
        var grandChild = Object.FindObjectOfType<GrandChildScene>();
        Assert.True(grandChild.sceneInitialized);

        var exits = new List<string>();
        child.onBeforeSceneExit += s => exits.Add("Child");
        grandChild.onBeforeSceneExit += s => exits.Add("GrandChild");
        // The grandchild's exit handler runs before the child's, and the grandchild's object ends
        // inactive while the root keeps the player running.
        child.ExitScene();
        StandInPlayer.Run(2);
        Assert.Equal(new[] { "GrandChild", "Child" }, exits);
        Assert.False(grandChild.gameObject.activeInHierarchy);
        Assert.False(StandInPlayer.HasQuit);

        root.ExitScene();
        // Exiting the root makes the next frame report false and marks the player as quit.
        Assert.False(StandInPlayer.Frame());
        Assert.True(StandInPlayer.HasQuit);
    }
}
