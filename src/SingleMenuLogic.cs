/*
 * Runs a main menu whose panels slide between an on-screen position and a parking spot below the
 * view, with CurrentMenu choosing each frame which panel comes on screen. Start records each
 * panel's scene position with x zeroed and then parks them all, so panels must be placed where
 * they should appear. Selecting an image loads the full picture into GameSettings in a coroutine,
 * then updates the piece preview and notifies the load button.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

public class SingleMenuLogic : MonoBehaviour {
	public Transform GameTitle;
	public Vector3 GameTitleInactivePos;
	private Vector3 GameTitleActivePos;

	public GameObject PieceStyleRenderContainer;
	public SinglePieceCreator PieceCreator;

	public Transform PlayMenu;
	private Vector3 PlayMenuActivePos;
	
	public Transform SelectImage;
	private Vector3 SelectImageActivePos;

	public Transform GameSettingsSlate;
	private Vector3 GameSettingsActivePos;

	public Transform PieceStyle;
	private Vector3 PieceStyleActivePos;

	public Transform CurrentMenu;
	
	public LoadGameButton LoadCallback;
	
	/// <summary>
	/// The single parking position shared by every panel that is not current.
	/// </summary>
	private Vector3 InactivePos = new Vector3(0,-10,0);

    void Awake()
    {
        // this function is to track screens in the game, if you have GoogleAnalytics on the scene ...
        if (GoogleAnalytics.instance)
            GoogleAnalytics.instance.LogScreen("Main Menu");
    }

	void Start () {
		CurrentMenu = PlayMenu;
		PlayMenuActivePos = PlayMenu.position;
		SelectImageActivePos = SelectImage.position;
		GameSettingsActivePos = GameSettingsSlate.position;
		if (PieceStyle != null) {
						PieceStyleActivePos = PieceStyle.position;
				}
		// The x of each active position is forced to zero, so only the height and depth from the
		// scene are kept.
		PlayMenuActivePos.x = 0;
		SelectImageActivePos.x = 0;
		GameSettingsActivePos.x = 0;
		if (PieceStyle != null) {
						PieceStyleActivePos.x = 0;
				}
		PlayMenu.position = InactivePos;
		SelectImage.position = InactivePos;
		GameSettingsSlate.position = InactivePos;
		if (PieceStyle != null) {
			PieceStyle.position = InactivePos;
		}
		if(GameTitle != null)
			GameTitleActivePos = GameTitle.position;
		AdLogic.ShowInterstitial();
	}
	// Update is called once per frame
	void Update () {
		if (GameTitle != null)
		{
			// The title slides away only while the image list is shown and it holds more than 20
			// scenes.
			if (CurrentMenu == SelectImage && JigsawLoader.SceneDimensions.Length > 20)
				GameTitle.position = Vector3.Lerp(GameTitle.position, GameTitleInactivePos, 0.18f);
			else
				GameTitle.position = Vector3.Lerp(GameTitle.position, GameTitleActivePos, 0.18f);
		}
		if (PieceStyle != null) {
			// The piece-style preview container is active only while the piece-style panel is
			// current; the activeSelf checks avoid calling SetActive every frame.
			if(PieceStyleRenderContainer.activeSelf && CurrentMenu != PieceStyle){
				PieceStyleRenderContainer.SetActive(false);
			} else if(!PieceStyleRenderContainer.activeSelf && CurrentMenu == PieceStyle){
				PieceStyleRenderContainer.SetActive(true);
			}
		}
		var selectImageTarget = SelectImageActivePos;
		if(GameFeatures.instance != null && GameFeatures.instance.MenuVerticalCentering && JigsawLoader.SceneDimensions != null)
		{
			// With vertical centering, fewer rows lower the image panel more: 12 scenes give 3
			// rows and an offset of (6 - 3) × -1.25 = -3.75.
			int rows = Mathf.CeilToInt(JigsawLoader.SceneDimensions.Length / 5.0f);
			selectImageTarget = SelectImageActivePos + new Vector3(0,-1.25f,0) * (6-rows);
		}
		// Each panel moves 14% of its remaining distance per frame, so it eases in rather than
		// arriving at a fixed time.
		PlayMenu.transform.position = Vector3.Lerp (PlayMenu.transform.position, CurrentMenu == PlayMenu ? PlayMenuActivePos : InactivePos, 0.14f);
		SelectImage.transform.position = Vector3.Lerp (SelectImage.transform.position, CurrentMenu == SelectImage ? selectImageTarget : InactivePos, 0.14f);
		GameSettingsSlate.transform.position = Vector3.Lerp (GameSettingsSlate.transform.position, CurrentMenu == GameSettingsSlate ? GameSettingsActivePos : InactivePos, 0.14f);
		if (PieceStyle != null) {
						PieceStyle.transform.position = Vector3.Lerp (PieceStyle.transform.position, CurrentMenu == PieceStyle ? PieceStyleActivePos : InactivePos, 0.14f);
				}
	}

	public void SelectGameImage(int id){
		StartCoroutine(__LoadPreviewImage (id));
	}

	private IEnumerator __LoadPreviewImage(int id){
		// Index, dimensions and live definition are stored before the image is read, so they are
		// already set while a fetched image is still loading.
		GameSettings.selectedID = id;
		GameSettings.selectedImageDimensions = JigsawLoader.SceneDimensions[id];
		GameSettings.liveDefinition = JigsawLoader.LiveDefinitions[id];
        string filePath = Path.Combine(Application.streamingAssetsPath, "images/" + id + ".jpg");
        if (filePath.Contains("://"))
        {
            WWW www = new WWW(filePath);
            yield return www;
            GameSettings.selectedTexture = www.texture;
        }
        else
        {

            byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
            Texture2D newTex = new Texture2D(1024, 1024);
            newTex.LoadImage(imageBytes);
            imageBytes = null;

            GameSettings.selectedTexture = newTex;

        }
		// Runs after either branch, once the texture exists.
		GameSettings.selectedTexture.anisoLevel = 3;
		if(PieceCreator != null)
			PieceCreator.SetPreviewImage (GameSettings.selectedTexture);
		if(LoadCallback) {
			LoadCallback.ReadyToContinueLoading();
		}
	}
}
