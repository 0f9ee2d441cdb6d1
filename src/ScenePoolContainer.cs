using System;
using UnityEngine;

/// <summary>
/// Raises <see cref="OnQuit"/> when the application quits.
/// </summary>
public class ScenePoolContainer : MonoBehaviour
{
    /// <summary>
    /// Subscribers hear only about application quit, not about scene unload.
    /// </summary>
    public event Action OnQuit;

    private void OnApplicationQuit()
    {
        if(OnQuit != null)
        {
            OnQuit();
        }
    }
}
