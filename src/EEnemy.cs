/// <summary>
/// Kind of a creature, set on its EnemySettings. It keys the kill and capture tallies
/// (PlayerEnemies, PlayerCreatureCapture), GameSettings.Enemy(EEnemy) and the gameplay log, which
/// lists every value. MoleEster, Boney and Hammer are named in the code; SpitFly is the creature
/// the spring unlocks (EnemyManager.EnterSpringTime); Kamikaze, Rhino and Pixer are the creatures
/// with their own controllers (KamikazeController, RhinoController, PixerEliteController, the
/// elite being an EnemySettings flag). Saves and the settings assets store the values as numbers,
/// so new values go at the end.
/// </summary>
public enum EEnemy
{
    Boney,
    Hammer,
    SpitFly,
    Kamikaze,
    Rhino,
    Pixer,
    MoleEster
}
