/*
 * Fills the load menu's scroll view with one ControlLoadGamePanel for each .ljs file in persistent
 * data, newest first. The panels call back here to load or delete, and a confirmed delete rebuilds
 * the list by running Start again.
 */
using UnityEngine;
using System.IO;
using System.Linq;

public class LoadMenuPopulator : MonoBehaviour
{
	public GameObject Prefab;
	public UIScrollView ScrollArea;

	void	Start()
	{
		foreach(Transform t in ScrollArea.transform)
		{
			// Deactivating first hides the old panel at once, since Destroy only happens at the
			// end of the frame.
			t.gameObject.SetActive(false);
			Destroy(t.gameObject);
		}

		DirectoryInfo info = new DirectoryInfo(Application.persistentDataPath);
        // Sorted by creation time, not modification time. autosave.ljs is listed too, but its
        // dashless name makes its panel remove itself.
        FileInfo[] files = info.GetFiles().OrderByDescending(p => p.CreationTime).Where( p => p.Name.EndsWith(".ljs") ).ToArray();

        foreach(FileInfo file in files)
        {
        	GameObject go = NGUITools.AddChild(ScrollArea.gameObject, Prefab);
        	ControlLoadGamePanel controlPanel = go.GetComponent<ControlLoadGamePanel>();
            controlPanel.Setup(this, file.FullName);
        }
	}

    public void PromptDelete(string file)
    {
        LDialog.Create(
            "Confirm Delete", 
            "Are you sure you want to delete?\nThis action cannot be undone!", 
            new string[] {"Yes", "No"}, 
            new System.Action<int>(i => { 
                // Index 0 is the first button, Yes.
                if(i == 0) {
                    System.IO.File.Delete(file);
                    Start();
                }
            })
        );
    }

    public void Load(string file)
    {
        MenuSceneLogic.CurrentInstance.LoadGame(file);
    }
}
