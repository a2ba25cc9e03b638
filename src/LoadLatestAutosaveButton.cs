/*
 * Shows the button only when autosave.ljs exists in persistent data; loading it goes through
 * MenuSceneLogic.LoadGame.
 */
using UnityEngine;

public class LoadLatestAutosaveButton : MonoBehaviour
{
	void	Awake()
	{
		if(!System.IO.File.Exists(Application.persistentDataPath + "/autosave.ljs"))
		{
			gameObject.SetActive(false);
		}
	}

	public	void	Load()
	{
		MenuSceneLogic.CurrentInstance.LoadGame(Application.persistentDataPath + "/autosave.ljs");
	}
}
