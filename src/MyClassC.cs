/*
 * SaveGame sets i on the held MySejvablClass to 666, while Start and LoadGame do nothing.
 */
using UnityEngine;

public class MyClassC : MonoBehaviour
{
    MySejvablClass testSejvablClassRef = new MySejvablClass();

    // Use this for initialization
    void Start()
    {
    
    }

    public void SaveGame(SaveLoadContext ctx)
    {
        testSejvablClassRef.i = 666;
    }

    public void LoadGame(SaveLoadContext ctx)
    {

    }
}
