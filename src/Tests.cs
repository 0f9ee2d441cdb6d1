/*
 * A implements ISaveLoad by handling field "a" for both saving and loading, and B inherits this
 * unchanged.
 */
using UnityEngine.SceneManagement;


public class X
{
	
}

public class A : X, ISaveLoad
{
	public void LoadGame(ISaveLoadContext ctx)
	{
		ctx.Field("a");
	}

	public void SaveGame(ISaveLoadContext ctx)
	{
		LoadGame(ctx);
	}
}

public class B : A
{

}
