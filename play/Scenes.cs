/*
 * Builds each level in code by creating objects, adding components and assigning their fields
 * directly. Register maps level indices to builder methods, and level 0 gets either the menu or
 * the classic menu. Obj, Add, Quad, MakeCamera, Slider and Knob create the pieces; SideMaterials
 * and Common supply what several levels share. Events are wired through EventDelegate by method
 * name. Objects passed to Engine.MakePrefab become templates that other components hold in fields
 * and clone at run time.
 */
using System;
using UnityEngine;

/// <summary>
/// Builds each level in code as its scene file would: objects named after the fields they fill,
/// fields set, events wired, prefabs kept out of the running scene.
/// </summary>
public static class Scenes
{
	public static void Register(bool classicMenu)
	{
		// The cast gives the conditional a delegate type, since two bare method groups have none.
		Engine.RegisterLevel(0, classicMenu ? (Action)BuildClassicMenu : BuildMenu);
		Engine.RegisterLevel(1, BuildGame);
		Engine.RegisterLevel(2, BuildTools);
	}

	/// <summary>
	/// The parent is set before localPosition, so the position is relative to the parent; with no
	/// parent, it is the world position.
	/// </summary>
	static GameObject Obj(string name, Vector3 position, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = position;
		return go;
	}

	static T Add<T>(string name, Vector3 position, GameObject parent = null) where T : Component, new()
	{
		return Obj(name, position, parent).AddComponent<T>();
	}

	static Camera MakeCamera(string name, Vector3 position, bool orthographic, string tag)
	{
		Camera cam = Add<Camera>(name, position);
		cam.orthographic = orthographic;
		// Every camera gets this size, but it only matters for cameras set to orthographic.
		cam.orthographicSize = 3.84f;
		cam.gameObject.tag = tag;
		return cam;
	}

	/// <summary>
	/// Each call makes new materials in the order Wood, Card, Gold, Black, so no two users share a
	/// Material object.
	/// </summary>
	static Material[] SideMaterials()
	{
		return new[] { new Material { name = "Wood" }, new Material { name = "Card" }, new Material { name = "Gold" }, new Material { name = "Black" } };
	}

