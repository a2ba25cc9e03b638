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
		JigsawPieceCreator game = Harness.NewGame(Harness.NewData(), 0, 5, 3);

		Assert.Equal(1, Application.loadedLevel);
		JigsawPieceGO[] pieces = Harness.TopPieces();
		Assert.Equal(15, pieces.Length);
		Assert.All(pieces, p => Assert.Equal(PieceTray.TRAY_LAYER, p.gameObject.layer));
		foreach (JigsawPieceGO piece in pieces)
		{
			Mesh mesh = piece.GetComponent<MeshFilter>().mesh;
			Assert.NotEmpty(mesh.GetTriangles(0));
			Assert.NotEmpty(mesh.GetTriangles(1));
			Assert.NotNull(piece.GetComponent<BoxCollider>());
		}
		JigsawPlugLogic[] plugs = Object.FindObjectsOfType<JigsawPlugLogic>();
		// 5x3 pieces have 4*3 + 5*2 inner edges, each with a plug on both sides.
		Assert.Equal(2 * 22, plugs.Length);
		Assert.All(plugs, p => Assert.Same(p, p.matchingPlug.matchingPlug));
	}

	[Fact]
	public void FlatPiecesWhenThe3dPrefIsOffAndALivePictureShowsOnlyItsLiveObject()
	{
		string data = Harness.NewData();
		File.WriteAllText(Path.Combine(data, "prefs.txt"), "3d=0\n");
		Harness.NewGame(data, 2, 2, 2);

		Assert.All(Harness.TopPieces(), p => Assert.Empty(p.GetComponent<MeshFilter>().mesh.GetTriangles(1)));
		Assert.True(Harness.Named("LiveCamera").activeSelf);
		Assert.True(Harness.Named("LiveSnow").activeInHierarchy);
	}

	[Fact]
	public void PiecesDraggedFromTheTrayJoinAndAreAutosaved()
	{
		string data = Harness.NewData();
		Harness.NewGame(data, 0, 2, 2);
		PlayerPrefs.SetInt("sound", 1);
		JigsawPlugLogic plug = Object.FindObjectsOfType<JigsawPlugLogic>()[0];
		JigsawPieceGO a = plug.GetComponentInParent(), b = plug.matchingPlug.GetComponentInParent();
		Harness.PullOut(a, 150, 384);
		Harness.PullOut(b, 870, 384);
		Assert.Equal(0, a.gameObject.layer);
		Harness.Join(plug);

		Assert.Equal(3, Harness.TopPieces().Length);
		Assert.True(a.transform.parent == b.transform || b.transform.parent == a.transform);
		Assert.Equal(6, Object.FindObjectsOfType<JigsawPlugLogic>().Length);
		Assert.True(Harness.Named("ConnectSound").GetComponent<AudioSource>().isPlaying);
		Assert.True(File.Exists(Path.Combine(data, "autosave.ljs")));
	}
}

static class PlugExtensions
{
	public static JigsawPieceGO GetComponentInParent(this JigsawPlugLogic plug) { return plug.transform.parent.GetComponent<JigsawPieceGO>(); }
}
