/// <summary>
/// A game object or class whose state goes into a save game. The save system calls SaveGame while
/// saving and LoadGame while loading; both name the same fields through the context, in the same
/// order, so that what was written is read back under the same names.
/// </summary>
public interface ISaveLoad
{
    /// <summary>
    /// Writes this object's state into the context.
    /// </summary>
    /// <param name="ctx">The context of the object being saved</param>
    void SaveGame(ISaveLoadContext ctx);

    /// <summary>
    /// Reads this object's state back from the context.
    /// </summary>
    /// <param name="ctx">The context of the object being loaded</param>
    void LoadGame(ISaveLoadContext ctx);
}