	/// <summary>
	/// Makes a clickable quad: a mesh filter, a renderer with its own material named after the
	/// object, and a 1x1x0.1 box collider. T is added after these, so they already exist when it is
	/// added.
	/// </summary>
	static T Quad<T>(string name, Vector3 position, GameObject parent = null) where T : Component, new()
	{
		GameObject go = Obj(name, position, parent);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
		go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.1f);
		return go.AddComponent<T>();
	}

	static UISlider Slider(string name, float value, float y, GameObject parent)
	{
		// Sliders sit at local x 2 under the parent, so callers choose only the height.
		UISlider slider = Add<UISlider>(name, new Vector3(2, y, 0), parent);
		slider.value = value;
		return slider;
	}

	/// <summary>
	/// The menu, game and classic-menu levels call this; the tools level does not.
	/// </summary>
	static void Common()
	{
		Obj("GameFeatures", Vector3.zero).AddComponent<GameFeatures>();
		Obj("GoogleAnalytics", Vector3.zero).AddComponent<GoogleAnalytics>();
	}

	static void BuildMenu()
	{
		Common();
		MakeCamera("MainCamera", new Vector3(0, 0, -10), true, "MainCamera");
		GameObject music = Obj("Music", Vector3.zero);
		music.tag = "Music";
		music.AddComponent<AudioSource>();

		// The setup menu starts 8 units below and slides up to the origin in half a second. The
		// selector slides up to y 8. Both tweens stay disabled until something enables them.
		GameObject setup = Obj("SetupMenu", new Vector3(0, -8, 0));
		TweenPosition setupTween = setup.AddComponent<TweenPosition>();
		setupTween.from = new Vector3(0, -8, 0);
		setupTween.to = Vector3.zero;
		setupTween.duration = 0.5f;
		setupTween.enabled = false;
		GameObject selector = Obj("SelectorMenu", Vector3.zero);
		TweenPosition selectorTween = selector.AddComponent<TweenPosition>();
		selectorTween.to = new Vector3(0, 8, 0);
		selectorTween.duration = 0.5f;
		selectorTween.enabled = false;

		MenuSceneLogic logic = Add<MenuSceneLogic>("MenuLogic", Vector3.zero);
		// Each field takes an array, so each toggle is wrapped in a one-element array.
		logic.Music = new[] { Add<UIToggle>("MusicToggle", new Vector3(-3, 3, 0), selector) };
		logic.SoundEffects = new[] { Add<UIToggle>("SoundToggle", new Vector3(-3, 2.5f, 0), selector) };
		logic.RaisedPieces = new[] { Add<UIToggle>("RaisedToggle", new Vector3(-3, 2, 0), selector) };
		logic.PieceTilting = new[] { Add<UIToggle>("TiltToggle", new Vector3(-3, 1.5f, 0), selector) };

		// Picture grid and its panel prefab.
		GameObject panel = Obj("ImageSelectorPanel", Vector3.zero);
		ControlImageSelectorPanel panelLogic = panel.AddComponent<ControlImageSelectorPanel>();
		panelLogic.ImageTexture = Add<UITexture>("Thumbnail", Vector3.zero, panel);
		panelLogic.Star1 = Add<UISprite>("Star1", new Vector3(-0.4f, -0.7f, 0), panel);
		panelLogic.Star2 = Add<UISprite>("Star2", new Vector3(0, -0.7f, 0), panel);
		panelLogic.Star3 = Add<UISprite>("Star3", new Vector3(0.4f, -0.7f, 0), panel);
		// The stars are hidden before the panel becomes a prefab, so every clone starts with them
		// hidden.
		foreach (UISprite star in new[] { panelLogic.Star1, panelLogic.Star2, panelLogic.Star3 }) star.gameObject.SetActive(false);
		Engine.MakePrefab(panel);
		GameObject grid = Obj("ImageSelector", Vector3.zero, selector);
		ControlImageSelector imageSelector = grid.AddComponent<ControlImageSelector>();
		imageSelector.ImageSelectorPanelPrefab = panel;
		imageSelector.Table = grid.AddComponent<UITable>();
		imageSelector.Table.enabled = false;
		imageSelector.SelectorMenu = selectorTween;
		imageSelector.SetupMenu = setupTween;

		// Piece count.
		PieceCountSelector counter = Add<PieceCountSelector>("PieceCounter", Vector3.zero, setup);
		counter.Slider = Slider("PieceSlider", 0, 3, setup);
		// The handler is found by its name, "OnSliderChanged", so renaming that method breaks this
		// link without a compile error.
		counter.Slider.onChange.Add(new EventDelegate(counter, "OnSliderChanged"));
		counter.PieceCountLabel = Add<UILabel>("PieceCountLabel", new Vector3(0, 3, 0), setup);
		counter.Star1 = Add<UISprite>("CountStar1", new Vector3(-1, 3.5f, 0), setup);
		counter.Star2 = Add<UISprite>("CountStar2", new Vector3(0, 3.5f, 0), setup);
		counter.Star3 = Add<UISprite>("CountStar3", new Vector3(1, 3.5f, 0), setup);

		// Piece style preview: the side slider flips it to show the edge.
		GameObject pivot = Obj("PreviewPivot", new Vector3(-2, 0, 0), setup);
		Preview3dPieceCreator preview = Quad<Preview3dPieceCreator>("PiecePreview", Vector3.zero, pivot);
		preview.sideMats = SideMaterials();
		// Slider values are shares from 0 to 1. pieceCurve is divided by 1.2, displacement by 0.2
		// and tab style by 6, matching the 0 to 1.2 and 0 to 0.2 ranges JigsawGrid takes. For
		// example, tab style 3 gives 0.5.
		preview.rotationSlider = Slider("CurveSlider", PreGameSetup.pieceCurve / 1.2f, 2, setup);
		preview.displacementSlider = Slider("DisplacementSlider", PreGameSetup.pieceDisplacement / 0.2f, 1.5f, setup);
		preview.tabsSlider = Slider("TabsSlider", PreGameSetup.pieceTabStyle / 6f, 1, setup);
		preview.sideMatSlider = Slider("SideSlider", 0.3f, 0.5f, setup);
		PiecePreviewFlipOnSlide flip = pivot.AddComponent<PiecePreviewFlipOnSlide>();
		flip.slider = preview.sideMatSlider;
		// The pivot turns toward 70 degrees about y, so the edge of the piece faces the camera.
		flip.targetRotation = new Vector3(0, 70, 0);
		logic.EdgeStyleSlider = preview.sideMatSlider.gameObject;
		logic.PiecePreview = preview.renderer;
		// The shadow follows the preview at an offset of (0.1, -0.1, 0.2). The quad added after it
		// on the pivot shows or hides it.
		LocalFollowTransform shadow = Add<LocalFollowTransform>("PreviewShadow", Vector3.zero, setup);
		shadow.GlobalTarget = preview.transform;
		shadow.Multiplier = 1;
		shadow.Offset = new Vector3(0.1f, -0.1f, 0.2f);
		Quad<VisibilityBasedToggle>("PreviewVisibility", Vector3.zero, pivot).ObjectToToggle = shadow.gameObject;
		TweenBasedToggle showPreview = setup.AddComponent<TweenBasedToggle>();
		showPreview.Tweener = setupTween;
		showPreview.ObjectToToggle = pivot;
		// When the setup slide finishes, CheckTweener runs, by name, and shows or hides the
		// preview pivot according to the tween.
		setupTween.onFinished.Add(new EventDelegate(showPreview, "CheckTweener"));
		GameObject previewCamera = Obj("PreviewCamera", new Vector3(-2, 0, -5), setup);
		// This camera renders into a texture, so Program.Screen never uses it to find screen
		// points.
		previewCamera.AddComponent<Camera>().targetTexture = new RenderTexture(256, 256, 24);
		previewCamera.AddComponent<RenderTargetTweaker>();

		// Saved games.
		GameObject loadPanel = Obj("LoadGamePanel", Vector3.zero);
		ControlLoadGamePanel loadLogic = loadPanel.AddComponent<ControlLoadGamePanel>();
		loadLogic.ImageTexture = Add<UITexture>("Thumbnail", Vector3.zero, loadPanel);
		loadLogic.Label = Add<UILabel>("Label", new Vector3(1, 0, 0), loadPanel);
		Engine.MakePrefab(loadPanel);
		LoadMenuPopulator loadMenu = Add<LoadMenuPopulator>("LoadMenu", new Vector3(4, 0, 0), selector);
		loadMenu.Prefab = loadPanel;
		// The scroll view sits on the LoadMenu object itself, not on a child.
		loadMenu.ScrollArea = Add<UIScrollView>("LoadScroll", Vector3.zero, loadMenu.gameObject);
		Add<LoadLatestAutosaveButton>("ContinueButton", new Vector3(0, -3, 0), selector);

		// The title spins in and pulses.
		GameObject title = Obj("Title", new Vector3(0, 3.3f, 0), selector);
		RotationTween spin = title.AddComponent<RotationTween>();
		spin.startRotation = new Vector3(0, 0, -90);
		// A linear curve from 0 to 1 drives the spin from -90 degrees about z.
		spin.tweenTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		spin.destroyTime = 1.5f;
		// The title scale goes from 0.8 to 1.1 at the halfway point and settles at 1.
		title.AddComponent<ScaleTween>().localScale = new AnimationCurve(new Keyframe(0, 0.8f), new Keyframe(0.5f, 1.1f), new Keyframe(1, 1));
		Add<StartGameButton>("StartButton", new Vector3(0, -3, 0), setup);
	}

	static void BuildGame()
	{
		Common();
		// The board camera uses perspective, so CameraMovement zooms it through field of view. The
		// GUI camera and every GUI object sit around x 1000, away from the board at the origin.
		Camera main = MakeCamera("MainCamera", new Vector3(0, 0, -10), false, "MainCamera");
		CameraMovement zoom = main.gameObject.AddComponent<CameraMovement>();
		Camera gui = MakeCamera("GUICamera", new Vector3(1000, 0, -10), true, "Untagged");

		GameObject table = Obj("Table", Vector3.zero);
		table.layer = 8;
		BoxCollider tableBox = table.AddComponent<BoxCollider>();
		// A center of 0.5 and depth of 1 make the box span z 0 to 1, so its front face lies at the
		// board plane.
		tableBox.center = new Vector3(0, 0, 0.5f);
		tableBox.size = new Vector3(200, 200, 1);

		// The tray updates before the game so that a press on it is claimed first.
		GameObject trayStrip = Obj("PieceTray", new Vector3(1000, -3.2f, 0));
		trayStrip.layer = 10;
		// The tray strip is 10.24 by 1.28 units at y -3.2 in the GUI area.
		trayStrip.AddComponent<BoxCollider>().size = new Vector3(10.24f, 1.28f, 0.1f);
		PieceTray tray = trayStrip.AddComponent<PieceTray>();
		tray.GUICamera = gui;

		Camera live = MakeCamera("LiveCamera", new Vector3(-1000, 0, -10), false, "Untagged");
		// The live camera sits at x -1000 and renders into a 1024x1024 texture, which is later
		// handed to the game as LiveTexture.
		live.targetTexture = new RenderTexture(1024, 1024, 24);
		// The set removes duplicate names, so each live object is created once; pictures with no
		// live entry give empty names, which are skipped. Reading LiveDefinitions loads
		// scenes.yaml the first time, so building this level needs that file.
		foreach (string name in new System.Collections.Generic.HashSet<string>(JigsawLoader.LiveDefinitions))
			if (name != string.Empty) Obj(name, Vector3.zero, live.gameObject);

		GameObject win = Obj("WinMenu", new Vector3(1000, -10, 0));
		GameObject thanks = Obj("ThanksScreen", new Vector3(1000, 0, 0));
		thanks.SetActive(false);
		GameObject snap = Engine.MakePrefab(Obj("SnapEffect", Vector3.zero));
		// Each snap effect shrinks from full size to nothing in 0.3 seconds.
		snap.AddComponent<ScaleTween>().localScale = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.3f, 0));

		JigsawPieceCreator game = Add<JigsawPieceCreator>("Game", Vector3.zero);
		// The frame sits slightly behind the board plane, at z 0.05.
		game.Frame = Add<FrameScale>("Frame", new Vector3(0, 0, 0.05f));
		game.SnapEffect = snap.transform;
		game.WinMenu = win.transform;
		// The win menu starts at y -10 and is given (1000, 0, 0) as its final position.
		game.WinMenuFinalPosition = new Vector3(1000, 0, 0);
		game.ThanksScreen = thanks;
		game.LiveCamera = live;
		game.LiveQuad = Obj("LiveQuad", new Vector3(-1000, 0, 0)).AddComponent<MeshRenderer>();
		game.LiveTexture = live.targetTexture;
		game.ConnectSound = Add<AudioSource>("ConnectSound", Vector3.zero);
		game.cameraMovement = zoom;
		game.materials = new[] { new Material { name = "Picture" } };
		game.sideMats = SideMaterials();
		game.GUICamera = gui;
		game.pieceTray = tray;
		// Writes into indices 0 to 2 of Stars, so that array must already hold three slots. The
		// stars sit at x -1, 0 and 1 and start hidden.
		for (int i = 0; i < 3; i++)
		{
			game.Stars[i] = Add<StarShow>("WinStar" + (i + 1), new Vector3(-1 + i, 0, 0), win);
			game.Stars[i].gameObject.SetActive(false);
		}
	}

	static void BuildTools()
	{
		MakeCamera("MainCamera", new Vector3(0, 0, -10), true, "MainCamera");
		Add<TestCrypt>("Tools", Vector3.zero);
		GameObject impulse = Obj("Impulse", Vector3.zero);
		// The rigidbody is added before TestImpulse so that it already exists when TestImpulse is
		// added.
		impulse.AddComponent<Rigidbody2D>();
		impulse.AddComponent<TestImpulse>().impulse = new Vector2(1, 0);
	}

	static void BuildClassicMenu()
	{
		Common();
		// This menu uses a perspective camera, unlike the other menu.
		MakeCamera("MainCamera", new Vector3(0, 0, -10), false, "MainCamera");
		SingleMenuLogic logic = Add<SingleMenuLogic>("MenuLogic", Vector3.zero);
		logic.GameTitle = Obj("GameTitle", new Vector3(0, 4, 0)).transform;
		logic.GameTitleInactivePos = new Vector3(0, 8, 0);
		logic.PlayMenu = Obj("PlayMenu", Vector3.zero).transform;
		logic.SelectImage = Obj("SelectImage", new Vector3(0, 3, 0)).transform;
		logic.GameSettingsSlate = Obj("GameSettingsSlate", Vector3.zero).transform;
		logic.PieceStyle = Obj("PieceStyle", Vector3.zero).transform;

		SelectorThumb play = Quad<SelectorThumb>("PlayButton", new Vector3(0, 1, 0), logic.PlayMenu.gameObject);
		play.menuLogic = logic;
		play.nextMenu = logic.SelectImage;
		LoadGameButton load = Quad<LoadGameButton>("LoadButton", new Vector3(0, -1, 0), logic.PlayMenu.gameObject);
		load.MenuLogic = logic;
		// The load button and the menu logic hold references to each other.
		logic.LoadCallback = load;

		// The thumbnail quad becomes a template that SceneSelector clones for each picture, with a
		// background root placed 0.5 behind.
		GameObject thumb = Engine.MakePrefab(Quad<SelectorThumb>("Thumb", Vector3.zero).gameObject);
		SceneSelector scenes = Add<SceneSelector>("SceneSelector", Vector3.zero, logic.SelectImage.gameObject);
		scenes.QuadPrefab = thumb.transform;
		scenes.menuLogic = logic;
		scenes.nextMenu = logic.PieceStyle;
		scenes.BackgroundRoot = Obj("ThumbBackground", new Vector3(0, 0, 0.5f), logic.SelectImage.gameObject).transform;

		GameObject render = Obj("PieceStyleRender", new Vector3(0, 1.5f, 0));
		logic.PieceStyleRenderContainer = render;
		SinglePieceCreator creator = Quad<SinglePieceCreator>("PieceCreator", Vector3.zero, render);
		creator.sideMats = SideMaterials();
		logic.PieceCreator = creator;
		// Each knob starts at the share of its range that the current setting gives, using the
		// same divisors as the other menu.
		creator.rotationSlider = Knob("CurveSlider", 0, 1.2f, PreGameSetup.pieceCurve / 1.2f, -0.5f, logic.PieceStyle);
		creator.displacementSlider = Knob("DisplacementSlider", 0, 0.2f, PreGameSetup.pieceDisplacement / 0.2f, -1.2f, logic.PieceStyle);
		creator.tabsSlider = Knob("TabsSlider", 0, 6, PreGameSetup.pieceTabStyle / 6f, -1.9f, logic.PieceStyle);
		creator.sideMatSlider = Knob("SideSlider", 0, 1, 0.3f, -2.6f, logic.PieceStyle);
	}

	/// <summary>
	/// Builds a track at height y under the parent and a knob on it at local x -2 + 4 * percent.
	/// For example, percent 0.25 gives x -1. trackStart and trackEnd match the -2 and 2 used for
	/// placement, so Program.Set can turn a value back into a track position.
	/// </summary>
	static SliderButton Knob(string name, float min, float max, float percent, float y, Transform parent)
	{
		GameObject track = Obj(name + "Track", new Vector3(0, y, 0), parent.gameObject);
		SliderButton knob = Quad<SliderButton>(name, new Vector3(-2 + 4 * percent, 0, 0), track);
		knob.transform.localScale = new Vector3(0.4f, 0.4f, 1);
		knob.min = min;
		knob.max = max;
		knob.trackStart = -2;
		knob.trackEnd = 2;
		return knob;
	}
}
