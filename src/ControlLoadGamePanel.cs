/*
 * One entry in the load menu, built from a save file's name alone. The name without its
 * four-character extension is split on dashes into nine fields: save time, scene id and piece
 * count. These fill the label and choose the thumbnail, and Delete and Select hand the full path
 * back to the LoadMenuPopulator that made the panel.
 */
using UnityEngine;
using System.Collections;

public class ControlLoadGamePanel : MonoBehaviour
{
	public UITexture ImageTexture;
	public UILabel Label;

	string filename;
	System.DateTime date;
	int SceneId;
	int NumPieces;
	LoadMenuPopulator populator;

	public	void	Setup(LoadMenuPopulator populator, string filename)
	{
		this.populator = populator;
		this.filename = filename;

		System.IO.FileInfo info = new System.IO.FileInfo(filename);
		string[] parts = info.Name.Substring(0, info.Name.Length - 4).Split('-');
		// Any other field count, such as a name with no dashes, removes this panel; Destroy is
		// deferred, so the return is what stops the parsing.
		if(parts.Length != 9)
		{
			Debug.Log("Invalid save file!");
			Object.Destroy(gameObject);
			return;
		}

		// parts[0] is skipped; parts[1] is a year offset from 2000, followed by month, day, hour,
		// minute and second. A non-numeric field makes int.Parse throw before the label is
		// written.
		date = new System.DateTime(
			2000 + int.Parse(parts[1]),
			int.Parse(parts[2]),
			int.Parse(parts[3]),
			int.Parse(parts[4]),
			int.Parse(parts[5]),
			int.Parse(parts[6]));
		SceneId = int.Parse(parts[7]);
		NumPieces = int.Parse(parts[8]);

		StartCoroutine(LoadThumbnail(SceneId));

		Label.text = NumPieces + " pieces\n" + date.ToString("dd MMM HH:mm");
	}

	public	void	Delete()
	{
		populator.PromptDelete(filename);
	}

	public	void	Select()
	{
		populator.Load(filename);
	}

	IEnumerator LoadThumbnail(int id)
	{
		Debug.Log("Loading thumbnail: " + id);

		string thumbPath = System.IO.Path.Combine(Application.streamingAssetsPath, "thumbs/" + id.ToString() + ".jpg");
		// Same two ways of reading as the picker tile: a direct file read, or WWW when the path is
		// a URL.
		if(!thumbPath.Contains("://"))
		{
			byte[] data = System.IO.File.ReadAllBytes(thumbPath);
			Texture2D tex = new Texture2D(256, 256);
			tex.LoadImage(data);
			data = null;
			ImageTexture.mainTexture = tex;
			yield break;
		}

		WWW request = new WWW(thumbPath);
		yield return request;
		ImageTexture.mainTexture = request.texture;
	}
}
