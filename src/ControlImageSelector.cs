/*
 * Builds the image picker: one child panel for each entry in JigsawLoader.SceneDimensions, each
 * given its index and its height-to-width ratio. When a panel reports a choice, the id goes to
 * GameSettings and MenuSceneLogic, and the two menu tweens swap over.
 */
using UnityEngine;

public class ControlImageSelector : MonoBehaviour
{

	public GameObject ImageSelectorPanelPrefab;
	public UITable Table;

	public TweenPosition SelectorMenu;
	public TweenPosition SetupMenu;

	void	Start()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			// Destroy only takes effect at the end of the frame, so childCount stays the same
			// while this loop runs and every old child is removed, including panels made through
			// the context menu in the editor.
			Object.Destroy(transform.GetChild(i).gameObject);
		}

		SetupPanels();
	}

	public	void	Selected(int sceneId)
	{
		// Set global.
		GameSettings.selectedID = sceneId;

		MenuSceneLogic.CurrentInstance.SelectGameImage(sceneId);

		SelectorMenu.Toggle();
		SetupMenu.Toggle();
	}

	[ContextMenu("Setup Panels")]
	public	void	SetupPanels()
	{
		for(int i = 0, C = JigsawLoader.SceneDimensions.Length; i < C; i++)
		{
			GameObject go = NGUITools.AddChild(gameObject, ImageSelectorPanelPrefab);
			// The ratio passed is y over x, height over width.
			go.GetComponent<ControlImageSelectorPanel>().Setup(this, i, JigsawLoader.SceneDimensions[i].y / JigsawLoader.SceneDimensions[i].x);
		}

		Table.enabled = true;
	}
}
