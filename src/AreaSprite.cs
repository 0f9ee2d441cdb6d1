/*
 * Serializable name-to-Sprite pair that Unity can store inside component fields.
 */
using System;
using UnityEngine;

[Serializable]
public class AreaSprite
{
    public string name;

    public Sprite sprite;
}
