using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The pictures listed in StreamingAssets/scenes.yaml as sceneN sections with width, height and,
/// for a live picture, live (the name of its "Live" object).
/// </summary>
public static class JigsawLoader
{
	static Vector2[] dimensions;
	static string[] liveDefinitions;

	public static Vector2[] SceneDimensions
	{
		get
		{
			Load();
			return dimensions;
		}
	}

	public static string[] LiveDefinitions
	{
		get
		{
			Load();
			return liveDefinitions;
		}
	}

	static void Load()
	{
		if (dimensions != null)
		{
			return;
		}

		SimpleYaml yaml = new SimpleYaml(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "scenes.yaml")));
		List<Vector2> dims = new List<Vector2>();
		List<string> lives = new List<string>();
		string width;
		while (yaml.values.TryGetValue("scene" + dims.Count + ".width", out width))
		{
			string prefix = "scene" + dims.Count + ".";
			string live;
			lives.Add(yaml.values.TryGetValue(prefix + "live", out live) ? live : string.Empty);
			dims.Add(new Vector2(float.Parse(width), float.Parse(yaml.values[prefix + "height"])));
		}
		liveDefinitions = lives.ToArray();
		dimensions = dims.ToArray();
	}
}
