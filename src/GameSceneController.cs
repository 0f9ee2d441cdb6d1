/*
 * Starts the game scene inside a main scene. If the context brings no MainLogic, it loads the main
 * scene additively and initializes that scene with startGame false and a reference to this
 * controller. Initialization then continues once that load completes. When loading with an
 * infinite save yield time, GameLogic.Init is run synchronously by draining its enumerator;
 * otherwise it runs as a coroutine. Both paths end in PostInitLogic, or in
 * FinishInitializingOrLoading on a failed load. On scene exit, MultipleStructuresUnit.Cleanup is
 * called.
 */
using UnityEngine;

public class GameSceneController : SceneController
{
    public class Context
    {
        public MainLogic mainLogic;  // We play the game in the context of a main game.

        public GamePlayerSettings.EDifficulty Difficulty = GamePlayerSettings.EDifficulty.Normal;

        public SaveGameHeader SaveGameHeader = new SaveGameHeader();
        /// <summary>
        /// A non-null LoadGame marks this start as a save load, which is what triggers the UI load
        /// notifications and the failure flags below. It is not invoked in this class.
        /// </summary>
        public System.Func<System.Action<SaveGameHeader>, System.Action<bool>, System.Collections.IEnumerator> LoadGame;
    }

    public GameLogic    gameLogic;
    public UIManager    userInterface;

    [Header("Main")]
    [SerializeField]    private string mainSceneName = "Scene_Main";

    // ----------------------------------------------
    protected override void DoInitScene(object contextObject)
    {
        Context context = contextObject as Context;
        if(context == null)
            context = new Context();

        // Subscribed before any branch, so the cleanup runs however initialization proceeds.
        onSceneExit += OnSceneExit_Handler;

        if(context == null || context.mainLogic == null)
        {
            if(!string.IsNullOrEmpty(mainSceneName))
            {
                // Game time is stopped while the main scene loads.
                Time.timeScale = 0.0f;
                LoadScene<MainSceneController>(
                    mainSceneName,
                    (mainSceneController) =>
                    {
                        mainSceneController.InitScene(new MainSceneController.Context()
                        {
                            startGame = false,
                            gameSceneController = this
                        });
                        // The main scene's logic goes into the context only after InitScene has
                        // run on that scene.
                        context.mainLogic = mainSceneController.mainLogic;
                        InitLogic(context);
                    }
                    );
                // InitLogic runs later from the load callback, so it must not also run below.
                return;
            }
        }

        InitLogic(context);
    }

    // ----------------------------------------------
    private void InitLogic(Context context)
    {
        if(gameLogic != null)
        {
            // With an infinite yield time, the whole Init enumerator runs to completion inside
            // this call and its yielded values are discarded.
            if(context.LoadGame != null && context.mainLogic.Save.yieldTime == float.PositiveInfinity)
            {
                // No coroutines when saving
                try
                {
                    if(userInterface != null && context.LoadGame != null)
                        userInterface.OnLoadStarted(context.SaveGameHeader);

                    System.Collections.IEnumerator coroutine = gameLogic.Init(this, context);
                    while(coroutine.MoveNext())
                    {
                        // Do nothing;
                    };
                }
                catch(System.Exception ex)
                {
                    Debug.LogError(ex);
                    // An exception marks a failure only when a save is being loaded. A fresh start
                    // carries on to PostInitLogic.
                    if(context.LoadGame != null)
                    {
                        gameLogic.GameLoadFailed = true;
                    }
                }

                // A failed load skips the UI setup and goes straight to the finishing step.
                if(context.LoadGame != null && gameLogic.GameLoadFailed)
                {
                    gameLogic.FinishInitializingOrLoading(context);
                }
                else
                {
                    PostInitLogic(context);
                }
            }
            else
            {
                StartCoroutine(InitLogicCoroutine(context));
            }
        }
        else
        {
            PostInitLogic(context);
        }
    }

    private System.Collections.IEnumerator InitLogicCoroutine(Context context)
    {
        System.Collections.IEnumerator coroutine = null;
        try
        {
            if(userInterface != null && context.LoadGame != null)
                userInterface.OnLoadStarted(context.SaveGameHeader);

            coroutine = gameLogic.Init(this, context);
        }
        catch(System.Exception ex)
        {
            Debug.LogError(ex);
            coroutine = null;

            if(context.LoadGame != null)
            {
                gameLogic.GameLoadFailed = true;
            }
        }
        // The loop starts only if Init returned an enumerator and no failure has been flagged.
        bool done = !gameLogic.GameLoadFailed && coroutine != null;
        while(done)
        {
            try
            {
                // Each step sits in its own try because C# forbids yield return inside a try block
                // that has a catch, so the yield happens after it.
                done = coroutine.MoveNext();
            }
            catch(System.Exception ex)
            {
                Debug.LogError(ex);
                if(context.LoadGame != null)
                {
                    gameLogic.GameLoadFailed = true;
                }
                done = false;
            }
            if(done)
            {
                yield return coroutine.Current;
            }
        }

        if(context.LoadGame != null && gameLogic.GameLoadFailed)
        {
            gameLogic.FinishInitializingOrLoading(context);
        }
        else
        {
            // Waits one frame after the last Init step before setting up the UI.
            yield return null;
            PostInitLogic(context);
        }
    }

    private void PostInitLogic(Context context)
    {
        try
        {
            // The UI is initialized, and told that loading finished, before either
            // OnLogicInitFinished call. Game logic is notified before the UI.
            if(userInterface != null)
            {
                userInterface.Init(gameLogic);
                if(context.LoadGame != null)
                {
                    userInterface.OnLoadFinished(context.SaveGameHeader);
                }
            }
            if(gameLogic != null)
            {
                gameLogic.OnLogicInitFinished();
            }
            if(userInterface != null)
            {
                userInterface.OnLogicInitFinished();
            }
        }
        catch(System.Exception ex)
        {
            Debug.LogError(ex);
            if(context.LoadGame != null)
            {
                gameLogic.GameLoadFailed = true;
            }
        }

        // As long as game logic exists, FinishInitializingOrLoading is called whether or not the
        // load failed.
        if(context.LoadGame != null && gameLogic.GameLoadFailed)
        {
            gameLogic.FinishInitializingOrLoading(context);
        }
        else if(gameLogic != null)
        {
            gameLogic.FinishInitializingOrLoading(context);
        }
    }

    // ----------------------------------------------
    private void OnSceneExit_Handler(SceneController scene)
    {
        MultipleStructuresUnit.Cleanup();
    }
}
