/*
 * Checks the rules under the game: the JigsawGrid cut and how neighbouring pieces share corners
 * and edges, that each piece outline stays a simple polygon at the slider extremes, the order of a
 * side wall's vertices, dotted key names from SimpleYaml, and the file that level 2 writes from a
 * pack source folder. Outline validity is checked with NetTopologySuite polygons.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using UnityEngine;
using Xunit;

/// <summary>The rules the jobs rest on: the grid cut, outlines, YAML keys, the pack cipher.</summary>
public class RulesTests
{
	[Fact]
	public void NeighboursShareCornersAndEdgesAndPlugsStartAndEndOnTheirSide()
	{
		// A 4x3 grid over an 8x6 area, then rotation, displacement and seed; piece 5 is row 1,
		// column 1, so 6 is to its right and 9 (5+4) above it.
		JigsawGrid grid = new JigsawGrid(4, 3, 8, 6, 0.72f, 0.2f, 99);
		Assert.Equal(12, grid.pieces.Count);
		JigsawPiece piece = grid.pieces[5], right = grid.pieces[6], above = grid.pieces[9];
		Assert.Same(piece.right, right.left);
		Assert.Same(piece.top, above.bottom);
		Assert.Same(piece.topRight, above.bottomRight);
		// The top edge starts at topRight (t=0) and the right edge ends at bottomRight (t=1).
		Assert.Equal(piece.topRight.toVector2(), piece.top.side.lerp(0));
		Assert.Equal(piece.bottomRight.toVector2(), piece.right.side.lerp(1));
		// Piece 0 is the bottom-left corner, so its outer edges carry no plug.
		Assert.Null(grid.pieces[0].bottom.plug);
		Assert.Null(grid.pieces[0].left.plug);
		foreach (JigsawEdge edge in new[] { piece.top, piece.right, piece.bottom, piece.left })
		{
			// Each plug spans an inner stretch of its edge, at least 0.01 from either end, and its
			// curve starts and ends on the edge at those points.
			Assert.InRange(edge.plugStart, 0.01f, edge.plugEnd - 0.01f);
			Assert.InRange(edge.plugEnd, edge.plugStart, 0.99f);
			Assert.True((edge.plug.lerp(0) - edge.side.lerp(edge.plugStart)).magnitude < 1e-4f);
			Assert.True((edge.plug.lerp(1) - edge.side.lerp(edge.plugEnd)).magnitude < 1e-4f);
		}

		// The same seed rebuilds identical curves; seed 100 gives a different one.
		JigsawGrid again = new JigsawGrid(4, 3, 8, 6, 0.72f, 0.2f, 99);
		Assert.Equal(piece.top.plug.lerp(0.5f), again.pieces[5].top.plug.lerp(0.5f));
		Assert.NotEqual(piece.top.plug.lerp(0.5f), new JigsawGrid(4, 3, 8, 6, 0.72f, 0.2f, 100).pieces[5].top.plug.lerp(0.5f));
	}

	[Theory]
	[InlineData(0f, 0f, 2, 2)]
	[InlineData(1.2f, 0.2f, 35, 20)]
	[InlineData(1.2f, 0f, 5, 9)]
	[InlineData(0f, 0.2f, 21, 35)]
	public void EveryOutlineIsASimplePolygonAtTheSliderExtremes(float rotation, float displacement, int width, int height)
	{
		// Area 6.64 wide with height scaled by the grid's aspect, so 21x35 gives about 11.07.
		JigsawGrid grid = new JigsawGrid(width, height, 6.64f, 6.64f * height / width, rotation, displacement, 12345);
		var factory = new GeometryFactory();
		foreach (JigsawPiece piece in grid.pieces)
		{
			Polygon outline = factory.CreatePolygon(Outline(piece).Select(v => new Coordinate(v.x, v.y)).ToArray());
			Assert.True(outline.IsValid, "piece outline crosses itself");
		}
	}

	// The corners and each plug sampled finely, in the order JigsawPieceCreator walks them.
	static List<Vector2> Outline(JigsawPiece piece)
	{
		var points = new List<Vector2>();
		// Bottom and right plugs are sampled from t=1 down to 0, top and left from 0 up, each with
		// 41 points after its corner.
		foreach (var (corner, edge, reverse) in new[] { (piece.bottomLeft, piece.bottom, true), (piece.bottomRight, piece.right, true), (piece.topRight, piece.top, false), (piece.topLeft, piece.left, false) })
		{
			points.Add(corner.toVector2());
			// An outer edge has no plug and adds only its corner.
			if (edge.plug == null) continue;
			for (int i = 0; i <= 40; i++) points.Add(edge.plug.lerp(reverse ? 1 - i / 40f : i / 40f));
		}
		// CreatePolygon needs a closed ring, so the first point is repeated.
		points.Add(points[0]);
		return points;
	}

	[Fact]
	public void ALeftEdgeSideWallFollowsTheLeftEdgeWithoutDoublingBack()
	{
		Harness.NewGame(Harness.NewData(), 0, 2, 2);
		JigsawPieceGO topRight = Harness.TopPieces().First(p => p.name == "Piece rt");
		Mesh mesh = topRight.GetComponent<MeshFilter>().mesh;
		// Submesh 1 holds the side wall.
		int[] wall = mesh.GetTriangles(1);
		// Wall vertices come in front/back pairs along the outline; the last run is the left edge
		// below its plug, which must keep heading down.
		Vector3[] ring = Enumerable.Range(0, wall.Length / 6 + 1).Select(i => mesh.vertices[wall[0] + 2 * i]).ToArray();
		// Only the last three points of the ring are compared, two steps in all.
		for (int i = ring.Length - 3; i < ring.Length - 1; i++)
			Assert.True(ring[i + 1].y < ring[i].y, "left edge turns back at outline point " + i);
	}

	[Fact]
	public void SiblingSectionsAndNestedKeysGetTheirDottedNames()
	{
		// e follows a's nested block, so e.b checks that a new top-level section drops the a
		// prefix.
		var yaml = new SimpleYaml("a:\n    b:\n        c: 1\n    d: 2\ne:\n    b: 3\n");
		Assert.Equal("1", yaml.values["a.b.c"]);
		Assert.Equal("2", yaml.values["a.d"]);
		Assert.Equal("3", yaml.values["e.b"]);
	}

	[Fact]
	public void PackToolWritesTheKeyLengthsAndEncryptedBlobs()
	{
		string dir = Harness.NewData();
		string source = @"C:\dev\unity\Jigsaw2014\Jigsaw\Packs\angels-among-us";
		File.WriteAllText(Path.Combine(dir, source + @".source\pack.yaml"), "name: Angels");
		File.WriteAllBytes(Path.Combine(dir, source + @".source\pack.jpg"), new byte[] { 1, 2, 3 });
		File.WriteAllBytes(Path.Combine(dir, source + @".source\payload.zip"), new byte[] { 9, 9, 9, 9 });
		string cwd = Directory.GetCurrentDirectory();
		// The current directory is switched for the level-2 run and restored in finally, even if
		// Start throws.
		Directory.SetCurrentDirectory(dir);
		try { Harness.Start(dir, 2); }
		finally { Directory.SetCurrentDirectory(cwd); }

		var reader = new BinaryReader(File.OpenRead(Path.Combine(dir, source + ".ljpack")));
		// A fixed header word, then the blob lengths: 12 bytes of YAML for "name: Angels", 3 of
		// image and 4 of payload.
		Assert.Equal(0x5047494A, reader.ReadInt32());
		Assert.Equal(new[] { 12, 3, 4 }, new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });
		byte[] yaml = reader.ReadBytes(12);
		// The YAML blob is the encrypted text; encryption changes the bytes, and applying it twice
		// does not give the plain text back.
		Assert.Equal(Crypt.basicEncrypt(System.Text.Encoding.UTF8.GetBytes("name: Angels")), yaml);
		Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("name: Angels"), yaml);
		Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("name: Angels"), Crypt.basicEncrypt(yaml));
		reader.Close();
	}
}
