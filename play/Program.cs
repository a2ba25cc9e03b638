/*
 * Sets up a level from the command-line arguments, then drives it from standard input. Main picks
 * the mode and folders, registers the scene builders, loads the level and runs one frame. It then
 * reads one command per line, echoes it and hands its words to Run. The input helpers change a
 * field on Input, a toggle or a slider, and then step the engine by calling Engine.Frame, so every
 * change is seen by at least one frame. A failing command only prints its message; the loop ends
 * on quit, at end of input or when the application asks to quit, and preferences are saved after
 * that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: builds the asked-for level, then reads commands from standard input, one a line, and
/// runs the frames they call for. See README.md for the commands.
/// </summary>
public static class Program
{
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public static int Main(string[] args)
	{
		string mode = "menu";
		for (int i = 0; i < args.Length; i++)
		{
			// Each flag takes the next argument as its value, and any other word replaces the
			// mode, so the last mode given wins.
			if (args[i] == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
			else if (args[i] == "--assets") Application.streamingAssetsPath = Path.GetFullPath(args[++i]);
			else mode = args[i];
		}
		// "classic" maps to the same index as "menu", 0; Register then chooses which builder level
		// 0 uses. For example, "game" gives 1 and an unknown word gives -1.
		int level = Array.IndexOf(new[] { "menu", "game", "tools" }, mode == "classic" ? "menu" : mode);
		if (level < 0)
		{
			Console.Error.WriteLine("usage: play [menu|classic|game|tools] [--data DIR] [--assets DIR]");
			return 2;
		}
		// The data folder is created before any level runs, because code that saves into it does
		// not create it.
		Directory.CreateDirectory(Application.persistentDataPath);
		Scenes.Register(mode == "classic");
		Engine.LoadLevelNow(level);
		// The first frame runs before any command is read, so objects created by the builder have
		// already stepped once.
		Engine.Frame();

		string line;
		// Reading stops when a command or the game requests quit, or when input ends.
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
		{
			// A # at the start of a word starts a comment; NAME#k is a name.
			string command = System.Text.RegularExpressions.Regex.Replace(line, @"(^|\s)#.*$", "").Trim();
			if (command.Length == 0) continue;
			Console.WriteLine("> " + command);
			try
			{
				// A command that is never empty always gives at least one word. A missing
				// argument, a bad number or an unknown name throws, and the catch below reports it
				// without stopping the loop.
				if (!Run(command.Split(' ', StringSplitOptions.RemoveEmptyEntries))) break;
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.Message);
			}
		}
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same way under every system locale.
	/// </summary>
	static float F(string s) { return float.Parse(s, Inv); }

	static void Frames(int n)
	{
		// Stops early if a frame requests quit, so a long "frames" count does not run past it.
		for (int i = 0; i < n && !Application.quitRequested; i++) Engine.Frame();
	}

	static void Mouse(float x, float y)
	{
		Input.mousePosition = new Vector3(x, y, 0);
		Frames(1);
	}

	static void Press(bool down)
	{
		Input.mouseHeld = down;
		Frames(1);
	}

	/// <summary>
	/// Each step takes one frame: a move, a press, twenty moves and a release, 23 in all. For
	/// example, a drag from (0,0) to (100,0) moves 5 units each frame.
	/// </summary>
	public static void Drag(float x1, float y1, float x2, float y2)
	{
		Mouse(x1, y1);
		Press(true);
		for (int i = 1; i <= 20; i++) Mouse(x1 + (x2 - x1) * i / 20, y1 + (y2 - y1) * i / 20);
		Press(false);
	}

	static bool Run(string[] a)
	{
		switch (a[0])
		{
			case "frames": Frames(int.Parse(a[1])); break;
			case "mouse": Mouse(F(a[1]), F(a[2])); break;
			case "press": Press(true); break;
			case "release": Press(false); break;
			case "click": Mouse(F(a[1]), F(a[2])); Press(true); Press(false); break;
			case "drag": Drag(F(a[1]), F(a[2]), F(a[3]), F(a[4])); break;
			case "scroll": Input.scrollWheel = F(a[1]); Frames(1); break;
			case "set": Set(Named(a[1]), a[2]); break;
			case "call":
				// An optional fourth word is passed as an int if it parses and as a string
				// otherwise, and null is passed if it is absent. For example, "call Game Foo 3"
				// passes 3 and "call Game Foo a" passes "a". A frame runs whether or not a
				// receiver was found.
				if (!Engine.SendMessage(Named(a[1]), a[2], a.Length > 3 ? (int.TryParse(a[3], out int n) ? (object)n : a[3]) : null))
					Console.WriteLine("no method " + a[2] + " on " + a[1]);
				Frames(1);
				break;
			case "show": Show(Named(a[1])); break;
			case "pieces": Pieces(); break;
			case "prefs": foreach (string p in PlayerPrefs.Dump()) Console.WriteLine(p); break;
			case "files":
				foreach (string f in Directory.GetFiles(Application.persistentDataPath).OrderBy(f => f))
					Console.WriteLine(Path.GetFileName(f) + " " + new FileInfo(f).Length + " bytes");
				break;
			case "level": Application.LoadLevel(int.Parse(a[1])); Frames(1); break;
			// Returning false is the only way Run ends the loop in Main.
			case "quit": return false;
			default: Console.WriteLine("unknown command"); break;
		}
		return true;
	}

	/// <summary>NAME, or NAME#k for the k-th object of that name (from 1), active or not.</summary>
	public static GameObject Named(string spec)
	{
		// For example, "Star#2" is the second live object named Star, and "Star" means "Star#1". A
		// non-number after # throws FormatException, and #0 acts as #1 because a negative Skip
		// skips nothing.
		string[] parts = spec.Split('#');
		int k = parts.Length > 1 ? int.Parse(parts[1]) : 1;
		GameObject go = Engine.Live().Where(o => o.name == parts[0]).Skip(k - 1).FirstOrDefault();
		if (go == null) throw new ArgumentException("no object " + spec);
		return go;
	}

	/// <summary>Moves a control to the value as a person would: a toggle is ticked, a slider dragged.</summary>
	public static void Set(GameObject go, string value)
	{
		// Components are tried in order: toggle, then UISlider, then SliderButton. The first one
		// found decides how the value is applied.
		UIToggle toggle = go.GetComponent<UIToggle>();
		if (toggle != null)
		{
			// Only "1" or "true" tick the toggle; any other value unticks it.
			toggle.value = value == "1" || value == "true";
			Frames(1);
			return;
		}
		UISlider slider = go.GetComponent<UISlider>();
		if (slider != null)
		{
			float from = slider.value, to = F(value);
			// isChanging stays set while the value moves in ten steps, one frame each, and one
			// more frame runs after it is cleared. For example, going from 0 to 1 passes 0.1, 0.2,
			// up to 1.
			slider.isChanging = true;
			for (int i = 1; i <= 10; i++)
			{
				slider.value = from + (to - from) * i / 10;
				Frames(1);
			}
			slider.isChanging = false;
			Frames(1);
			return;
		}
		SliderButton knob = go.GetComponent<SliderButton>();
		if (knob == null) throw new ArgumentException(go.name + " is no toggle or slider");
		// Turns the value into a point on the knob's track. For example, min 0, max 6 and value 3
		// give percent 0.5, which is local x 0 on a track from -2 to 2. That point is taken into
		// world space and then to the screen, and the drag starts at the knob's current screen
		// point.
		float percent = (F(value) - knob.min) / (knob.max - knob.min);
		Vector3 target = knob.transform.parent.TransformPoint(new Vector3(knob.trackStart + (knob.trackEnd - knob.trackStart) * percent, 0, 0));
		Vector3 a = Screen(knob.transform.position), b = Screen(target);
		Drag(a.x, a.y, b.x, b.y);
	}

	/// <summary>The screen point of a world point, through the first camera that sees it.</summary>
	public static Vector3 Screen(Vector3 world)
	{
		// Cameras that render into a texture are skipped, and the main camera is tried first.
		Camera[] cams = UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.targetTexture == null).OrderBy(c => c == Camera.main ? 0 : 1).ToArray();
		foreach (Camera cam in cams)
		{
			Vector3 s = cam.WorldToScreenPoint(world);
			if (s.z > 0 && s.x >= 0 && s.x <= UnityEngine.Screen.width && s.y >= 0 && s.y <= UnityEngine.Screen.height) return s;
		}
		// If no camera shows the point inside the screen, the first camera's projection is still
		// returned; with no cameras, zero is returned.
		return cams.Length > 0 ? cams[0].WorldToScreenPoint(world) : Vector3.zero;
	}

	/// <summary>
	/// P keeps up to three decimals and S rounds to whole pixels and drops z. For example,
	/// (1.23456, 0, 2) prints as "(1.235, 0, 2)".
	/// </summary>
	static string P(Vector3 v) { return string.Format(Inv, "({0:0.###}, {1:0.###}, {2:0.###})", v.x, v.y, v.z); }
	static string S(Vector3 v) { return string.Format(Inv, "({0:0}, {1:0})", v.x, v.y); }

	static void Show(GameObject go)
	{
		Transform t = go.transform;
		Console.WriteLine(string.Format("{0}: active {1} layer {2} tag {3} position {4} rotation {5} scale {6} screen {7}",
			go.name, go.activeInHierarchy, go.layer, go.tag, P(t.position), P(t.eulerAngles), P(t.localScale), S(Screen(t.position))));
		// Line breaks are shown as " | " so that each label stays on one output line.
		foreach (UILabel label in go.GetComponents<UILabel>()) Console.WriteLine("  label: " + label.text.Replace("\n", " | "));
		foreach (UIToggle toggle in go.GetComponents<UIToggle>()) Console.WriteLine("  toggle: " + toggle.value);
		foreach (UISlider slider in go.GetComponents<UISlider>()) Console.WriteLine("  slider: " + slider.value.ToString("0.###", Inv));
		foreach (SliderButton knob in go.GetComponents<SliderButton>()) Console.WriteLine(string.Format(Inv, "  slider: {0:0.###} value {1:0.###}", knob.currentPercent, knob.currentValue));
		foreach (UIWidget widget in go.GetComponents<UIWidget>()) Console.WriteLine("  size: " + widget.width + "x" + widget.height);
		foreach (UITexture tex in go.GetComponents<UITexture>()) if (tex.mainTexture != null) Console.WriteLine("  texture: " + tex.mainTexture.width + "x" + tex.mainTexture.height);
		foreach (AudioSource audio in go.GetComponents<AudioSource>())
			Console.WriteLine("  audio: clip " + (audio.clip != null) + " playing " + audio.isPlaying + " mute " + audio.mute + " delay " + audio.playDelay);
	}

	public static void Pieces()
	{
		JigsawPieceCreator game = UnityEngine.Object.FindObjectOfType<JigsawPieceCreator>();
		if (game == null) { Console.WriteLine("no puzzle in this level"); return; }
		// Only direct children of the puzzle object are listed. Each line gives the piece's own id
		// first, then the ids of any other pieces nested below it.
		foreach (Transform t in game.transform)
		{
			JigsawPieceGO piece = t.GetComponent<JigsawPieceGO>();
			if (piece == null) continue;
			string ids = string.Join(",", new[] { piece.id }.Concat(t.GetComponentsInChildren<JigsawPieceGO>().Where(p => p != piece).Select(p => p.id)));
			Console.WriteLine("piece " + ids + " " + (t.gameObject.layer == PieceTray.TRAY_LAYER ? "tray" : "board") + " position " + P(t.position) + " screen " + S(Screen(t.position)));
		}
		// Each plug's parent must carry a JigsawPieceGO. "-" is printed when the plug has no
		// matching plug.
		foreach (JigsawPlugLogic plug in UnityEngine.Object.FindObjectsOfType<JigsawPlugLogic>())
			Console.WriteLine("plug " + plug.id + " piece " + plug.transform.parent.GetComponent<JigsawPieceGO>().id + " position " + P(plug.transform.position)
				+ " screen " + S(Screen(plug.transform.position)) + " matches " + (plug.matchingPlug != null ? plug.matchingPlug.id.ToString() : "-"));
	}
}
