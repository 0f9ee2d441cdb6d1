/*
 * Relays Unity's Update and LateUpdate to subscribed actions. Callers register handlers through
 * the public events.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

public class UpdaterFirstUpdate : MonoBehaviour {
    private event Action updaterUpdateCallback;
    /// <summary>
    /// The public event only adds and removes handlers, so outside code can subscribe but not raise
    /// the event.
    /// </summary>
    public event Action UpdaterUpdateCallback {
        add { updaterUpdateCallback += value; }
        remove { updaterUpdateCallback -= value; }
    }

    private event Action updaterLateUpdateCallback;
    public event Action UpdaterLateUpdateCallback {
        add { updaterLateUpdateCallback += value; }
        remove { updaterLateUpdateCallback -= value; }
    }

    void Update () {
        updaterUpdateCallback();
    }

    void LateUpdate () {
        updaterLateUpdateCallback();
    }
}
