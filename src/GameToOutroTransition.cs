/*
 * Declares an empty MonoBehaviour component with no fields or behaviour of its own.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;

public class GameToOutroTransition : MonoBehaviour
{
}
