/*
 * Makes sure a GameSceneController exists, waits until its scene is initialized, and then turns
 * off hive AI unless enableHivesAI is set.
 */
using UnityEngine;
using System.Collections;

public class TestSceneController_test : MonoBehaviour
{
	public bool enableHivesAI = false;

	GameSceneController sceneController = null;

	void Awake()
	{
		sceneController = GetComponent< GameSceneController >();
		if( sceneController == null )
		{
			// Deactivating first delays the new component's Awake until its gameLogic and
			// userInterface are assigned.
			gameObject.SetActive( false );
			sceneController = gameObject.AddComponent< GameSceneController >();
			sceneController.gameLogic = GameLogic.instance;
			sceneController.userInterface = UIManager.instance;
			gameObject.SetActive( true );
		}

		if( sceneController != null )
		{
			StartCoroutine( DelayedStart() );
		}
	}

	IEnumerator DelayedStart()
	{
		// Waits one loading-or-saving yield at a time until the controller reports its scene
		// initialized.
		while( !sceneController.sceneInitialized )
			yield return new WaitWhileLoadingSaving();

		if( !enableHivesAI )
			sceneController.gameLogic.DisableHivesAI();
		yield break;
	}
}
