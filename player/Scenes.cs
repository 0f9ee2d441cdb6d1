using UnityEngine;

/// <summary>
/// The scene data that Unity would read from the game's scene files, which are not here: each builder creates the
/// scene's root objects with the game's own classes and sets the serialized references the game uses.
/// </summary>
public static partial class Scenes
{
    public const string Main = "Scene_Main";

    public static void Register()
    {
        StandInPlayer.RegisterScene(Main, () => BuildMain());
    }

    // MainScene.Build, in MainScene.cs; that file waits for MainLogic and the main menu to be in the build (see
    // Player.csproj), and until then Scene_Main is empty.
    static partial void BuildMain();
}
