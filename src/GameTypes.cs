using System.Collections.Generic;
using UnityEngine;

public class Triangle
{
	public Vector2 p0, p1, p2;

	public Triangle(Vector2 p0, Vector2 p1, Vector2 p2)
	{
		this.p0 = p0;
		this.p1 = p1;
		this.p2 = p2;
	}
}

public enum ObjectLayer
{
	LAYER_BOTTOM_WORLD = 13,
}

public static class ListExtensions
{
	/// <summary>
	/// Fisher-Yates shuffle in place.
	/// </summary>
	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}
}

/// <summary>
/// Marks the frame around the board; JigsawPieceCreator sizes it.
/// </summary>
public class FrameScale : MonoBehaviour
{
}

public class GameFeatures : MonoBehaviour
{
	public static GameFeatures instance;

	public bool ContactForm;
	public bool MenuVerticalCentering;

	void Awake()
	{
		instance = this;
	}
}

/// <summary>
/// A win star that grows from nothing to its scale over GrowTime once it is shown.
/// </summary>
public class StarShow : MonoBehaviour
{
	public float AnimationTime;
	public float GrowTime = 0.5f;

	Vector3 fullScale;

	void Awake()
	{
		fullScale = transform.localScale;
	}

	void Update()
	{
		AnimationTime += Time.deltaTime;
		transform.localScale = fullScale * Mathf.Clamp01(AnimationTime / GrowTime);
	}
}

public static class Crypt
{
	static readonly byte[] key = { 0x4c, 0x6a, 0x93, 0x2e, 0xd1, 0x57, 0xb8, 0x05 };

	/// <summary>
	/// Adds a key byte and the position to each byte. Applying it twice does not give the input back.
	/// </summary>
	public static byte[] basicEncrypt(byte[] data)
	{
		byte[] output = new byte[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			output[i] = (byte)(data[i] + key[i % key.Length] + i);
		}
		return output;
	}
}
