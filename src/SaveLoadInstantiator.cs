/*
 * Passes load-time object creation to the global game logic.
 */
using UnityEngine;

public class SaveLoadInstantiator : MonoBehaviour, ISaveLoadInstantiator {
    public GameObject LoadGameInstantiator(SaveLoadContextManager ctx) {
        return GameLogic.instance.LoadGameInstantiator(ctx);
    }
}
