/*
 * Starts the intro scene. If the context carries no MainLogic, it loads the main scene additively
 * and initializes it with startGame false and a reference to this controller. It then copies that
 * scene's MainLogic into the context and passes the context to IntroLogic.Init. If a MainLogic is
 * already present, IntroLogic is initialized at once.
 */
using UnityEngine;

public class IntroSceneController : SceneController
{
    public class Context
    {
        public MainLogic mainLogic;     // We play the game in the context of a main game.
        public GamePlayerSettings.EDifficulty Difficulty = GamePlayerSettings.EDifficulty.Normal;
    }

    public IntroLogic   introLogic;

    [Header("Main")]
    [SerializeField]    private string                  mainSceneName = "Scene_Main";

    // ----------------------------------------------
    protected override void DoInitScene(object contextObject)
    {
        Context context = contextObject as Context;
        if(context == null)
            context = new Context();

        // The context is never null here, so only a missing MainLogic triggers the load. An empty
        // mainSceneName skips the load and initializes without a MainLogic.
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
                            introSceneController = this
                        });
                        context.mainLogic = mainSceneController.mainLogic;
                        InitLogic(context);
                    }
                    );
                // InitLogic runs later from the load callback, so it is skipped here.
                return;
            }
        }

        InitLogic(context);
    }

    // ----------------------------------------------
    private void InitLogic(Context context)
    {
        if(introLogic != null)
        {
            introLogic.Init(this, context);
        }
    }
}
