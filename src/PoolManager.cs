using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A lazily created singleton holding one ScenePoolManager per scene.
/// </summary>
public class PoolManager
{
    private static PoolManager singleton;

    private ScenePoolManager activeSceneScenePoolManager;
    private Dictionary<Scene, ScenePoolManager> scenePoolManagerDict = new Dictionary<Scene, ScenePoolManager>();

    /// <summary>
    /// Scene event subscriptions made here are never removed.
    /// </summary>
    private PoolManager()
    {
        activeSceneScenePoolManager = GetScenePoolManager(SceneManager.GetActiveScene());
        SceneManager.activeSceneChanged += ActiveSceneChanged_Handler;
        SceneManager.sceneUnloaded += SceneUnloaded_Handler;
    }

    /// <summary>
    /// First access creates the manager, which also creates a pool container object in the active
    /// scene.
    /// </summary>
    public static PoolManager instance
    {
        get
        {
            if (singleton == null)
            {
                singleton = new PoolManager();
            }
            return singleton;
        }
    }

    /// <summary>
    /// Returns instance, so this also creates the manager on first access.
    /// </summary>
    public static PoolManager tryInstance
    {
        get { return instance; }
    }

    public static bool instanceExists
    {
        get { return tryInstance != null; }
    }

    /// <summary>
    /// Get a pool based on the specified scene and prefab reference.
    /// </summary>
    /// <param name="scene">Scene to use as lookup.</param>
    /// <param name="prefab">Prefab of pool we need, used as the key.</param>
    public Pool GetPool(Scene scene, GameObject prefab)
    {
        // The active scene is checked first to skip the dictionary lookup.
        if (activeSceneScenePoolManager != null && activeSceneScenePoolManager.scene == scene)
        {
            return activeSceneScenePoolManager.GetPool(prefab);
        }
        return GetScenePoolManager(scene).GetPool(prefab);
    }

    /// <summary>
    /// Get a pool based on the specified scene and prefab reference.
    /// </summary>
    /// <param name="scene">Scene to use as lookup.</param>
    /// <param name="prefab">Prefab of pool we need, used as the key.</param>
    /// <param name="pool">Result of the pool lookup.</param>
    /// <returns>True if pool is found.</returns>
    public bool TryGetPool(Scene scene, GameObject prefab, out Pool pool)
    {
        // A lookup for an unseen scene still creates that scene's manager and container object.
        if (activeSceneScenePoolManager != null && activeSceneScenePoolManager.scene == scene)
        {
            return activeSceneScenePoolManager.TryGetPool(prefab, out pool);
        }
        return GetScenePoolManager(scene).TryGetPool(prefab, out pool);
    }

    private ScenePoolManager GetScenePoolManager(Scene scene)
    {
        ScenePoolManager spoolMgr;
        if (scenePoolManagerDict.TryGetValue(scene, out spoolMgr))
        {
            return spoolMgr;
        }

        spoolMgr = new ScenePoolManager(scene);
        scenePoolManagerDict.Add(scene, spoolMgr);

        return spoolMgr;
    }

    private void ActiveSceneChanged_Handler(Scene oldScene, Scene newScene)
    {
        activeSceneScenePoolManager = GetScenePoolManager(newScene);
    }

    /// <summary>
    /// A later lookup for the unloaded scene creates a fresh manager with empty pools.
    /// </summary>
    private void SceneUnloaded_Handler(Scene scene)
    {
        if (activeSceneScenePoolManager != null && activeSceneScenePoolManager.scene == scene)
        {
            activeSceneScenePoolManager = null;
        }
        scenePoolManagerDict.Remove(scene);
    }
}
