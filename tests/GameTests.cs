/*
 * Drives the game level end to end through Harness: each test starts from an empty data folder,
 * picks a picture and a grid size in the menu, then checks the built pieces, plug pairing,
 * dragging and joining, autosave, continuing from the menu, board panning and zoom, and the win
 * sequence. Harness.TopPieces returns only pieces that sit directly under the JigsawPieceCreator,
 * so a joined group counts once. Tests run one at a time because they share static state such as
 * GameSettings, PlayerPrefs and the loaded level.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game level: building the puzzle, playing it, autosave, continue and win.</summary>
public class GameTests
{
	[Fact]
	public void StartGameBuildsThePuzzleWithEveryPlugPairedAndEveryPieceMeshed()
	{
		// Picture 0 cut 5x3; NewGame goes through the menu, so the loaded level has to have
		// changed to 1.
		JigsawPieceCreator game = Harness.NewGame(Harness.NewData(), 0, 5, 3);

		Assert.Equal(1, Application.loadedLevel);
		JigsawPieceGO[] pieces = Harness.TopPieces();
		// Fifteen top-level pieces means no piece starts joined, and each of them starts on the
		// tray layer.
		Assert.Equal(15, pieces.Length);
		Assert.All(pieces, p => Assert.Equal(PieceTray.TRAY_LAYER, p.gameObject.layer));
		foreach (JigsawPieceGO piece in pieces)
		{
			Mesh mesh = piece.GetComponent<MeshFilter>().mesh;
			// Both submeshes carry triangles with the default settings; submesh 1 is the one that
			// empties when the 3d pref is off.
			Assert.NotEmpty(mesh.GetTriangles(0));
			Assert.NotEmpty(mesh.GetTriangles(1));
			Assert.NotNull(piece.GetComponent<BoxCollider>());
		}
		JigsawPlugLogic[] plugs = Object.FindObjectsOfType<JigsawPlugLogic>();
		// 5x3 pieces have 4*3 + 5*2 inner edges, each with a plug on both sides.
		Assert.Equal(2 * 22, plugs.Length);
		// Pairing is symmetric: a plug's match points back to that same plug.
		Assert.All(plugs, p => Assert.Same(p, p.matchingPlug.matchingPlug));
	}

	[Fact]
	public void FlatPiecesWhenThe3dPrefIsOffAndALivePictureShowsOnlyItsLiveObject()
	{
		string data = Harness.NewData();
		// Written before Start, so the level reads it as a stored preference.
		File.WriteAllText(Path.Combine(data, "prefs.txt"), "3d=0\n");
		Harness.NewGame(data, 2, 2, 2);

		Assert.All(Harness.TopPieces(), p => Assert.Empty(p.GetComponent<MeshFilter>().mesh.GetTriangles(1)));
		// Picture 2 is a live picture, so its camera and snow objects are expected to be active.
		Assert.True(Harness.Named("LiveCamera").activeSelf);
		Assert.True(Harness.Named("LiveSnow").activeInHierarchy);
	}

	[Fact]
	public void PiecesDraggedFromTheTrayJoinAndAreAutosaved()
	{
		string data = Harness.NewData();
		Harness.NewGame(data, 0, 2, 2);
		// Sound has to be on for ConnectSound to be playing after the join.
		PlayerPrefs.SetInt("sound", 1);
		JigsawPlugLogic plug = Object.FindObjectsOfType<JigsawPlugLogic>()[0];
		// The two pieces on either side of one inner edge.
		JigsawPieceGO a = plug.GetComponentInParent(), b = plug.matchingPlug.GetComponentInParent();
		Harness.PullOut(a, 150, 384);
		Harness.PullOut(b, 870, 384);
		// Leaving the tray puts a piece on layer 0.
		Assert.Equal(0, a.gameObject.layer);
		// A plug turned 200 degrees from its match does not join, even on top of it.
		Vector3 pulledOut = a.transform.position;
		a.transform.rotation = Quaternion.Euler(0, 0, 200);
		// Shifts a by the gap between the two plugs so they coincide, leaving only the angle
		// between them.
		a.transform.position += plug.matchingPlug.transform.position - plug.transform.position;
		Assert.False(plug.AttemptJoin());
		// Restored so that the real join below drags from the pulled-out spot.
		a.transform.rotation = Quaternion.identity;
		a.transform.position = pulledOut;
		Harness.Join(plug);

		// Four pieces with one pair joined leave three top-level groups.
		Assert.Equal(3, Harness.TopPieces().Length);
		Assert.True(a.transform.parent == b.transform || b.transform.parent == a.transform);
		// A 2x2 grid has 4 inner edges and so 8 plugs; the joined edge's two are gone, leaving 6.
		Assert.Equal(6, Object.FindObjectsOfType<JigsawPlugLogic>().Length);
		Assert.True(Harness.Named("ConnectSound").GetComponent<AudioSource>().isPlaying);
		Assert.True(File.Exists(Path.Combine(data, "autosave.ljs")));
	}
}

/// <summary>
/// Finds the piece that a plug belongs to, which is the plug's direct parent transform.
/// </summary>
static class PlugExtensions
{
	public static JigsawPieceGO GetComponentInParent(this JigsawPlugLogic plug) { return plug.transform.parent.GetComponent<JigsawPieceGO>(); }
}

public class SaveAndWinTests
{
	[Fact]
	public void ContinueRestoresTheAutosavedCutGroupsAndTray()
	{
		string data = Harness.NewData();
		// Picture 1 cut 2x3; the seed is read after the build so that it can be compared with the
		// seed of the continued game.
		Harness.NewGame(data, 1, 2, 3);
		uint seed = GameSettings.jigsawSeed;
		JigsawPlugLogic plug = Object.FindObjectsOfType<JigsawPlugLogic>()[0];
		JigsawPieceGO a = plug.GetComponentInParent(), b = plug.matchingPlug.GetComponentInParent();
		Harness.PullOut(a, 200, 384);
		Harness.PullOut(b, 820, 384);
		Harness.Join(plug);
		// The autosave is written at each drop, so the join is in the one after it.
		Harness.PullOut(Harness.TopPieces().First(p => p.gameObject.layer == PieceTray.TRAY_LAYER), 512, 384);
		// Taken after the last drop, so it should match what the latest autosave holds.
		string before = Layout();

		// Restarting the menu with the same data folder, like a fresh run, should offer Continue
		// because an autosave exists.
		Harness.Start(data, 0);
		Assert.True(Harness.Named("ContinueButton").activeSelf);
		Harness.Call("ContinueButton", "Load");
		// A few frames let the game level build from the autosave.
		Harness.Frames(3);

		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal(seed, GameSettings.jigsawSeed);
		Assert.Equal(before, Layout());
	}

	/// <summary>
	/// Serialises the board in a stable form: top groups sorted by id, each either marked tray or
	/// given its board position rounded to tenths (x=1.23 gives 12), then the ids of pieces nested
	/// under it, then every plug id in ascending order.
	/// </summary>
	static string Layout()
	{
		return string.Join(";", Harness.TopPieces().OrderBy(p => p.id).Select(p => p.id + (p.gameObject.layer == PieceTray.TRAY_LAYER ? " tray" : " board "
			+ Mathf.RoundToInt(p.transform.position.x * 10) + "," + Mathf.RoundToInt(p.transform.position.y * 10))
			+ "[" + string.Join(",", p.GetComponentsInChildren<JigsawPieceGO>().Where(c => c != p).Select(c => c.id)) + "]"))
			+ " plugs " + string.Join(",", Object.FindObjectsOfType<JigsawPlugLogic>().Select(p => p.id).OrderBy(i => i));
	}

	[Fact]
	public void TheLastJoinWinsDeletesTheAutosaveAndStoresTheBestScore()
	{
		string data = Harness.NewData();
		// A 2x1 puzzle has a single inner edge, so one join finishes it.
		Harness.NewGame(data, 0, 2, 1);
		// Turned on before the win; the test then expects ThanksScreen to be shown.
		Harness.Find<GameFeatures>().ContactForm = true;
		JigsawPlugLogic plug = Object.FindObjectsOfType<JigsawPlugLogic>()[0];
		Harness.PullOut(plug.GetComponentInParent(), 200, 384);
		Harness.PullOut(plug.matchingPlug.GetComponentInParent(), 820, 384);
		// The autosave exists after the drops, so its absence later comes from the win.
		Assert.True(File.Exists(Path.Combine(data, "autosave.ljs")));
		Harness.Join(plug);
		// 150 frames give the win sequence time to move the menu and scale the stars.
		Harness.Frames(150);

		Assert.False(File.Exists(Path.Combine(data, "autosave.ljs")));
		// The stored best for picture 0 is expected to be 2, the piece count of this puzzle.
		Assert.Equal(2, PlayerPrefs.GetInt("best0"));
		Assert.Equal(new Vector3(1000, 0, 0), Harness.Named("WinMenu").transform.position);
		Assert.True(Harness.Named("ThanksScreen").activeSelf);
		// A two-piece win shows only the first star, at full scale.
		Assert.True(Harness.Named("WinStar1").activeSelf);
		Assert.Equal(Vector3.one, Harness.Named("WinStar1").transform.localScale);
		Assert.False(Harness.Named("WinStar2").activeSelf);
	}
}

public class BoardTests
{
	[Fact]
	public void DraggingEmptyTablePansZoomIsBoundedAndAPieceDropsBackIntoTheTray()
	{
		Harness.NewGame(Harness.NewData(), 0, 2, 2);
		Camera main = Camera.main;
		// The drag starts on empty table, so the camera moves instead of a piece; a drag left and
		// down on screen is expected to raise the camera's x and y.
		Harness.Drag(new Vector3(512, 700, 0), new Vector3(400, 650, 0));
		Assert.True(main.transform.position.x > 0.3f && main.transform.position.y > 0.1f);

		float max = main.GetComponent<CameraMovement>().MaxFOV;
		// A large scroll in one frame clamps the field of view at MinFOV, and a large opposite
		// scroll clamps it at MaxFOV.
		Input.scrollWheel = 100;
		Harness.Frames(1);
		Assert.Equal(main.GetComponent<CameraMovement>().MinFOV, main.fieldOfView);
		Input.scrollWheel = -100;
		Harness.Frames(1);
		Assert.Equal(max, main.fieldOfView);

		JigsawPieceGO piece = Harness.TopPieces()[0];
		Harness.PullOut(piece, 512, 500);
		Assert.Equal(0, piece.gameObject.layer);
		// Dropped at y=60, near the bottom of the screen, the piece goes back to the tray layer
		// and is shrunk below scale 1.
		Harness.Drag(Harness.Screen(piece.transform), new Vector3(300, 60, 0));
		Assert.Equal(PieceTray.TRAY_LAYER, piece.gameObject.layer);
		Assert.True(piece.transform.localScale.x < 1);
	}
}
