/*
 * Builds the mesh of one preview jigsaw piece from four sliders and shows it with the chosen side
 * material. Update maps the sliders to rotation, displacement, tab style and side material and
 * compares them, with the depth, against the _c copies from the last build. It returns when
 * nothing has changed; otherwise it writes the values to GameSettings and rebuilds. The rebuild
 * takes the middle piece of a 3×3 JigsawGrid with a fixed seed, walks its four edges into one
 * outline and triangulates it for the front face, and adds a side wall as a second submesh when
 * depth is above zero.
 */
using System;
using System.Collections.Generic;
using LibTessDotNet;
using UnityEngine;

public class Preview3dPieceCreator : MonoBehaviour
{
	public 	float			rotation, displacement;
	public	int				tabStyle, sideMat;
	public	int				plugSmoothness = 14, sideSmoothness = 2;
	public	float 			pieceDepth = 0.06f;
	public	float			maxDisplacement = 0.2f, minDisplacement, maxRotation = 1.2f, minRotation;
	public	Material[]		sideMats;
	public	UISlider displacementSlider, rotationSlider, tabsSlider, sideMatSlider;

	/// <summary>
	/// Values from the last build. With the default ranges, -1 never comes from the sliders, so the
	/// first Update always builds.
	/// </summary>
	float _cRotation = -1f, _cDisplacement = -1f;
	int _cPlugSmoothness = -1, _cSideSmoothness = -1;
	float _cPieceDepth = -1f;
	int _cTabStyle = -1, _cSideMat = -1;

	void	Start()
	{
	}

	public	void	SetPreviewImage(Texture2D texture)
	{
		this.renderer.material.mainTexture = texture;
		// Clearing the cached rotation forces the next Update to rebuild.
		_cRotation = -1f;

		GameSettings.selectedTexture = texture;
	}

