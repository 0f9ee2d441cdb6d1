using UnityEngine;

/// <summary>
/// The scene data that Unity would read from the game's scene files, which are not here: each builder creates the
/// scene's root objects with the game's own classes and sets the serialized references the game uses.
/// </summary>
public static class Scenes
{
    public const string Main = "Scene_Main";

    public static void Register()
    {
        StandInPlayer.RegisterScene(Main, MainScene.Build);
        StandInPlayer.RegisterScene(IntroScene.Name, IntroScene.Build);
        StandInPlayer.RegisterScene(GameScene.Name, GameScene.Build);
        StandInPlayer.RegisterScene(OutroScene.Name, OutroScene.Build);
        StandInPlayer.RegisterScene(DeveloperScenes.SaveSystemDebug, DeveloperScenes.BuildSaveSystemDebug);
        StandInPlayer.RegisterScene(DeveloperScenes.GameplayLogViewer, DeveloperScenes.BuildGameplayLogViewer);
    }
}
