using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a level the way play/ does: its own scene builders, frames and pointer input.
/// </summary>
static class Harness
{
	public static readonly string Assets = FindAssets();

	static string FindAssets()
	{
		string dir = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(dir, "StreamingAssets"))) dir = Path.GetDirectoryName(dir);
		return Path.Combine(dir, "StreamingAssets");
	}

	public static string NewData()
	{
		string dir = Path.Combine(Path.GetTempPath(), "jigsaw-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Loads a level afresh, as a new run of play/ with this data folder.</summary>
	public static void Start(string data, int level, bool classic = false)
	{
		Engine.Reset();
		Application.persistentDataPath = data;
		Application.streamingAssetsPath = Assets;
		GameSettings.jigsawSeed = 0;
		GameSettings.partLoaded = null;
		GameSettings.selectedImageDimensions = Vector2.zero;
		GameSettings.liveDefinition = "";
		GameSettings.tabStyle = 6;
		UnityEngine.Random.InitState(7);
		Scenes.Register(classic);
		Engine.LoadLevelNow(level);
		Frames(1);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Frame();
	}

	public static GameObject Named(string name) { return Program.Named(name); }

	public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	public static void Call(string name, string method, object arg = null)
	{
		Engine.SendMessage(Named(name), method, arg);
		Frames(1);
	}

	public static void Drag(Vector3 from, Vector3 to) { Program.Drag(from.x, from.y, to.x, to.y); }

	public static Vector3 Screen(Transform t) { return Program.Screen(t.position); }

	/// <summary>Picks picture `scene` in the menu and starts a width x height puzzle.</summary>
	public static JigsawPieceCreator NewGame(string data, int scene, int width, int height)
	{
		Start(data, 0);
		Call("ImageSelectorPanel#" + (scene + 1), "Select");
		GameSettings.pieceWidth = width;
		GameSettings.pieceHeight = height;
		Call("MenuLogic", "StartGame");
		Frames(1);
		return Find<JigsawPieceCreator>();
	}

	public static JigsawPieceGO[] TopPieces()
	{
		return Find<JigsawPieceCreator>().GetComponentsInChildren<JigsawPieceGO>().Where(p => p.transform.parent.GetComponent<JigsawPieceCreator>() != null).ToArray();
	}

	/// <summary>Drags a piece out of the tray to a screen point on the board.</summary>
	public static void PullOut(JigsawPieceGO piece, float x, float y)
	{
		Drag(Screen(piece.transform), new Vector3(x, y, 0));
		Frames(60);
	}

	/// <summary>Drags the group holding plug so that it meets its matching plug.</summary>
	public static void Join(JigsawPlugLogic plug)
	{
		Transform root = plug.transform.parent;
		Vector3 from = Screen(root);
		Drag(from, from + Screen(plug.matchingPlug.transform) - Screen(plug.transform));
		Frames(60);
	}
}
