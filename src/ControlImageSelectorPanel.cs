/*
 * One thumbnail tile in the image picker. Setup records the owning selector and scene id, starts
 * loading the thumbnail, fits the texture to 128 pixels on its longer side and lights stars from
 * the saved best score. Select passes the id back to the selector.
 */
using UnityEngine;
using System.Collections;

public class ControlImageSelectorPanel : MonoBehaviour
{
	public UISprite Star1, Star2, Star3;
	public UITexture ImageTexture;

	ControlImageSelector selector;
	int sceneId;

	public	void	Setup(ControlImageSelector parentSelector, int ThumbnailId, float aspect)
	{
		selector = parentSelector;

		sceneId = ThumbnailId;
		StartCoroutine(LoadThumbnail(ThumbnailId));

		// Above 1 the image is taller than wide: aspect 1.5 gives width round(128/1.5) = 85 and
		// height 128.
		if(aspect > 1)
		{
			ImageTexture.width = Mathf.RoundToInt(128/aspect);
			ImageTexture.height = 128;		
		}
		else
		{
			ImageTexture.width = 128;
			ImageTexture.height = Mathf.RoundToInt(128*aspect);
		}


		string key = "best" + sceneId;
		int bestScore = 0;
		if(PlayerPrefs.HasKey(key))
		{
			bestScore = PlayerPrefs.GetInt(key);
		}

		// Stars are only ever switched on here; a best score of 150 lights the first two, and the
		// rest stay as the prefab left them.
		if(bestScore > 0)
		{
			Star1.gameObject.SetActive(true);
		}

		if(bestScore > 100)
		{
			Star2.gameObject.SetActive(true);
		}

		if(bestScore > 300)
		{
			Star3.gameObject.SetActive(true);
		}
	}

	public	void	Select()
	{
		selector.Selected(sceneId);
	}

	IEnumerator LoadThumbnail(int id)
	{
		string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "thumbs/" + id.ToString() + ".jpg");
		if(filePath.Contains("://"))
		{
			WWW www = new WWW(filePath);
			yield return www;
			ImageTexture.mainTexture = www.texture;
		}
		else
		{
			byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
			Texture2D newTex = new Texture2D(256, 256);
		    newTex.LoadImage(imageBytes);
		    imageBytes = null;
		    ImageTexture.mainTexture = newTex;
		}
	}
}
