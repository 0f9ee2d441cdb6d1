/// <summary>
/// A plain class with an int i that starts at 5; LoadGame forwards to SaveGame, which calls Empty.
/// </summary>
public class MySejvablClass
{
    public int i = 5;

    void MySomething()
    {
        if(i > 3)
        {
        }
    }

    public void SaveGame(ISaveLoadContext ctx )
    {
        ctx.Empty();
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        SaveGame(ctx);
    }
}
