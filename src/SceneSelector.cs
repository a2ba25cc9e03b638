/*
 * At start, builds a grid of thumbnail quads under this transform, one per scene up to maxImages.
 * Every quad is sized from the first scene's aspect ratio and is given its scene index and the
 * menu links it needs when clicked.
 */
using UnityEngine;

public class SceneSelector : MonoBehaviour {
	public Transform QuadPrefab;
	public Transform nextMenu;
	public SingleMenuLogic menuLogic;
	public Transform BackgroundRoot;

	public float width = 1.1f;
	public float height = 1.6f;
	public float spacing = 0.2f;
	public int thumbnailsPerRow = 4;
	public int maxImages = 16;

	void Start() {
		SetupThumbs();
	}
 	
	public void SetupThumbs() {
		int count = JigsawLoader.SceneDimensions.Length;
		int rows = Mathf.CeilToInt (count / (float)thumbnailsPerRow);
		float bgScale = 1;
		if (GameFeatures.instance != null && GameFeatures.instance.MenuVerticalCentering)
			bgScale = (float)rows / 5 + 0.05f;

		// The width keeps the first scene's aspect at the fixed height: a scene with x 4 and y 3
		// at height 1.6 gives width 1.6 / 0.75 ≈ 2.13.
		width = height / (JigsawLoader.SceneDimensions[0].y / JigsawLoader.SceneDimensions[0].x);
		BackgroundRoot.localScale = new Vector3 ((width*5+spacing*6)/6.5f, bgScale, 1);
		float centerPos = -(width * thumbnailsPerRow + spacing * (thumbnailsPerRow - 1)) / 2;

		Debug.Log ("We have " + count + " scenes");
		for (int i = 0; i < count; i++) {
						if (i >= maxImages)
								break;
						Transform selectorObj = (Transform)Instantiate (QuadPrefab);
						var quadScale = new Vector3 (width, height, 1);
						selectorObj.parent = transform;
						selectorObj.localScale = quadScale;
						// Index i goes to column i % thumbnailsPerRow and row i / thumbnailsPerRow
						// (integer division), with rows growing downward; with 4 per row, i = 5
						// sits in column 1 of row 1.
						selectorObj.localPosition = new Vector3 (centerPos + width / 2 + (i % thumbnailsPerRow) * (width + spacing), -(height / 2) - Mathf.Floor (i / thumbnailsPerRow) * (height + spacing), 0);

						SelectorThumb st = selectorObj.GetComponent<SelectorThumb> ();
						st.LoadImage (i);
						st.menuLogic = menuLogic;
						st.nextMenu = nextMenu;
				}
		
	}
}
