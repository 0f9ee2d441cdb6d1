using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Starts and stops coroutines that are remembered by their IEnumerator handle. "Checked" means a
/// coroutine is only started when the behaviour can run one (it exists and its game object is
/// active); otherwise nothing starts and the handle stays null.
/// </summary>
public static class CoroutineHelper
{
    /// <summary>
    /// Starts the coroutine made by routine when the behaviour can run it.
    /// </summary>
    public static void CheckedStartCoroutine(MonoBehaviour behaviour, Func<IEnumerator> routine)
    {
        IEnumerator handle;
        CheckedStartCoroutine(behaviour, out handle, routine);
    }

    /// <summary>
    /// Starts the coroutine made by routine when the behaviour can run it, and returns its
    /// IEnumerator in handle (null when it was not started), to stop it later.
    /// </summary>
    public static void CheckedStartCoroutine(MonoBehaviour behaviour, out IEnumerator handle, Func<IEnumerator> routine)
    {
        handle = null;
        if (!CanRunCoroutine(behaviour) || routine == null)
        {
            return;
        }
        IEnumerator enumerator = routine();
        if (enumerator == null)
        {
            return;
        }
        handle = enumerator;
        behaviour.StartCoroutine(enumerator);
    }

    /// <summary>
    /// Stops the coroutine in handle, if any, and clears the handle.
    /// </summary>
    public static void StopCoroutine(MonoBehaviour behaviour, ref IEnumerator handle)
    {
        if (handle != null && behaviour != null)
        {
            behaviour.StopCoroutine(handle);
        }
        handle = null;
    }

    /// <summary>
    /// Stops the coroutine in handle, if any, then queues a new one from routine and keeps it in
    /// handle. The new run begins on the next frame, so a request raised while a run is working
    /// (HiveManager's Queue* methods) starts a later run rather than one nested inside it.
    /// </summary>
    public static void CheckedStopAndStartCoroutine(MonoBehaviour behaviour, ref IEnumerator handle, Func<IEnumerator> routine)
    {
        StopCoroutine(behaviour, ref handle);
        CheckedStartCoroutine(behaviour, out handle, routine == null ? null : (Func<IEnumerator>)(() => NextFrame(routine())));
    }

    static IEnumerator NextFrame(IEnumerator routine)
    {
        yield return null;
        yield return routine;
    }

    static bool CanRunCoroutine(MonoBehaviour behaviour)
    {
        // The engine refuses to start a coroutine on an inactive game object.
        return behaviour != null && behaviour.gameObject.activeInHierarchy;
    }
}
