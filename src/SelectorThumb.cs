/*
 * Loads a numbered thumbnail from streaming assets onto this object's material. When clicked, it
 * tells the menu logic which image was picked and switches to the next menu.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class SelectorThumb : MonoBehaviour {
	public SingleMenuLogic menuLogic;
	public Transform nextMenu;
	private int id;
    public void LoadImage(int id)
    {
        this.id = id;
        StartCoroutine(__LoadImage(id));
    }


    IEnumerator __LoadImage(int id)
    {
        string filePath = Path.Combine(Application.streamingAssetsPath, "thumbs/" + id + ".jpg");
        // A path containing a URL scheme is fetched through WWW, and the texture is assigned after
        // the download yields; a plain path is read directly from disk.
        if (filePath.Contains("://"))
        {
            WWW www = new WWW(filePath);
            yield return www;
            renderer.material.mainTexture = www.texture;
        }
        else
        {

            byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
            Texture2D newTex = new Texture2D(256, 256);
            newTex.LoadImage(imageBytes);
            imageBytes = null;
            renderer.material.mainTexture = newTex;

        }
    }

	void OnMouseUpAsButton () {
		menuLogic.SelectGameImage (id);
		menuLogic.CurrentMenu = nextMenu;
	}
}
