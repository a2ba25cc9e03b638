/*
 * Drives the game through the Harness and Program helpers and checks the classic menu flow, the
 * title and preview animations, and the small tweakable, tween, dictionary and pre-game setup
 * helpers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The classic menu, the animation helpers and the small libraries.</summary>
public class ClassicAndHelperTests
{
	[Fact]
	public void ClassicMenuPicksAThumbStylesThePieceAndContinuesTheAutosave()
	{
		string data = Harness.NewData();
		Harness.NewGame(data, 2, 2, 2);
		// This piece is pulled out before the menu starts, and the final assertion expects exactly
		// one top piece on layer 0 after the load.
		Harness.PullOut(Harness.TopPieces()[0], 512, 384);

		Harness.Start(data, 0, classic: true);
		Harness.Frames(60);
		Assert.Equal(3, Object.FindObjectsOfType<SelectorThumb>().Count(t => t.name == "Thumb"));
		Program.Drag(0, 0, 0, 0);
		Vector3 play = Harness.Screen(Harness.Named("PlayButton").transform);
		Program.Drag(play.x, play.y, play.x, play.y);
		Harness.Frames(60);
		Vector3 thumb = Harness.Screen(Harness.Named("Thumb#2").transform);
		Program.Drag(thumb.x, thumb.y, thumb.x, thumb.y);
		Harness.Frames(60);
		Assert.Equal(1, GameSettings.selectedID);
		Assert.True(Harness.Named("PieceStyleRender").activeSelf);

		Program.Set(Harness.Named("TabsSlider"), "0");
		Program.Set(Harness.Named("CurveSlider"), "0.3");
		Assert.Equal(0, GameSettings.tabStyle);
		// The third argument sets how many decimal places are compared, so both values are rounded
		// to one place first.
		Assert.Equal(0.3f, GameSettings.rotation, 1);
		Assert.NotEmpty(Harness.Named("PieceCreator").GetComponent<MeshFilter>().mesh.GetTriangles(0));

		Harness.Frames(60);
		Vector3 load = Harness.Screen(Harness.Named("LoadButton").transform);
		Harness.Named("PieceStyle").transform.position = new Vector3(0, -10, 0);
		Program.Drag(load.x, load.y, load.x, load.y);
		Harness.Frames(2);
		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal(2, GameSettings.selectedID);
		Assert.Equal(1, Harness.TopPieces().Count(p => p.gameObject.layer == 0));
	}

	[Fact]
	public void AnimationHelpersDoWhatTheirCodeSays()
	{
		Harness.Start(Harness.NewData(), 0);
		Transform title = Harness.Named("Title").transform;
		Assert.NotEqual(0, title.localEulerAngles.z, 0);
		Harness.Frames(100);
		// After 100 frames the tilt must be gone to one decimal place, and the tween component
		// must have been removed.
		Assert.Equal(0, title.localEulerAngles.z, 1);
		Assert.Null(title.GetComponent<RotationTween>());
		Assert.Equal(Vector3.one, title.localScale);
		Assert.Equal(0.728f, Harness.Named("PreviewCamera").GetComponent<Camera>().aspect);

		Harness.Call("ImageSelectorPanel#1", "Select");
		Harness.Frames(40);
		Assert.True(Harness.Named("PreviewShadow").activeSelf);
		Assert.Equal(Harness.Named("PiecePreview").transform.position + new Vector3(0.1f, -0.1f, 0.2f), Harness.Named("PreviewShadow").transform.position);
		Harness.Call("ImageSelectorPanel#1", "Select");
		Harness.Frames(40);
		Assert.False(Harness.Named("PreviewPivot").activeSelf);

		Harness.Start(Harness.NewData(), 2);
		Harness.Frames(59);
		Assert.Equal(1f, Harness.Named("Impulse").GetComponent<Rigidbody2D>().velocity.x, 1);
	}

	[Fact]
	public void TweakablesTweensDictAndPreGameSetup()
	{
		var tweakables = new GameObject("t").AddComponent<LJTweakables>();
		tweakables.definitions = new[] { new LJTweakableDef { name = "n", currentValue = "3" }, new LJTweakableDef { name = "b", currentValue = "yes" } };
		Assert.Equal(3, tweakables.getInt("n"));
		Assert.True(tweakables.getBool("b"));
		Assert.Equal("", tweakables.getString("missing"));

		var tween = new TinyTween.FloatTween();
		tween.Start(0, 10, 2, TinyTween.ScaleFuncs.Linear);
		tween.Update(1);
		// This is linear from 0 to 10 over 2, so after 1 unit of time it is 0 + 10 × 1/2 = 5.
		Assert.Equal(5, tween.CurrentValue);
		var vector = new TinyTween.Vector3Tween();
		vector.Start(Vector3.zero, Vector3.one, 1, TinyTween.ScaleFuncs.Linear);
		vector.Update(0.25f);
		// After a quarter of a duration of 1, each component is 0.25.
		Assert.Equal(Vector3.one * 0.25f, vector.CurrentValue);

		var dict = new LibTessDotNet.Dict<string>((a, b) => string.CompareOrdinal(a, b) <= 0);
		dict.Insert("m");
		dict.Insert("c");
		LibTessDotNet.Dict<string>.Node x = dict.Insert("x");
		Assert.Equal("c", dict.Min().Key);
		// Find lands on the first key at or after the probe, so "d" gives "m". Once "x" is
		// removed, nothing follows "y", and the node found has a null key.
		Assert.Equal("m", dict.Find("d").Key);
		dict.Remove(x);
		Assert.Null(dict.Find("y").Key);

		PreGameSetup.pieceTabStyle = 2;
		PreGameSetup.sceneId = "3";
		PreGameSetup.Clear();
		// Clear sets pieceTabStyle to 6 and sceneId to null, whatever their earlier values were.
		Assert.Equal(6, PreGameSetup.pieceTabStyle);
		Assert.Null(PreGameSetup.sceneId);
	}
}
