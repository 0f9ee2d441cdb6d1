/*
 * Makes its scene the main scene and initializes MainLogic with the given context.
 */
using UnityEngine;

public class MainSceneController : SceneController
{
    public class Context
    {
        public bool startGame;

        public GameSceneController gameSceneController;
        public IntroSceneController introSceneController;
        public OutroSceneController outroSceneController;
    }

    public MainLogic    mainLogic;

    // ----------------------------------------------
    protected override void DoInitScene(object contextObject)
    {
        // Runs first so this scene becomes the root and any previous main scene becomes its child.
        SetAsMainScene();

        Context context = contextObject as Context;
        // No context means no other scene controller passed one in, so the game starts.
        if(context == null)
        {
            context = new Context();
            context.startGame = true;   // If it really is the main scene
        }

        if(mainLogic != null)
        {
            mainLogic.Init(this, context);
        }
    }
}
