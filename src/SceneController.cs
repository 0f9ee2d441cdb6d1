using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Base class for additively loaded scenes. It keeps a parent/child tree of scenes, so exiting a
/// scene exits its children first, and exiting the root quits the application.
/// </summary>
public abstract class SceneController : MonoBehaviour
{
    //*************************************************************************
    // Public events
    //*************************************************************************

    public event Action<SceneController> onBeforeSceneExit;  // Invoked right before the scene is unloaded and destroyed
    /// <summary>
    /// Raised after the unload has been requested and unused assets have been scheduled for
    /// release. The asynchronous unload may not have completed yet.
    /// </summary>
    public event Action<SceneController> onSceneExit;  // Invoked after the scene has been unloaded from memory
    public bool sceneInitialized { get; private set; }


    //*************************************************************************
    // Private tweakables
    //*************************************************************************
    private static SceneController mainScene;
    private SceneController parentScene;    // Scene that loaded this one
    private List<SceneController> childScenes = new List<SceneController>();

    //*************************************************************************
    // Unity execution events
    //*************************************************************************

    private void Awake()
    {
        // Only the first controller to wake becomes the root and initializes itself. The others
        // wait for whoever loaded them to call InitScene.
        if(mainScene == null)
        {
            mainScene = this;
            InitScene();
        }
    }

    protected abstract void DoInitScene(object context);
    //*************************************************************************
    // Public functions
    //*************************************************************************
    public AsyncOperation LoadScene<T>(string name, Action<T> onSceneLoaded = null) where T : SceneController
    {
        // Scenes are always loaded additively on top of the current ones.
        AsyncOperation asyncSceneLoad = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        StartCoroutine(LoadSceneCoroutine(name, asyncSceneLoad, null, onSceneLoaded));
        return asyncSceneLoad;
    }
    /// <summary>
    /// Variant that initializes the loaded scene with the given context instead of invoking a
    /// callback.
    /// </summary>
    public AsyncOperation LoadScene<T>(string name, object context) where T : SceneController
    {
        AsyncOperation asyncSceneLoad = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        StartCoroutine(LoadSceneCoroutine<T>(name, asyncSceneLoad, context, null));
        return asyncSceneLoad;
    }

    public void InitScene(object context = null)
    {
        // Makes InitScene idempotent; later calls, including ones with a different context, are
        // ignored.
        if(sceneInitialized)
            return;

        DoInitScene(context);
        // The flag is set only after DoInitScene returns, so a reentrant call during DoInitScene
        // would initialize again.
        sceneInitialized = true;
    }

    public virtual void ExitScene()
    {
        // Iterates over a copy, because each child's exit removes it from childScenes through
        // OnBeforeChildSceneExit.
        foreach(SceneController childScene in new List<SceneController>(childScenes))
        {
            childScene.ExitScene();
        }

        if(mainScene == this)
        {
            Application.Quit();
        }
        else
        {
            // Notify others
            if(onBeforeSceneExit != null)
            {
                onBeforeSceneExit(this);
            }

            if(parentScene != null)
            {
                parentScene.OnBeforeChildSceneExit(this);
            }

            // Hiding root gameobjects prevents the rendering of this scene in all cameras.
            // Not sure why that is the case. It appears Camera.current isn't set yet
            // at the time OnPreCull is called.
            Scene scene = gameObject.scene;
            GameObject[] rootGameObjects = scene.GetRootGameObjects();
            foreach(GameObject rootGameObject in rootGameObjects)
            {
                if(rootGameObject != null)
                {
                    rootGameObject.SetActive(false);
                }
            }

            // Unload scene
            SceneManager.UnloadSceneAsync(gameObject.scene.buildIndex);

            // Search for unused assets
            // This is particularly important since some scenes can embed a lot of resources (e.g. audio).
            // In general, making sure scene-specific resources are unloaded once the scene exits is good for
            // performance and optimal memory usage and might be neccessary for the game not to crash
            // (mobile devices tend to be memory starved).
            Resources.UnloadUnusedAssets();

            // Notify others
            if(onSceneExit != null)
            {
                onSceneExit(this);
            }
        }
    }

    public bool IsSceneActive()
    {
        return SceneManager.GetActiveScene() == gameObject.scene;
    }

    public virtual void SetSceneActive()
    {
        SceneManager.SetActiveScene(gameObject.scene);
    }

    /// <summary>
    /// Makes this controller the root and moves the previous root under it as a child. It first
    /// detaches itself from its own parent so that no cycle is formed.
    /// </summary>
    protected void SetAsMainScene()
    {
        if(mainScene != this)
        {
            if(parentScene != null)
            {
                parentScene.RemoveChildScene(this);
            }

            SceneController mainSceneToBe = mainScene;
            mainScene = this;
            if(mainSceneToBe != null)
            {
                AddChildScene(mainSceneToBe);
            }
        }
    }

    protected virtual void OnBeforeChildSceneExit(SceneController sceneController)
    {
        childScenes.Remove(sceneController);
    }

    //*************************************************************************
    // Coroutines
    //*************************************************************************

    private IEnumerator LoadSceneCoroutine<T>(string name, AsyncOperation asyncSceneLoad, object context, Action<T> onSceneLoaded) where T : SceneController
    {
        // Waits for the additive load to complete before looking up the controller.
        yield return asyncSceneLoad;
        SceneLoaded(context, onSceneLoaded);
    }

    //*************************************************************************
    // Private functions
    //*************************************************************************
    private void SceneLoaded<T>(object context, Action<T> onSceneLoaded) where T : SceneController
    {
        // Searches all loaded scenes for the first object of type T. If another scene already
        // holds a T, that one may be returned instead.
        T sceneControllerInSceneLoaded = FindObjectOfType<T>();
        if(sceneControllerInSceneLoaded != null)
        {
            AddChildScene(sceneControllerInSceneLoaded);
        }

        if(onSceneLoaded != null)
        {
            // When a callback is given, the callback becomes responsible for calling InitScene; it
            // may receive null.
            onSceneLoaded.Invoke(sceneControllerInSceneLoaded);
        }
        else if(sceneControllerInSceneLoaded != null)
        {
            sceneControllerInSceneLoaded.InitScene(context);
        }
    }

    private void AddChildScene(SceneController childScene)
    {
        childScene.parentScene = this;
        childScenes.Add(childScene);
    }

    private void RemoveChildScene(SceneController childScene)
    {
        childScene.parentScene = null;
        childScenes.Remove(childScene);
    }
}
