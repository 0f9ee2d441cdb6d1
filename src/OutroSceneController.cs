/*
 * Starts the outro scene. If the context has no MainLogic, it loads the main scene additively,
 * initializes it with startGame false and a reference to this controller, and takes its MainLogic.
 * It then passes the context, including any GameLogic it holds, to OutroManager.Init. If a
 * MainLogic is already present, OutroManager.Init is called directly.
 */
using UnityEngine;

public class OutroSceneController : SceneController
{
    public class Context
    {
        public MainLogic mainLogic;     // We play the game in the context of a main game.

        public GameLogic gameLogic;
    }

    public OutroManager outroManager;

    [Header("Main")]
    [SerializeField]    private string                  mainSceneName = "Scene_Main";

    // ----------------------------------------------
    protected override void DoInitScene(object contextObject)
    {
        Context context = contextObject as Context;
        if(context == null)
            context = new Context();

        // Only a missing MainLogic triggers the main scene load. With an empty mainSceneName, the
        // outro starts without a MainLogic.
        if(context == null || context.mainLogic == null)
        {
            if(!string.IsNullOrEmpty(mainSceneName))
            {
                LoadScene<MainSceneController>(
                    mainSceneName,
                    (mainSceneController) =>
                    {
                        mainSceneController.InitScene(new MainSceneController.Context()
                        {
                            startGame = false,
                            outroSceneController = this
                        });
                        context.mainLogic = mainSceneController.mainLogic;
                        InitLogic(context);
                    }
                    );
                // The load callback continues initialization once the main scene is ready.
                return;
            }
        }

        InitLogic(context);
    }

    // ----------------------------------------------
    private void InitLogic(Context context)
    {
        if(outroManager != null)
        {
            outroManager.Init(this, context);
        }
    }
}
