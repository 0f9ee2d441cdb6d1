using UnityEngine;

/// <summary>
/// The scene data that Unity would read from the game's scene files, which are not here: each builder creates the
/// scene's root objects with the game's own classes and sets the serialized references the game uses; and the
/// project's physics settings the scenes play under.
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
        LayerCollisions();
    }

    /// <summary>
    /// The project's layer collision matrix (its physics settings): the structures' attack, radar and lure ranges meet
    /// only the layers their events look for (creatures and hives), so that a projectile crossing a range (the mole's
    /// rock, a volcanic rock) flies on to what it is thrown at.
    /// </summary>
    static void LayerCollisions()
    {
        int range = LayerMask.NameToLayer(WorldUtils.STRUCTURE_ATTACK_RANGE_LAYER_NAME);
        int seen = WorldUtils.EnemyLayerMask | WorldUtils.HiveLayerMask;
        for (int layer = 0; layer < 32; layer++)
            Physics.IgnoreLayerCollision(range, layer, (seen & 1 << layer) == 0);
    }
}
