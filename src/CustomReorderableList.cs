/*
 * A serializable bool-and-string pair that Unity can store inside serialized fields.
 */
using UnityEngine;

[System.Serializable]
public class CustomReorderableList
{
    public bool boolValue;
    public string stringvalue;
}
