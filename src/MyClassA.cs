/*
 * Holds fields of many kinds, including primitives, Unity structs, enums, collections and
 * interface references, and exposes them through ISaveLoad. Awake fills an array and several
 * collections with fixed values. SaveGame calls SkipOnLoad(true, true) and then Field("IntArej2").
 * LoadGame reuses SaveGame, so loading makes the same context calls as saving.
 */
using UnityEngine;

public class MyClassA : MonoBehaviour, ISaveLoad
{
    public int[] IntArej2;
    public bool testBool;
    public EBanana enumTest;

    int testInt1 = 112;
    float testFloat1 = 113.5f;
    double seconds;
    public double testDouble = 115.5;
    public Vector3 testVector3 = Vector3.up;
    public Quaternion testQuat = Quaternion.identity;
    public string stringTest = "Ojoj";
    public EKukuruz enumTest2 = EKukuruz.beli;
    public ISaveLoad testIntClass;

    public System.Collections.Generic.HashSet<int> testHashset = new System.Collections.Generic.HashSet<int>();
    public System.Collections.Generic.Queue<int> testQueue = new System.Collections.Generic.Queue<int>();
    public System.Collections.Generic.Stack<int> testStack = new System.Collections.Generic.Stack<int>();
    public System.Collections.Generic.LinkedList<int> ltestLinkedList = new System.Collections.Generic.LinkedList<int>();
    public System.Collections.Generic.List<ISaveLoad> testListOfInterfaces = new System.Collections.Generic.List<ISaveLoad>();
    public System.Collections.Generic.List<MySejvablClass> testConnectedListWithSejvableClass = new System.Collections.Generic.List<MySejvablClass>();
    public MySejvablClass testSejvablClassRef = new MySejvablClass();
    System.Collections.Generic.Dictionary<string, MySejvablClass> testDictB = new System.Collections.Generic.Dictionary<string, MySejvablClass>();

    public enum EBanana
    {
        kolombija, guatemala
    }

    public int[] IntArej { get; set; }

    public int IntProp { get; set; }

    /// <summary>
    /// Hours is stored as seconds: setting 2 stores 7200, and reading divides by 3600 again.
    /// </summary>
    public double Hours
    {
        get { return seconds / 3600; }
        set { seconds = value * 3600.0; }
    }

    public string ImeBureka { get; set; }

    public void Awake()
    {
        A a = new A();
        testIntClass = a;

        // With the default values, the testInt1, testFloat1, testDouble and enumTest2 checks pass,
        // and so does enumTest, because it defaults to kolombija (0).
        int checkValue = 0;

        if (testInt1 > 1)
            checkValue++;
        if (testFloat1 > 1.0f)
            ++checkValue;
        if (testDouble > 1.0)
            checkValue = checkValue + 1;
        if (testBool == true)
            checkValue = ++checkValue;
        if (stringTest == string.Empty)
            checkValue++;
        if (enumTest == 0)
            checkValue++;
        if (seconds > 1)
            checkValue++;
        if (enumTest2 == EKukuruz.beli)
            checkValue++;

        // Each Awake replaces IntArej with a new two-element array.
        IntArej = new int[2];
        IntArej[0] = 333;
        IntArej[1] = 666;

        // The queue holds 3, 6, 9 from front to back, and the stack pops 4 before 2.
        testQueue.Enqueue(3);
        testQueue.Enqueue(6);
        testQueue.Enqueue(9);
        testHashset.Add(123);
        testStack.Push(2);
        testStack.Push(4);
        ltestLinkedList.AddLast(5);
        ltestLinkedList.AddLast(10);

        // The list and the dictionary each get one new MySejvablClass, whose i starts at 5.
        testConnectedListWithSejvableClass.Add(new MySejvablClass());

        testDictB.Add("banananjam", new MySejvablClass());
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.SkipOnLoad(true, true);

        ctx.Field("IntArej2");
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        SaveGame(ctx);
    }
}
