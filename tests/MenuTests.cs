/*
 * Checks the menu level through Harness: the settings toggles and how they persist across a
 * restart with the same data folder, the picture grid with its best-score stars, the piece-count
 * slider, the style sliders and their preview mesh, and the saved-games list with its delete
 * dialog. Input goes in through Program.Set or Harness.Call on named objects, and results are read
 * back from GameSettings, PlayerPrefs, UI components and object positions.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The menu level: settings, music, picture grid, piece count, style preview, saved games.</summary>
public class MenuTests
{
	[Fact]
	public void TogglesStoreTheOppositeOfTheBoxAndPersist()
	{
		string data = Harness.NewData();
		Harness.Start(data, 0);
		AudioSource music = Harness.Named("Music").GetComponent<AudioSource>();
		// An unticked box means the setting is on: music is playing and not muted.
		Assert.False(Harness.Named("MusicToggle").GetComponent<UIToggle>().value);
		Assert.NotNull(music.clip);
		Assert.True(music.isPlaying);
		Assert.False(music.mute);

		// Ticking a box turns its setting off: the music pref becomes 0 and the source mutes,
		// Raised hides SideSlider, and Tilt clears enableTilt.
		Program.Set(Harness.Named("MusicToggle"), "1");
		Program.Set(Harness.Named("RaisedToggle"), "1");
		Program.Set(Harness.Named("TiltToggle"), "1");
		Assert.Equal(0, PlayerPrefs.GetInt("music"));
		Assert.True(music.mute);
		Assert.False(Harness.Named("SideSlider").activeSelf);
		Assert.False(GameSettings.enableTilt);

		// After a restart the ticked state is restored from the stored prefs, while SoundToggle,
		// never touched, stays unticked.
		Harness.Start(data, 0);
		Assert.True(Harness.Named("MusicToggle").GetComponent<UIToggle>().value);
		Assert.False(Harness.Named("SoundToggle").GetComponent<UIToggle>().value);
		Assert.True(Harness.Named("Music").GetComponent<AudioSource>().mute);
	}

	[Fact]
	public void PictureGridShowsAPanelPerSceneWithStarsAndSelectingSwapsTheMenus()
	{
		string data = Harness.NewData();
		// A stored best of 150 for picture 1 is expected to show its second star but not its
		// third.
		File.WriteAllText(Path.Combine(data, "prefs.txt"), "best1=150\n");
		Harness.Start(data, 0);

		ControlImageSelectorPanel[] panels = Object.FindObjectsOfType<ControlImageSelectorPanel>();
		Assert.Equal(3, panels.Length);
		UITexture portrait = panels[1].ImageTexture;
		// Picture 1's thumbnail is shown in a 75x128 box while its texture is 151 wide.
		Assert.Equal(75, portrait.width);
		Assert.Equal(128, portrait.height);
		Assert.Equal(151, portrait.mainTexture.width);
		Assert.True(panels[1].Star2.gameObject.activeSelf);
		Assert.False(panels[1].Star3.gameObject.activeSelf);
		Assert.False(panels[0].Star1.gameObject.activeSelf);

		// Panel #2 selects scene id 1; the 40 frames let the selector menu move away and the setup
		// menu reach the origin.
		Harness.Call("ImageSelectorPanel#2", "Select");
		Harness.Frames(40);
		Assert.Equal(1, GameSettings.selectedID);
		Assert.Equal(1000, GameSettings.selectedTexture.width);
		Assert.Equal(new Vector3(0, 8, 0), Harness.Named("SelectorMenu").transform.position);
		Assert.Equal(Vector3.zero, Harness.Named("SetupMenu").transform.position);
		Assert.True(Harness.Named("PreviewPivot").activeSelf);
	}

	[Fact]
	public void PieceCountFollowsThePicturesAspect()
	{
		Harness.Start(Harness.NewData(), 0);
		Harness.Call("ImageSelectorPanel#1", "Select");
		Program.Set(Harness.Named("PieceSlider"), "0.5");
		// At half slider picture 0 gets 15 pieces across and 135 in all, so 9 down, which shows
		// two count stars.
		Assert.Equal("135 Pieces", Harness.Named("PieceCountLabel").GetComponent<UILabel>().text);
		Assert.Equal(15, GameSettings.pieceWidth);
		Assert.True(Harness.Named("CountStar2").activeSelf);
		Assert.False(Harness.Named("CountStar3").activeSelf);

		Harness.Call("ImageSelectorPanel#2", "Select");
		Program.Set(Harness.Named("PieceSlider"), "1");
		// Full slider on picture 1 gives 21x35, 735 pieces, and the third count star.
		Assert.Equal(21, GameSettings.pieceWidth);
		Assert.Equal(35, GameSettings.pieceHeight);
		Assert.True(Harness.Named("CountStar3").activeSelf);
	}

	[Fact]
	public void StyleSlidersRebuildThePreviewWriteTheSettingsAndTurnIt()
	{
		Harness.Start(Harness.NewData(), 0);
		// The same mesh object is expected to be rebuilt in place, so its vertex count before the
		// change is kept for comparison.
		Mesh mesh = Harness.Named("PiecePreview").GetComponent<MeshFilter>().mesh;
		int smooth = mesh.vertices.Length;
		// CurveSlider at 1 gives rotation 1.2; TabsSlider at 0 selects tab style 0, whose preview
		// has fewer vertices but still has side-wall triangles.
		Program.Set(Harness.Named("CurveSlider"), "1");
		Program.Set(Harness.Named("TabsSlider"), "0");
		Assert.Equal(1.2f, GameSettings.rotation, 4);
		Assert.Equal(0, GameSettings.tabStyle);
		Assert.True(mesh.vertices.Length < smooth);
		Assert.NotEmpty(mesh.GetTriangles(1));

		UISlider side = Harness.Named("SideSlider").GetComponent<UISlider>();
		// Marked as changing before the value is set; after 30 frames side material 3 is chosen
		// and the preview pivot has turned to between 65 and 70.1 degrees.
		side.isChanging = true;
		side.value = 1;
		Harness.Frames(30);
		Assert.Equal(3, GameSettings.sideMat);
		Assert.InRange(Harness.Named("PreviewPivot").transform.localEulerAngles.y, 65, 70.1f);
	}

	[Fact]
	public void SavedGamesListSkipsBadNamesAndDeletesOnYes()
	{
		string data = Harness.NewData();
		// One file name that the list accepts and one that it skips; the contents are only four
		// zero bytes.
		File.WriteAllBytes(Path.Combine(data, "puzzle-24-05-06-07-08-09-1-48.ljs"), new byte[4]);
		File.WriteAllBytes(Path.Combine(data, "badname.ljs"), new byte[4]);
		Harness.Start(data, 0);
		Harness.Frames(1);

		ControlLoadGamePanel panel = Assert.Single(Object.FindObjectsOfType<ControlLoadGamePanel>());
		// The label text is built from fields of the file name, as the expected string shows.
		Assert.Equal("48 pieces\n06 May 07:08", panel.Label.text);
		Assert.Equal(151, panel.ImageTexture.mainTexture.width);
		// Saved games alone don't show Continue; no autosave exists here.
		Assert.False(Harness.Named("ContinueButton").activeSelf);

		Harness.Call("LoadGamePanel", "Delete");
		// Choice 1 keeps the file; choice 0 deletes it, removes its panel and closes the dialog.
		Harness.Call("LDialog", "Choose", 1);
		Assert.True(File.Exists(Path.Combine(data, "puzzle-24-05-06-07-08-09-1-48.ljs")));
		Harness.Call("LoadGamePanel", "Delete");
		Harness.Call("LDialog", "Choose", 0);
		Assert.False(File.Exists(Path.Combine(data, "puzzle-24-05-06-07-08-09-1-48.ljs")));
		Assert.Empty(Object.FindObjectsOfType<ControlLoadGamePanel>());
		Assert.Empty(Object.FindObjectsOfType<LDialog>());
	}
}
