/*
 * Holds a serialized MyClassA reference plus private defaults that Start checks; SaveGame and
 * LoadGame each just call Empty on the context.
 */
using UnityEngine;

public class MyClassB : MonoBehaviour
{
    [SerializeField]
    public MyClassA msc;

    int testIntB = 220;
    float testFloatB = 230.5f;
    double testDoubleB = 250.5;
    public bool testBoolB = true;
    string testStringB = "Jorin";

    // Use this for initialization
    void Start () 
    {
        // With the defaults, the int, float, double and bool checks pass and the string check does
        // not.
        int checkValue = 0;

        if (testIntB > 1)
            checkValue++;
        if (testFloatB > 1.0f)
            ++checkValue;
        if (testDoubleB > 1.0)
            checkValue = checkValue + 1;
        if (testBoolB == true)
            checkValue = ++checkValue;
        if (testStringB == string.Empty)
            checkValue++;
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        SaveGame(ctx);
    }
}
