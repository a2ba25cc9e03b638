// Stand-in for LibTessDotNet's tessellator: the contour is handed to NetTopologySuite's
// PolygonTriangulator and the triangles are given back as indices into Vertices.
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace LibTessDotNet
{
	public struct Vec3
	{
		public float X, Y, Z;
	}

	public struct ContourVertex
	{
		public Vec3 Position;
	}

	public enum WindingRule { EvenOdd, NonZero, Positive, Negative, AbsGeqTwo }
	public enum ElementType { Polygons, ConnectedPolygons, BoundaryContours }
	public enum ContourOrientation { Original, Clockwise, CounterClockwise }

	public class Tess
	{
		readonly List<ContourVertex[]> contours = new List<ContourVertex[]>();

		public ContourVertex[] Vertices { get; private set; }
		public int[] Elements { get; private set; }
		public int ElementCount { get; private set; }

		/// <summary>
		/// The orientation argument is ignored here; LibTessDotNet reverses the contour to match
		/// the orientation asked for.
		/// </summary>
		public void AddContour(ContourVertex[] vertices, ContourOrientation orientation = ContourOrientation.Original) { contours.Add(vertices); }

		/// <summary>Triangulates the first contour, with repeated (closer than 1e-5) points dropped; polySize must be 3.</summary>
		public void Tessellate(WindingRule rule, ElementType type, int polySize)
		{
			// Only the first contour is read, and the winding rule, element type and polySize are
			// ignored, while LibTessDotNet applies the rule across every added contour.
			var points = new List<Coordinate>();
			foreach (ContourVertex v in contours[0])
			{
				var c = new Coordinate(v.Position.X, v.Position.Y);
				if (points.Count == 0 || points[points.Count - 1].Distance(c) > 1e-5) points.Add(c);
			}
			if (points.Count > 1 && points[0].Distance(points[points.Count - 1]) <= 1e-5) points.RemoveAt(points.Count - 1);
			var verts = new List<ContourVertex>();
			var index = new Dictionary<Coordinate, int>();
			var elements = new List<int>();
			if (points.Count >= 3)
			{
				foreach (Coordinate c in points)
					if (!index.ContainsKey(c))
					{
						index[c] = verts.Count;
						verts.Add(new ContourVertex { Position = new Vec3 { X = (float)c.X, Y = (float)c.Y } });
					}
				points.Add(points[0]);
				Polygon shape = new GeometryFactory().CreatePolygon(points.ToArray());
				Geometry result = PolygonTriangulator.Triangulate(shape);
				for (int i = 0; i < result.NumGeometries; i++)
				{
					Coordinate[] tri = result.GetGeometryN(i).Coordinates;
					for (int k = 0; k < 3; k++)
						elements.Add(index.TryGetValue(tri[k], out int at) ? at : -1);
				}
			}
			Vertices = verts.ToArray();
			Elements = elements.ToArray();
			ElementCount = elements.Count / 3;
		}
	}
}
