/*
 * Builds a live 3D preview of one jigsaw piece from slider values. Each frame, Update reads four
 * sliders and compares them, along with the smoothness and depth settings, with cached copies.
 * Only on a change does it copy them into GameSettings, build a 3×3 grid and trace the outline of
 * one piece. The outline is triangulated with LibTessDotNet for the front face, and a strip of
 * quads along it forms the edge; these go into submeshes 0 and 1 of this object's mesh.
 * SetPreviewImage swaps the texture and clears the cached rotation, so the next frame rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SinglePieceCreator : MonoBehaviour {

	public float rotation;
	public float displacement;
	public int tabStyle;
	public int sideMat;

	public Material[] sideMats;

	public SliderButton displacementSlider;
	public SliderButton rotationSlider;
	public SliderButton tabsSlider;
	public SliderButton sideMatSlider;

	public int plugSmoothness = 14;
	public int sideSmoothness = 2;
	public float pieceDepth = 0.06f;

	/// <summary>
	/// These are copies of the inputs used by the last rebuild, and Update compares against them to
	/// skip unchanged frames; they start at -1.
	/// </summary>
	private float _cRotation = -1;
	private float _cDisplacement = -1;
	private int _cPlugSmoothness = -1;
	private int _cSideSmoothness = -1;
	private float _cPieceDepth = -1;
	private int _cTabStyle = -1;
	private int _cSideMat = -1;

	public void SetPreviewImage (Texture2D texture) {
		renderer.material.mainTexture = texture;
		// Resetting the cached rotation makes the next Update see a change and rebuild.
		_cRotation = -1;
		GameSettings.selectedTexture = texture;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		rotation = rotationSlider.currentValue;
		displacement = displacementSlider.currentValue;
		tabStyle = Mathf.RoundToInt (tabsSlider.currentValue);
		// currentPercent is scaled by Length - 0.5 and floored; with 3 materials, a percent of 1
		// gives floor(2.5) = 2, the last index.
		sideMat = Mathf.FloorToInt (sideMatSlider.currentPercent * (sideMats.Length - 0.5f));

		if (rotation == _cRotation 
		    && displacement == _cDisplacement 
		    && plugSmoothness == _cPlugSmoothness
		    && pieceDepth == _cPieceDepth
		    && sideSmoothness == _cSideSmoothness
		    && tabStyle == _cTabStyle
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
		
		// Material 0 keeps the image for the face submesh, and the chosen side material goes to
		// submesh 1.
		renderer.materials = new Material[] { renderer.material, sideMats[_cSideMat] };
		// Tab styles 0 to 5 map to plug smoothness 1 to 6, and style 6 maps to 22; any other style
		// leaves the smoothness unchanged. The cache is set as well, so this override does not
		// count as a change on the next frame.
		switch (tabStyle) {
		    case 0:
				plugSmoothness = _cPlugSmoothness = 1;
				break;
			case 1:
				plugSmoothness = _cPlugSmoothness = 2;
				break;
			case 2:
				plugSmoothness = _cPlugSmoothness = 3;
				break;
			case 3:
				plugSmoothness = _cPlugSmoothness = 4;
				break;
			case 4:
				plugSmoothness = _cPlugSmoothness = 5;
				break;
			case 5:
				plugSmoothness = _cPlugSmoothness = 6;
				break;
			case 6:
				plugSmoothness = _cPlugSmoothness = 22;
				break;
		}

		float h = 3f;
		float w = 3f;
		
		// Only piece 4 of this grid is used for the preview.
		JigsawGrid grid = new JigsawGrid (3, 3, w,h, rotation , displacement, 4);

		// RoundToInt rounds halves to even. Examples: plugSmoothness 5 gives mid 2, 3 gives mid 2,
		// 22 gives mid 11.
		int mid = Mathf.RoundToInt(plugSmoothness/2f);
		// Plug curves are sampled at plugSmoothness + 1 evenly spaced parameters i × parts,
		// covering 0 to 1 inclusive.
		float parts = 1f / plugSmoothness;
		float increment;
		
		JigsawPiece p = grid.pieces [4];
		
		List<Vector2> points = new List<Vector2> ();
		List<Vector3> plugVertices = new List<Vector3>();
		
		// The outline runs bottom, right, top, left. Bottom and right are sampled with falling
		// parameters and top and left with rising ones.
		points.Add (p.bottom.side.lerp (1f));
		if (p.bottom.plug != null) {
			// Straight points step evenly from the far end to plugEnd: with plugEnd 0.6 and
			// sideSmoothness 2, the increment is 0.2, giving 0.8 and then 0.6.
			increment = (1 - p.bottom.plugEnd) / sideSmoothness;
			float pos = 1 - increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.bottom.side.lerp(pos));
				pos -= increment;
			}
			for (int i = plugSmoothness; i >= 0; i--) {
				if(i == mid){
					var v1 = p.bottom.plug.lerp(i*parts);
					plugVertices.Add(new Vector3(v1.x, v1.y));
					points.Add (v1);
				} else {
					points.Add (p.bottom.plug.lerp (i * parts));
				}
			}
			// Then sideSmoothness points step from just below plugStart down to 0.
			increment = (p.bottom.plugStart) / sideSmoothness;
			pos = p.bottom.plugStart-increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.bottom.side.lerp(pos));
				pos -= increment;
			}
		}
		points.Add (p.bottom.side.lerp (0));
		
		
		if (p.right.plug != null) {
			increment = (1 - p.right.plugEnd) / sideSmoothness;
			float pos = 1 - increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.right.side.lerp(pos));
				pos -= increment;
			}
			for (int i = plugSmoothness; i >= 0; i--) {
				if(i == mid){
					var v1 = p.right.plug.lerp(i*parts);
					plugVertices.Add(new Vector3(v1.x, v1.y));
					points.Add (v1);
				} else {
					points.Add (p.right.plug.lerp (i * parts));
				}
			}
			increment = (p.right.plugStart) / sideSmoothness;
			pos = p.right.plugStart-increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.right.side.lerp(pos));
				pos -= increment;
			}
		}
		points.Add(p.right.side.lerp(0f));
		// Top and left walk upward: straight points rise to plugStart, the plug is sampled from 0
		// to 1, then points rise from just above plugEnd to 1.
		if (p.top.plug != null) {
			
			increment = (p.top.plugStart) / sideSmoothness;
			float pos = increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.top.side.lerp(pos));
				pos += increment;
			}
			for (int i = 0; i <= plugSmoothness; i++) {
				
				if(i == mid){
					var v1 = p.top.plug.lerp(i*parts);
					plugVertices.Add(new Vector3(v1.x, v1.y));
					points.Add (v1);
				} else {
					points.Add (p.top.plug.lerp (i * parts));
				}
			}
			increment = (1 - p.top.plugEnd) / sideSmoothness;
			pos = p.top.plugEnd+increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.top.side.lerp(pos));
				pos += increment;
			}
		}
		points.Add(p.top.side.lerp(1f));
		if (p.left.plug != null) {
			
			increment = (p.left.plugStart) / sideSmoothness;
			float pos = increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.left.side.lerp(pos));
				pos += increment;
			}
			for (int i = 0; i <= plugSmoothness; i++) {
				if(i == mid){
					var v1 = p.left.plug.lerp(i*parts);
					plugVertices.Add(new Vector3(v1.x, v1.y));
					points.Add (v1);
				} else {
					points.Add (p.left.plug.lerp (i * parts));
				}
			}
			increment = (1 - p.left.plugEnd) / sideSmoothness;
			pos = p.left.plugEnd+increment;
			for(int i = 0; i < sideSmoothness; i++) {
				points.Add(p.left.side.lerp(pos));
				pos += increment;
			}
		}
		points.Add(p.left.side.lerp(1f));
		
		LibTessDotNet.Tess tess = new LibTessDotNet.Tess ();
		
		
		LibTessDotNet.ContourVertex[] contour = new LibTessDotNet.ContourVertex[points.Count];
		
		int ctr = 0;
		foreach(Vector2 v in points) {
			contour[ctr].Position = new LibTessDotNet.Vec3{ X = v.x, Y = v.y };
			ctr += 1;
		}
		
		// EvenOdd winding with at most 3 vertices per polygon yields triangles, and Elements holds
		// three vertex indices for each one; any element with a -1 index is logged and skipped.
		tess.AddContour (contour, LibTessDotNet.ContourOrientation.Original);
		tess.Tessellate (LibTessDotNet.WindingRule.EvenOdd, LibTessDotNet.ElementType.Polygons, 3);
		
		List<Triangle> tris = new List<Triangle>();
		
		for (int i = 0; i < tess.ElementCount; i++)
		{
			var f = tess.Elements [i * 3];
			var m = tess.Elements [i * 3 + 1];
			var l = tess.Elements [i * 3 + 2];
			
			if (f == -1 || m == -1 || l == -1) {
				Debug.Log("Bad triangulation?");
				continue;
			}
			tris.Add (new Triangle (new Vector2 (tess.Vertices [f].Position.X, tess.Vertices [f].Position.Y), new Vector2 (tess.Vertices [m].Position.X, tess.Vertices [m].Position.Y), new Vector2 (tess.Vertices [l].Position.X, tess.Vertices [l].Position.Y)));
		}
		
		
		List<Vector3> verts = new List<Vector3>();	 
		List<int> faces = new List<int>();
		List<Vector2> uvs = new List<Vector2> ();
		List<int> sideFaces = new List<int>();
		
		// The bounding box of all triangle corners is found, and xmin and ymin are then moved to
		// its centre. For example, an x range of 0.5 to 2.5 gives 1.5, so vertices are centred on
		// the object's origin.
		float xmin = float.MaxValue, ymin = float.MaxValue, xmax = float.MinValue, ymax = float.MinValue;
		foreach(Triangle t in tris) {
			if(t.p0.x < xmin) xmin = t.p0.x;
			if(t.p0.y < ymin) ymin = t.p0.y;
			if(t.p1.x < xmin) xmin = t.p1.x;
			if(t.p1.y < ymin) ymin = t.p1.y;
			if(t.p2.x < xmin) xmin = t.p2.x;
			if(t.p2.y < ymin) ymin = t.p2.y;
			if(t.p0.x > xmax) xmax = t.p0.x;
			if(t.p0.y > ymax) ymax = t.p0.y;
			if(t.p1.x > xmax) xmax = t.p1.x;
			if(t.p1.y > ymax) ymax = t.p1.y;
			if(t.p2.x > xmax) xmax = t.p2.x;
			if(t.p2.y > ymax) ymax = t.p2.y;
		}
		
		xmin += (xmax - xmin) / 2;
		ymin += (ymax - ymin) / 2;

		int cur = 0;
		foreach(Triangle t in tris) {
			verts.Add (new Vector3 (t.p0.x-xmin, t.p0.y-ymin,0));
			verts.Add (new Vector3 (t.p1.x-xmin, t.p1.y-ymin,0));
			verts.Add (new Vector3 (t.p2.x-xmin, t.p2.y-ymin,0));
			// UVs use the uncentred coordinates divided by the grid size, so a point at (1.5, 1.5)
			// in the 3 by 3 grid maps to (0.5, 0.5) in the image.
			uvs.Add (new Vector2 (t.p0.x/w,t.p0.y/h));
			uvs.Add (new Vector2 (t.p1.x/w,t.p1.y/h));
			uvs.Add (new Vector2 (t.p2.x/w,t.p2.y/h));
			// Every triangle gets its own three vertices, so no vertices are shared between faces.
			faces.Add (cur);
			faces.Add (cur+1);
			faces.Add (cur+2);
			cur += 3;
		}
		
		float du = 0;
		int outlineIndex;
		
		// Each outline point adds a front vertex and a back vertex at z = pieceDepth, with the
		// whole back vector scaled by 1.05. U advances by 0.036 per point, and V is 0 at the front
		// and 1 at the back.
		for (outlineIndex = 0; outlineIndex <= points.Count - 1; outlineIndex++) {
			
			verts.Add (points[outlineIndex]-new Vector2 (xmin,ymin));
			verts.Add (new Vector3 (points[outlineIndex].x-xmin,points[outlineIndex].y-ymin,pieceDepth)*1.05f);
			uvs.Add(new Vector2(du,0));
			uvs.Add(new Vector2(du,1));
			
			du += 0.036f;
			
			// From the second point on, two triangles join the previous pair to this pair. cur
			// starts at the first edge vertex because after the face loop it equals the face
			// vertex count.
			if(outlineIndex>0) {
				sideFaces.Add(cur);
				sideFaces.Add(cur+1);
				sideFaces.Add(cur+2);
				sideFaces.Add(cur+3);
				sideFaces.Add(cur+2);
				sideFaces.Add(cur+1);
				cur += 2;
			}
		}
		// Clear runs before vertices are assigned so old triangles cannot index past the new
		// count, and subMeshCount is set before SetTriangles targets submesh 1.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		mesh.subMeshCount = 2;
		mesh.vertices = verts.ToArray();
		mesh.SetTriangles(faces.ToArray(), 0);
		mesh.SetTriangles(sideFaces.ToArray(), 1);
		mesh.uv = uvs.ToArray ();
		mesh.Optimize();
		mesh.RecalculateNormals();
	}
}
