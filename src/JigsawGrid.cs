using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A corner shared by up to four pieces.
/// </summary>
public class JigsawCorner
{
	public float x, y;

	public JigsawCorner(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public Vector2 toVector2()
	{
		return new Vector2(x, y);
	}
}

/// <summary>
/// The straight line between two corners: lerp(0) is the start corner and lerp(1) the end corner.
/// </summary>
public class JigsawSide
{
	JigsawCorner from, to;

	public JigsawSide(JigsawCorner from, JigsawCorner to)
	{
		this.from = from;
		this.to = to;
	}

	public Vector2 lerp(float t)
	{
		return from.toVector2() + (to.toVector2() - from.toVector2()) * t;
	}
}

/// <summary>
/// A knob drawn around a head centre: lerp(0) and lerp(1) are the ends of its base on the side, and
/// the curve sweeps round the far side of the head in between. Every ray from the head centre meets
/// it once, so it never crosses itself.
/// </summary>
public class JigsawPlug
{
	Vector2 head;
	float startAngle, sweep, baseRadius, headRadius;

	public JigsawPlug(Vector2 start, Vector2 end, int outSign, float neck, float headRadius)
	{
		Vector2 along = end - start;
		Vector2 normal = new Vector2(-along.y, along.x) / along.magnitude * outSign;
		head = (start + end) / 2 + normal * (headRadius + neck);
		this.headRadius = headRadius;
		baseRadius = (start - head).magnitude;
		startAngle = Mathf.Atan2(start.y - head.y, start.x - head.x);
		float endAngle = Mathf.Atan2(end.y - head.y, end.x - head.x);
		// The short way between the base ends passes the base; the knob takes the long way round.
		float shortWay = endAngle - startAngle;
		while (shortWay > Mathf.PI) shortWay -= 2 * Mathf.PI;
		while (shortWay <= -Mathf.PI) shortWay += 2 * Mathf.PI;
		sweep = shortWay - 2 * Mathf.PI * Math.Sign(shortWay);
	}

	public Vector2 lerp(float t)
	{
		float angle = startAngle + sweep * t;
		// The radius holds the head's size round the top and widens to the base only near the ends.
		float radius = headRadius + (baseRadius - headRadius) * Mathf.Pow(Mathf.Abs(2 * t - 1), 6);
		return head + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
	}
}

/// <summary>
/// An edge shared by two neighbouring pieces. Border edges have no plug.
/// </summary>
public class JigsawEdge
{
	public JigsawSide side;
	public JigsawPlug plug;
	public float plugStart, plugEnd;

	public JigsawEdge(JigsawCorner from, JigsawCorner to)
	{
		side = new JigsawSide(from, to);
	}
}

public class JigsawPiece
{
	public JigsawCorner topLeft, topRight, bottomLeft, bottomRight;
	public JigsawEdge top, bottom, left, right;
}

/// <summary>
/// Cuts [0,xScale] x [0,yScale] into width x height pieces, listed row by row from the bottom left.
/// Horizontal edges run right to left and vertical edges top to bottom. rotation (0 to 1.2) sizes the
/// knob heads and displacement (0 to 0.2) moves inner corners by up to that share of a piece. The
/// seed alone decides the random choices, so the same arguments give the same grid.
/// </summary>
public class JigsawGrid
{
	public List<JigsawPiece> pieces = new List<JigsawPiece>();

	public JigsawGrid(int width, int height, float xScale, float yScale, float rotation, float displacement, uint seed)
	{
		System.Random random = new System.Random((int)seed);
		float cellX = xScale / width;
		float cellY = yScale / height;
		float cell = Mathf.Min(cellX, cellY);

		JigsawCorner[,] corners = new JigsawCorner[width + 1, height + 1];
		for (int j = 0; j <= height; j++)
		{
			for (int i = 0; i <= width; i++)
			{
				float x = i * cellX;
				float y = j * cellY;
				if (i > 0 && i < width && j > 0 && j < height)
				{
					x += (float)(random.NextDouble() * 2 - 1) * displacement * cellX;
					y += (float)(random.NextDouble() * 2 - 1) * displacement * cellY;
				}
				corners[i, j] = new JigsawCorner(x, y);
			}
		}

		// A knob stays within 0.24 of the smaller cell side from its edge, so two knobs facing each
		// other across the narrowest piece never meet.
		float headRadius = cell * (0.06f + 0.04f * Mathf.Clamp(rotation, 0, 1.2f) / 1.2f);
		float neck = cell * 0.04f;
		float baseHalf = cell * 0.08f;

		JigsawEdge[,] horizontal = new JigsawEdge[width, height + 1];
		JigsawEdge[,] vertical = new JigsawEdge[width + 1, height];
		for (int j = 0; j <= height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				horizontal[i, j] = MakeEdge(corners[i + 1, j], corners[i, j], j > 0 && j < height, random, neck, headRadius, baseHalf);
			}
		}
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i <= width; i++)
			{
				vertical[i, j] = MakeEdge(corners[i, j + 1], corners[i, j], i > 0 && i < width, random, neck, headRadius, baseHalf);
			}
		}

		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				JigsawPiece piece = new JigsawPiece();
				piece.bottomLeft = corners[i, j];
				piece.bottomRight = corners[i + 1, j];
				piece.topLeft = corners[i, j + 1];
				piece.topRight = corners[i + 1, j + 1];
				piece.bottom = horizontal[i, j];
				piece.top = horizontal[i, j + 1];
				piece.left = vertical[i, j];
				piece.right = vertical[i + 1, j];
				pieces.Add(piece);
			}
		}
	}

	static JigsawEdge MakeEdge(JigsawCorner from, JigsawCorner to, bool inner, System.Random random, float neck, float headRadius, float baseHalf)
	{
		JigsawEdge edge = new JigsawEdge(from, to);
		if (!inner)
		{
			return edge;
		}

		float length = (edge.side.lerp(1) - edge.side.lerp(0)).magnitude;
		edge.plugStart = 0.5f - baseHalf / length;
		edge.plugEnd = 0.5f + baseHalf / length;
		edge.plug = new JigsawPlug(edge.side.lerp(edge.plugStart), edge.side.lerp(edge.plugEnd), random.Next(2) == 0 ? 1 : -1, neck, headRadius);
		return edge;
	}
}
