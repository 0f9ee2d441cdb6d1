using UnityEngine;

/// <summary>
/// Something in the scene that can be named and found: its name and the GameObject it lives on.
/// Components meet it with their own name and gameObject.
/// </summary>
public interface IIdentifiable
{
    string name { get; }

    GameObject gameObject { get; }
}