	void	Update()
	{
		// Each slider's 0..1 value is scaled into its range: rotation 0.5 gives 0.6 with the
		// defaults.
		rotation = rotationSlider.value * (maxRotation - minRotation) + minRotation;
		displacement = displacementSlider.value * (maxDisplacement - minDisplacement) + minDisplacement;
		// Rounds to tab styles 0 to 6.
		tabStyle = Mathf.RoundToInt(tabsSlider.value * 6);
		// Scaling by Length - 0.5 keeps the index inside the array even at value 1: with three
		// materials, 1 gives floor(2.5) = 2 and 0.3 gives 0.
		sideMat = Mathf.FloorToInt(sideMatSlider.value * (sideMats.Length - 0.5f));

		// The 3d preference overrides the inspector depth: 0 for flat pieces, 0.22 otherwise.
		if(PlayerPrefs.GetInt("3d") == 0)
		{
			pieceDepth = 0f;
		}
		else
		{
			pieceDepth = 0.22f;
		}

		if(rotation == _cRotation && displacement == _cDisplacement
			&& plugSmoothness == _cPlugSmoothness && pieceDepth == _cPieceDepth
			&& sideSmoothness == _cSideSmoothness && tabStyle == _cTabStyle
			&& sideMat == _cSideMat)
			return;

		_cRotation = rotation;
		_cDisplacement = displacement;
		_cPlugSmoothness = plugSmoothness;
		_cPieceDepth = pieceDepth;
		_cSideSmoothness = sideSmoothness;
		_cTabStyle = tabStyle;
		_cSideMat = sideMat;

		GameSettings.rotation = rotation;
		GameSettings.displacement = displacement;
		GameSettings.tabStyle = tabStyle;
		GameSettings.sideMat = sideMat;

		// The first material draws the face submesh, and the side material draws the wall submesh.
		this.renderer.materials = new Material[] {renderer.material, sideMats[_cSideMat]};

		// Each tab style picks the plug's segment count: 1 to 6 for styles 0 to 5, and 22 for
		// style 6. The cached copy is set too, so the changed plugSmoothness does not trigger
		// another rebuild next frame.
		switch(tabStyle)
		{
			case 0:
			{
				plugSmoothness = _cPlugSmoothness = 1;
				break;
			}

			case 1:
			{
				plugSmoothness = _cPlugSmoothness = 2;
				break;
			}
			
			case 2:
			{
				plugSmoothness = _cPlugSmoothness = 3;
				break;
			}
			
			case 3:
			{
				plugSmoothness = _cPlugSmoothness = 4;
				break;
			}
			
			case 4:
			{
				plugSmoothness = _cPlugSmoothness = 5;
				break;
			}
			
			case 5:
			{
				plugSmoothness = _cPlugSmoothness = 6;
				break;
			}
			
			case 6:
			{
				plugSmoothness = _cPlugSmoothness = 22;
				break;
			}
		}
		
		
			
		float w = 3;
		float h = 3;


		// The piece used is index 4, the middle of the nine; the seed is fixed at 4.
		JigsawGrid grid = new JigsawGrid(3, 3, w, h, rotation, displacement, seed:4);


		// pointIndex is the plug sample nearest its middle: with 22 segments it is 11, and each
		// step is 1/22 along the plug.
		int pointIndex = Mathf.RoundToInt(plugSmoothness/2f);
		float drawStep = 1f/plugSmoothness;
		float increment = 0;
					
			JigsawPiece piece = grid.pieces[4];

			List<Vector2> edgeVertices = new List<Vector2>();
			List<Vector3> plugVertices = new List<Vector3>();
								
			// Bottom and right are sampled from 1 down to 0, and top and left from 0 up to 1; each
			// side adds its own corner point once.
			edgeVertices.Add(piece.bottom.side.lerp(1));
			if(piece.bottom.plug != null)
			{
				// Between the corner at 1 and the plug, sideSmoothness evenly spaced side points
				// are added: plugEnd 0.6 with sideSmoothness 2 gives an increment of 0.2 and
				// points at 0.8 and 0.6.
				increment = (1.0f - piece.bottom.plugEnd)/sideSmoothness;
				float pos = 1.0f - increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.bottom.side.lerp(pos));
					pos -= increment;
				}
				// The plug is sampled at plugSmoothness + 1 points, backwards, the same direction
				// as this side.
				for(int z = plugSmoothness; z >= 0; z--)
				{
					if(z == pointIndex)		// This is the point of the plug. Record it for preview positions!
					{
						Vector2 v = piece.bottom.plug.lerp(z * drawStep);
						plugVertices.Add(new Vector3(v.x, v.y));
						edgeVertices.Add(v);
					}
					else
					{
						edgeVertices.Add(piece.bottom.plug.lerp(z * drawStep));
					}
				}
				// Same spacing from plugStart down toward the corner at 0.
				increment = piece.bottom.plugStart/sideSmoothness;
				pos = piece.bottom.plugStart - increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.bottom.side.lerp(pos));
					pos -= increment;
				}
			}
			edgeVertices.Add(piece.bottom.side.lerp(0));
			if(piece.right.plug != null)
			{
				increment = (1 - piece.right.plugEnd)/sideSmoothness;
				float pos = 1.0f - increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.right.side.lerp(pos));
					pos -= increment;
				}
				for(int z = plugSmoothness; z >= 0; z--)
				{
					if(z == pointIndex)		// This is the point of the plug. Record it for preview positions!
					{
						Vector2 v = piece.right.plug.lerp(z * drawStep);
						plugVertices.Add(new Vector3(v.x, v.y));
						edgeVertices.Add(v);
					}
					else
					{
						edgeVertices.Add(piece.right.plug.lerp(z * drawStep));
					}
				}
				increment = piece.right.plugStart/sideSmoothness;
				pos = piece.right.plugStart - increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.right.side.lerp(pos));
					pos -= increment;
				}
			}
			edgeVertices.Add(piece.right.side.lerp(0));
			if(piece.top.plug != null)
			{
				// Top and left run the other way: from 0 up to plugStart, the plug forwards, then
				// from plugEnd up to 1.
				increment = piece.top.plugStart/sideSmoothness;
				float pos = increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.top.side.lerp(pos));
					pos += increment;
				}
				for(int z = 0; z <= plugSmoothness; z++)
				{
					if(z == pointIndex)		// This is the point of the plug. Record it for preview positions!
					{
						Vector2 v = piece.top.plug.lerp(z * drawStep);
						plugVertices.Add(new Vector3(v.x, v.y));
						edgeVertices.Add(v);
					}
					else
					{
						edgeVertices.Add(piece.top.plug.lerp(z * drawStep));
					}
				}
				increment = (1 - piece.top.plugEnd)/sideSmoothness;
				pos = piece.top.plugEnd + increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.top.side.lerp(pos));
					pos += increment;
				}
			}
			edgeVertices.Add(piece.top.side.lerp(1));
			if(piece.left.plug != null)
			{
				increment = piece.left.plugStart/sideSmoothness;
				float pos = increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.left.side.lerp(pos));
					pos += increment;
				}
				for(int z = 0; z <= plugSmoothness; z++)
				{
					if(z == pointIndex)		// This is the point of the plug. Record it for preview positions!
					{
						Vector2 v = piece.left.plug.lerp(z * drawStep);
						plugVertices.Add(new Vector3(v.x, v.y));
						edgeVertices.Add(v);
					}
					else
					{
						edgeVertices.Add(piece.left.plug.lerp(z * drawStep));
					}
				}
				increment = (1 - piece.left.plugEnd)/sideSmoothness;
				pos = piece.left.plugEnd + increment;
				for(int i = 0; i < sideSmoothness; i++)
				{
					edgeVertices.Add(piece.left.side.lerp(pos));
					pos += increment;
				}
			}
			edgeVertices.Add(piece.left.side.lerp(1));

			// The outline becomes a single contour. EvenOdd with a polygon size of 3 yields
			// triangles, each with three vertex indices in Elements.
			Tess tess = new Tess();
			ContourVertex[] triangulationContour = new ContourVertex[edgeVertices.Count];
			
			int contourIndex = 0;
			foreach(Vector2 v in edgeVertices)
			{
				triangulationContour[contourIndex].Position = new Vec3() { X = v.x, Y = v.y };
				contourIndex++;
			}

			tess.AddContour (triangulationContour);
			tess.Tessellate (WindingRule.EvenOdd, ElementType.Polygons, 3);

			List<Triangle> trianglesMade = new List<Triangle>();

			for (int i = 0; i < tess.ElementCount; i++)
			{
				int i0 = tess.Elements[i * 3];
				int i1 = tess.Elements[i * 3 + 1];
				int i2 = tess.Elements[i * 3 + 2];

				// An index of -1 means no vertex, so that triangle is dropped.
				if(i0 == -1 || i1 == -1 || i2 == -1)
				{
					Debug.Log("Bad triangulation?");
					continue;				
				}  

				trianglesMade.Add(new Triangle(
					new Vector2(	tess.Vertices[i0].Position.X,
									tess.Vertices[i0].Position.Y), 
					new Vector2(	tess.Vertices[i1].Position.X,
									tess.Vertices[i1].Position.Y), 
					new Vector2(	tess.Vertices[i2].Position.X,
									tess.Vertices[i2].Position.Y)));
			}

			List<Vector3> vertices3d = new List<Vector3>();
			List<int> triangleList = new List<int>();
			List<Vector2> texels = new List<Vector2>();
			List<int> extrudeTriangleList = new List<int>();


			float xmin = Single.MaxValue; float xmax = Single.MinValue;
			float ymin = Single.MaxValue; float ymax = Single.MinValue;
			// The bounding box comes from the triangle vertices.
			foreach(Triangle tri in trianglesMade)
			{
				if(tri.p0.x < xmin) xmin = tri.p0.x;
				if(tri.p0.y < ymin) ymin = tri.p0.y;
				if(tri.p1.x < xmin) xmin = tri.p1.x;
				if(tri.p1.y < ymin) ymin = tri.p1.y;
				if(tri.p2.x < xmin) xmin = tri.p2.x;
				if(tri.p2.y < ymin) ymin = tri.p2.y;
				if(tri.p0.x > xmax) xmax = tri.p0.x;
				if(tri.p0.y > ymax) ymax = tri.p0.y;
				if(tri.p1.x > xmax) xmax = tri.p1.x;
				if(tri.p1.y > ymax) ymax = tri.p1.y;
				if(tri.p2.x > xmax) xmax = tri.p2.x;
				if(tri.p2.y > ymax) ymax = tri.p2.y;
			}
			// xmin and ymin become the centre of the bounding box, so the mesh is centred on the
			// origin.
			xmin += (xmax - xmin)/2;
			ymin += (ymax - ymin)/2;

			int baseVertex = 0;
			// Each triangle gets three vertices of its own, none shared, so baseVertex steps by 3.
			// UVs use the uncentred coordinates divided by w and h, so the texture follows the
			// piece's place in the grid, not the centred mesh.
			foreach(Triangle tri in trianglesMade)
			{
				vertices3d.Add(new Vector3(tri.p0.x - xmin, tri.p0.y - ymin, 0));
				vertices3d.Add(new Vector3(tri.p1.x - xmin, tri.p1.y - ymin, 0));
				vertices3d.Add(new Vector3(tri.p2.x - xmin, tri.p2.y - ymin, 0));
			
				texels.Add(new Vector2((tri.p0.x) / w, ((tri.p0.y) / h)));
				texels.Add(new Vector2((tri.p1.x) / w, ((tri.p1.y) / h)));
				texels.Add(new Vector2((tri.p2.x) / w, ((tri.p2.y) / h)));
				
				triangleList.Add(baseVertex + 0);
				triangleList.Add(baseVertex + 1);
				triangleList.Add(baseVertex + 2);
				baseVertex += 3;
			}

			// The wall has two vertices per outline point: front at z 0 and back at z pieceDepth.
			// The back one is the whole vector times 1.05, so it is also 5% wider. Its UV u steps
			// 0.036 per point, and v is 0 at the front and 1 at the back.
			if(pieceDepth > 0)
			{
				float xpos = 0;
				int outlineIndex = 0;
				int lastOutlineIndex = edgeVertices.Count-1;
				for(outlineIndex = 0; outlineIndex <= lastOutlineIndex; outlineIndex++)
				{
					Vector2 v = edgeVertices[outlineIndex];
			
					vertices3d.Add(new Vector3(v.x - xmin, v.y - ymin, 0));
					vertices3d.Add(new Vector3(v.x - xmin, v.y - ymin, pieceDepth)*1.05f);
					texels.Add(new Vector2(xpos, 0));
					texels.Add(new Vector2(xpos, 1));
					xpos += 0.036f;

					// From the second point on, the previous pair and this pair form a quad of two
					// triangles. baseVertex starts at the face vertex count: with 30 face
					// vertices, point 1 adds triangles 30,31,32 and 33,32,31.
					if(outlineIndex > 0)
					{
						extrudeTriangleList.Add(baseVertex);
						extrudeTriangleList.Add(baseVertex + 1);
						extrudeTriangleList.Add(baseVertex + 2);
			
						extrudeTriangleList.Add(baseVertex + 3);
						extrudeTriangleList.Add(baseVertex + 2);
						extrudeTriangleList.Add(baseVertex + 1);
			
						baseVertex += 2;
					}
				}
			}
			
			Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;

			// Clearing first and setting vertices before triangles keeps Unity from checking
			// triangle indices against a stale vertex count. Submesh 1 stays empty when depth is
			// 0.
			mesh.Clear();
			mesh.subMeshCount = 2;
			mesh.vertices = vertices3d.ToArray();
			mesh.SetTriangles(triangleList.ToArray(), 0);
			mesh.SetTriangles(extrudeTriangleList.ToArray(), 1);
			mesh.uv = texels.ToArray();
			mesh.Optimize();
			mesh.RecalculateNormals();
	}
}
