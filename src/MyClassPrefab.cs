/*
 * Holds one public int, and its SaveGame and LoadGame both only call Empty on the context.
 */
using UnityEngine;

public class MyClassPrefab : MonoBehaviour 
{
    public int nekiZaTestInt = 100;

    // Use this for initialization
    void Start () 
    {
        if (nekiZaTestInt > 30)
        {
        }
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }
}
