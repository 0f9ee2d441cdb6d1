/*
 * Declares an empty class that holds no fields or methods of its own.
 */
using UnityEngine;

public class StructContainer
{
}
