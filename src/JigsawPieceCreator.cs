/*
 * Builds a jigsaw at startup and runs its play loop. Start turns each JigsawGrid piece outline
 * into a tessellated, optionally extruded mesh with plug anchors, then pairs anchors that sit at
 * the same world point. After that it either restores a saved layout through LoadPieceStructure or
 * puts every piece in the tray. Update routes a single touch or mouse press into panning the
 * camera, dragging a piece, or handing the piece to the tray. On release it tries plug joins,
 * starts CheckWin and autosaves through Save, whose record order LoadPieceStructure reads back.
 * Piece and plug ids are their indexes in the pieces and plugs lists, so a load needs the same
 * grid rebuilt first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LibTessDotNet;
using TinyTween;
using UnityEngine;

public class JigsawPieceCreator : MonoBehaviour
{
	// Starting position options
	public bool LoadFromSettings = true;
	/// <summary>
	/// Its localScale is the board size: Start sets it from the image size, and camera panning is
	/// clamped to half of it.
	/// </summary>
	public FrameScale Frame;
	public Transform SnapEffect;
	public Transform WinMenu;
	public GameObject ThanksScreen;
	/// <summary>
	/// Local position the win menu slides to in CheckWin.
	/// </summary>
	public Vector3 WinMenuFinalPosition;
	public Camera LiveCamera;
	public Renderer LiveQuad;
	/// <summary>
	/// In live mode this becomes the main texture of the face material, so pieces show what
	/// LiveCamera renders.
	/// </summary>
	public RenderTexture LiveTexture;
    public AudioSource ConnectSound;

//-----------------------------------------------------------------------------
// Save/Load functions
//-----------------------------------------------------------------------------
	private const uint MAGIC = 0x75265533;
	/// <summary>
	/// Written right after MAGIC as the second header field.
	/// </summary>
	private const int SAVE_VERSION = 1;
	/// <summary>
	/// Writes persistentDataPath/filename.ljs as: MAGIC, version, GameSettings block, then
	/// top-level child count and one record per child (id, tag, local xyz, layer, child count, then
	/// per child a type byte, id, tag, local xyz). Every top-level child must carry JigsawPieceGO.
	/// After a win it writes nothing, so the deleted autosave is not recreated.
	/// </summary>
	public void Save(string filename = "autosave")
	{
		if (Won)
		{
			return;
		}
		Debug.Log(Application.persistentDataPath+"/"+filename+".ljs");
		FileStream output = File.OpenWrite(Application.persistentDataPath+"/"+filename+".ljs");
		BinaryWriter writer = new BinaryWriter(output);
		
		writer.Write(MAGIC);
		writer.Write(SAVE_VERSION);
		
		// The settings block sits between the header and the piece data, so a reader must consume
		// it before LoadPieceStructure runs.
		GameSettings.Save(writer);
		
		// Save GameObjects
		writer.Write(transform.childCount);
		for (int i = 0; i < transform.childCount; i++)
		{
			JigsawPieceGO piece = transform.GetChild(i).GetComponent<JigsawPieceGO>();
			writer.Write(piece.id);
			writer.Write(piece.gameObject.tag);
			writer.Write(piece.transform.localPosition.x);
			writer.Write(piece.transform.localPosition.y);
			writer.Write(piece.transform.localPosition.z);
			writer.Write(piece.gameObject.layer);
			// Direct children are merged pieces and remaining plug anchors; each is written one
			// level deep.
			writer.Write(piece.transform.childCount);
			for (int j = 0; j < piece.transform.childCount; j++)
			{
				Transform child = piece.transform.GetChild(j);
				JigsawPieceGO childPiece = child.GetComponent<JigsawPieceGO>();
				if (childPiece != null)
				{
					// Type byte 0 means the id indexes pieces and 1 means it indexes plugs.
					// LoadPieceStructure switches on the same values.
					writer.Write((byte)0);
					writer.Write(childPiece.id);
				}
				else
				{
					JigsawPlugLogic childPlug = child.GetComponent<JigsawPlugLogic>();
					if (childPlug == null)
					{
						// Any other child type aborts the save with an exception.
						throw new Exception("Invalid object in display list");
					}
					
					writer.Write((byte)1);
					writer.Write(childPlug.id);
				}
				writer.Write(child.gameObject.tag);
				writer.Write(child.localPosition.x);
				writer.Write(child.localPosition.y);
				writer.Write(child.localPosition.z);
			}
		}
		
		output.Close();
	}
	
	/// <summary>
	/// Reads the piece records Save wrote, starting just after the settings block. It needs the
	/// pieces and plugs lists from Start because saved ids are used as list indexes. Children are
	/// re-parented under their saved owner. Plugs named in the file are kept and all others are
	/// destroyed, since only plugs still present at save time were written.
	/// </summary>
	private void LoadPieceStructure(BinaryReader r)
	{
		Debug.Log(pieces.Count);
		int numPieces = r.ReadInt32();
		
		for (int i = 0; i < numPieces; i++)
		{
			int pieceID = r.ReadInt32();
			
			// Relies on the grid being rebuilt with the same settings and seed. An id beyond the
			// list throws.
			JigsawPieceGO piece = pieces[pieceID];
			piece.tag = r.ReadString();
			piece.transform.localPosition = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			
			piece.gameObject.layer = r.ReadInt32();
			int childCount = r.ReadInt32();
			
			for (int j = 0; j < childCount; j++)
			{
				Transform child;
				byte type = r.ReadByte();
				if (type == 0)
				{
					child = pieces[r.ReadInt32()].transform;
				}
				else if (type == 1)
				{
					int plugID = r.ReadInt32();
					// Marks the plug as present in the save so the cleanup loop below spares it.
					plugs[plugID].doNotCull = true;
					child = plugs[plugID].transform;
				}
				else
				{
					// Any type byte other than 0 or 1 means the data is out of sync, so loading
					// stops.
					throw new Exception("Failed");
				}
				
				// Parenting comes first so the next localPosition is relative to the owning piece.
				child.parent = piece.transform;
				child.tag = r.ReadString();
				child.localPosition = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			}

		    // Pieces saved on the tray layer go back into the tray.
		    if (piece.gameObject.layer == PieceTray.TRAY_LAYER)
		    {
                pieceTray.AddPiece(piece.transform, false, true);		        
		    }
		}
		
		// Cleanup unused plugs
		foreach (JigsawPlugLogic plug in plugs)
		{
			// Plugs not referenced anywhere in the save are destroyed; Unity defers the
			// destruction to the end of the frame.
			if (plug.doNotCull)
			{
				continue;
			}
			
			Destroy(plug.gameObject);
		}
	}
//-----------------------------------------------------------------------------

	// Jigsaw configuration
	public int pieceWidth = 4;
	/// <summary>
	/// Grid columns and rows passed to JigsawGrid. Start overwrites them from GameSettings when
	/// LoadFromSettings is set.
	/// </summary>
	public int pieceHeight = 4;
	public float moveHeight = 0.2f;
	/// <summary>
	/// Segments per tab curve, giving plugSmoothness + 1 sample points. Start replaces it from
	/// tabStyle.
	/// </summary>
	public int plugSmoothness = 14;
	/// <summary>
	/// Extra points placed on each straight stretch beside a tab.
	/// </summary>
	public int sideSmoothness = 2;
	/// <summary>
	/// Extrusion thickness. At 0 the pieces are flat, with no side wall and a thin collider.
	/// </summary>
	public float pieceDepth = 0.22f;
	public CameraMovement cameraMovement;

	// Appearance
	public Material[] materials;
	public string textureName;
	public bool randomPosition;
	public float rotation;
	public float displacement;
	/// <summary>
	/// 0 to 6 picks plugSmoothness in Start; any other value keeps the inspector value.
	/// </summary>
	public int tabStyle;
	/// <summary>
	/// Index into sideMats for the side-wall material (submesh 1).
	/// </summary>
	public int sideMat;
	/// <summary>
	/// Grid seed. A GameSettings seed of 0 is replaced by a random non-zero one.
	/// </summary>
	public uint seed;
    public Material[] sideMats;

	// Logic
	private List<JigsawPieceGO> pieces;
	/// <summary>
	/// Like pieces, indexed by id: setId receives the list count just before Add, so an id equals
	/// its position in the list.
	/// </summary>
	private List<JigsawPlugLogic> plugs;
    public Camera GUICamera;
    public PieceTray pieceTray;
    /// <summary>
    /// Star 0 always shows on a win, star 1 above 100 pieces and star 2 above 300.
    /// </summary>
    public StarShow[] Stars = new StarShow[3];
    
	// Piece dragging logic
	private JigsawPieceGO Dragging;
	/// <summary>
	/// True while the pointer is panning the camera instead of moving a piece.
	/// </summary>
	private bool DraggingStage = false;
	/// <summary>
	/// Piece position minus the grab point, so the piece keeps its grip point under the pointer.
	/// </summary>
	private Vector3 DragOffset;
	/// <summary>
	/// Pan baseline: the layer-8 hit point and the camera position, refreshed every pan frame.
	/// </summary>
	private Vector3 MouseStartOffset;
	private Vector3 CameraStartOffset;
	/// <summary>
	/// Set once by CheckWin. It stops Save and any later win check.
	/// </summary>
	private bool Won = false;

	/// <summary>
	/// Runs in order: apply settings and materials, size the board and camera, build every piece
	/// mesh and its plug anchors, pair the plugs, then load or deal the pieces into the tray.
	/// </summary>
	void Start ()
	{
		GameSettings.paused = false;
		
		if (GoogleAnalytics.instance)
		{
			GoogleAnalytics.instance.LogScreen("In Game");
		}
		
		if (LoadFromSettings)
		{
		    if (GoogleAnalytics.instance)
		    {
		        GoogleAnalytics.instance.LogEvent("startgame", GameSettings.selectedID, "Start #" + GameSettings.selectedID);
		    }

		    // Live mode puts the selected texture on LiveQuad and uses LiveTexture for the pieces.
		    // The child named liveDefinition is enabled, other children starting with "Live" are
		    // disabled, and the rest are left as they are.
		    if (GameSettings.liveDefinition != string.Empty)
			{
				LiveQuad.material.mainTexture = GameSettings.selectedTexture;
				materials [0].mainTexture = LiveTexture;
				LiveCamera.gameObject.SetActive(true);

				for (int i = 0; i < LiveCamera.transform.childCount; i++)
				{
					GameObject child = LiveCamera.transform.GetChild(i).gameObject;
					if (child.name == GameSettings.liveDefinition)
					{
						child.SetActive(true);
					}
					else if (child.name.StartsWith("Live"))
					{
						child.SetActive(false);
					}
				}
			}
			else
			{
				materials [0].mainTexture = GameSettings.selectedTexture;
				LiveCamera.gameObject.SetActive(false);
			}

			pieceWidth = GameSettings.pieceWidth;
			pieceHeight = GameSettings.pieceHeight;
			pieceDepth = GameSettings.pieceDepth;
			Debug.Log(pieceWidth+","+pieceHeight);
			rotation = GameSettings.rotation;
			displacement = GameSettings.displacement;
			tabStyle = GameSettings.tabStyle;
			sideMat = GameSettings.sideMat;
			
			if (GameSettings.jigsawSeed == 0)
			{
				// Range(1, int.MaxValue) never returns 0. The seed is stored back so later reads
				// of GameSettings get the same grid.
				GameSettings.jigsawSeed = (uint)UnityEngine.Random.Range(1, int.MaxValue);
			}
			
			seed = GameSettings.jigsawSeed;
		}

        // GetInt returns 0 for a missing key, so pieces are flat unless "3d" was set to a non-zero
        // value.
        if (PlayerPrefs.GetInt("3d") == 0)
        {
            pieceDepth = 0;
        }

        float startTime = Time.realtimeSinceStartup;

		// Rebuilt to exactly two entries, matching the mesh's two submeshes: 0 for the image face,
		// 1 for the side wall.
		materials = new Material[]
		{
			materials[0],
			sideMats[this.sideMat]
		};

		// Styles 0 to 5 give 1 to 6 segments and style 6 gives 14.
		switch (tabStyle)
		{
			case 0:
				plugSmoothness = 1;
				break;

			case 1:
				plugSmoothness = 2;
				break;

			case 2:
				plugSmoothness = 3;
				break;

			case 3:
				plugSmoothness = 4;
				break;

			case 4:
				plugSmoothness = 5;
				break;

			case 5:
				plugSmoothness = 6;
				break;

			case 6:
				plugSmoothness = 14;
				break;
		}

		pieces = new List<JigsawPieceGO>();
		plugs = new List<JigsawPlugLogic>();
		// Fallback used when no image dimensions were selected (zero vector).
		Vector2 imageDims = new Vector2(600, 1024);
		
		if (GameSettings.selectedImageDimensions.magnitude > 0)
		{
			imageDims = GameSettings.selectedImageDimensions;
			
			// The longer side is capped at 850 and the aspect ratio kept: 1700x1000 has aspect 1.7
			// and becomes 850x500.
			if (imageDims.x > 850 || imageDims.y > 850)
			{
				float aspect = imageDims.x / imageDims.y;
				if (imageDims.x > imageDims.y)
				{
					imageDims.x = 850;
					imageDims.y = 850 / aspect;
				}
				else
				{
					imageDims.x = 850 * aspect;
					imageDims.y = 850;
				}
			}
		}
		
		LiveCamera.aspect = imageDims.x / imageDims.y;
		LiveQuad.transform.localScale = new Vector3(10 * LiveCamera.aspect, 10, 10);

	    // 128 pixels per world unit, so 850x500 gives a 6.640625 x 3.90625 board.
	    float XScale = imageDims.x / 128f;
        float YScale = imageDims.y / 128f;

        // 3D pieces get 0.1 of extra margin. The bounds are half the frame size on each side of
        // the origin.
        Frame.transform.localScale = new Vector3(XScale + (pieceDepth > 0.0f ? 0.1f : 0.0f), YScale + (pieceDepth > 0.0f ? 0.1f : 0.0f), 0.1f);
        JigsawPieceGO.CurrentTopBound = (YScale + (pieceDepth > 0.0f ? 0.1f : 0.0f)) / 2.0f;
        JigsawPieceGO.CurrentBottomBound = -(YScale + (pieceDepth > 0.0f ? 0.1f : 0.0f)) / 2.0f;
        JigsawPieceGO.CurrentLeftBound = -(XScale + (pieceDepth > 0.0f ? 0.1f : 0.0f)) / 2.0f;
        JigsawPieceGO.CurrentRightBound = (XScale + (pieceDepth > 0.0f ? 0.1f : 0.0f)) / 2.0f;

        // Quadratic in board height. For YScale 4: -0.14*16 + 8.854*4 - 2.806 + 2 = 32.37. The
        // result also caps zoom through MaxFOV.
        Camera.main.fieldOfView = (-.14f * Mathf.Pow(YScale, 2.0f)) + (8.854f * YScale) - 2.806f + 2.0f;
        cameraMovement.MaxFOV = Camera.main.fieldOfView;
        
		JigsawGrid grid = new JigsawGrid(this.pieceWidth, this.pieceHeight, XScale, YScale, this.rotation, this.displacement, seed);
        
		// Index of the tab sample point recorded as the plug anchor. With 14 segments it is 7,
		// which is curve parameter 7 * (1/14) = 0.5.
		int plugHalfDraw = Mathf.RoundToInt(plugSmoothness / 2.0f);
		float drawStep = 1.0f / plugSmoothness;
        float sideStep = 0.0f;
        // Each piece's face sits 0.00001 further along -z than the one before, so no two faces
        // share the same z.
        float depth = -pieceDepth;

		foreach (JigsawPiece piece in grid.pieces)
		{
		    depth -= 0.00001f;

			string pieceSTR = string.Empty;
			List<Vector2> vertices = new List<Vector2>();
			List<Vector3> plugPositions = new List<Vector3>();
			List<Vector3> plugDirections = new List<Vector3>();

			// The outline goes bottomLeft, bottom edge, bottomRight, right edge, topRight, top
			// edge, topLeft, left edge. An edge with no plug adds only its corners.
			vertices.Add(piece.bottomLeft.toVector2());

			if (piece.bottom.plug != null)
			{
				// Points are spread evenly between the plug end and 1. With sideSmoothness 2 and
				// plugEnd 0.7, sideStep is 0.1, giving points 0.9 and 0.8.
				sideStep = (1.0f - piece.bottom.plugEnd) / (this.sideSmoothness + 1);

				float start = 1.0f - sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.bottom.side.lerp(start));
					start -= sideStep;
				}

				// Bottom and right edges are sampled with descending parameters and top and left
				// with ascending ones, so every edge is walked in the outline's direction.
				for (int i = plugSmoothness; i >= 0; i--)
				{
					// The midpoint sample is also the plug anchor. The direction is +y here, +x on
					// the right, -y on top and -x on the left.
					if (i == plugHalfDraw)
					{
						Vector2 pos = piece.bottom.plug.lerp(i * drawStep);
						plugPositions.Add(new Vector3(pos.x, pos.y));
						plugDirections.Add(new Vector3(0, 1, 0));
						vertices.Add(pos);
					}
					else
					{
						vertices.Add(piece.bottom.plug.lerp(i * drawStep));
					}
				}

				// Same spacing below the tab: plugStart 0.3 gives points 0.2 and 0.1.
				sideStep = piece.bottom.plugStart / (this.sideSmoothness + 1);

				start = piece.bottom.plugStart - sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.bottom.side.lerp(start));
					start -= sideStep;
				}
			}

			vertices.Add(piece.bottomRight.toVector2());

			if (piece.right.plug != null)
			{
				sideStep = (1.0f - piece.right.plugEnd) / (this.sideSmoothness + 1);

				float start = 1.0f - sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.right.side.lerp(start));
					start -= sideStep;
				}

				for (int i = plugSmoothness; i >= 0; i--)
				{
					if (i == plugHalfDraw)
					{
						Vector2 pos = piece.right.plug.lerp(i * drawStep);
						plugPositions.Add(new Vector3(pos.x, pos.y));
						plugDirections.Add(new Vector3(1, 0, 0));
						vertices.Add(pos);
					}
					else
					{
						vertices.Add(piece.right.plug.lerp(i * drawStep));
					}
				}

				sideStep = piece.right.plugStart / (this.sideSmoothness + 1);

				start = piece.right.plugStart - sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.right.side.lerp(start));
					start -= sideStep;
				}
			}

			vertices.Add(piece.topRight.toVector2());

			if (piece.top.plug != null)
			{
				sideStep = piece.top.plugStart / (this.sideSmoothness + 1);

				float start = sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.top.side.lerp(start));
					start += sideStep;
				}

				for (int i = 0; i <= plugSmoothness; i++)
				{
					if (i == plugHalfDraw)
					{
						Vector2 pos = piece.top.plug.lerp(i * drawStep);
						plugPositions.Add(new Vector3(pos.x, pos.y));
						plugDirections.Add(new Vector3(0, -1, 0));
						vertices.Add(pos);
					}
					else
					{
						vertices.Add(piece.top.plug.lerp(i * drawStep));
					}
				}

				sideStep = (1.0f - piece.top.plugEnd) / (this.sideSmoothness + 1);

				start = piece.top.plugEnd + sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.top.side.lerp(start));
					start += sideStep;
				}
			}

			vertices.Add(piece.topLeft.toVector2());

			if (piece.left.plug != null)
			{
				sideStep = piece.left.plugStart / (this.sideSmoothness + 1);

				float start = sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.left.side.lerp(start));
					start += sideStep;
				}

				for (int i = 0; i <= plugSmoothness; i++)
				{
					if (i == plugHalfDraw)
					{
						Vector2 pos = piece.left.plug.lerp(i * drawStep);
						plugPositions.Add(new Vector3(pos.x, pos.y));
						plugDirections.Add(new Vector3(-1, 0, 0));
						vertices.Add(pos);
					}
					else
					{
						vertices.Add(piece.left.plug.lerp(i * drawStep));
					}
				}

				sideStep = (1.0f - piece.left.plugEnd) / (this.sideSmoothness + 1);

				start = piece.left.plugEnd + sideStep;

				for (int i = 0; i < this.sideSmoothness; i++)
				{
					vertices.Add(piece.left.side.lerp(start));
					start += sideStep;
				}
			}

            // Letters for flat edges name the object, so a bottom-left corner piece becomes "Piece
            // bl".
            if (piece.bottom.plug == null) pieceSTR += "b";
            if (piece.right.plug == null) pieceSTR += "r";
            if (piece.left.plug == null) pieceSTR += "l";
            if (piece.top.plug == null) pieceSTR += "t";

			// The outline is one contour, tessellated with the even-odd rule into triangles (three
			// vertices per element).
			var tess = new Tess();
			var contour = new ContourVertex[vertices.Count];
			int contourIndex = 0;

            
			foreach (Vector2 vert in vertices)
			{
				contour[contourIndex].Position = new Vec3 { X = vert.x, Y = vert.y };
				contourIndex++;
			}

			tess.AddContour(contour);
			tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3);

			List<Triangle> outputTriangles = new List<Triangle>();

			for (int i = 0; i < tess.ElementCount; i++)
			{
				int index1 = tess.Elements[i * 3 + 0];
				int index2 = tess.Elements[i * 3 + 1];
				int index3 = tess.Elements[i * 3 + 2];

                // A triangle with an index of -1 is logged and dropped, not emitted.
                if (index1 == -1 || index2 == -1 || index3 == -1)
                {
                    UnityEngine.Debug.Log("Bad triangulation?");

                }
                else
                {
					outputTriangles.Add (new Triangle (new Vector2 (tess.Vertices [index1].Position.X, tess.Vertices [index1].Position.Y),
						new Vector2 (tess.Vertices [index2].Position.X, tess.Vertices [index2].Position.Y),
						new Vector2 (tess.Vertices [index3].Position.X, tess.Vertices [index3].Position.Y)));
                }
			}

			// Vertices are not shared: each triangle gets its own three, and indices just count
			// up.
			var meshVertices = new List<Vector3>();
			var indices = new List<int>();
			var uvs = new List<Vector2>();

			var endIndices = new List<int>();

            // Bounding box of the triangulated face.
            var smallestX = float.MaxValue;
            var smallestY = float.MaxValue;
            var largestX = float.MinValue;
            var largestY = float.MinValue;

			foreach (Triangle tri in outputTriangles)
			{
				if (tri.p0.x < smallestX) smallestX = tri.p0.x;
                if (tri.p0.y < smallestY) smallestY = tri.p0.y;
                if (tri.p1.x < smallestX) smallestX = tri.p1.x;
                if (tri.p1.y < smallestY) smallestY = tri.p1.y;
                if (tri.p2.x < smallestX) smallestX = tri.p2.x;
                if (tri.p2.y < smallestY) smallestY = tri.p2.y;

                if (tri.p0.x > largestX) largestX = tri.p0.x;
                if (tri.p0.y > largestY) largestY = tri.p0.y;
                if (tri.p1.x > largestX) largestX = tri.p1.x;
                if (tri.p1.y > largestY) largestY = tri.p1.y;
                if (tri.p2.x > largestX) largestX = tri.p2.x;
                if (tri.p2.y > largestY) largestY = tri.p2.y;
            }

            // After these two lines smallestX/Y hold the box centre, not the minimum: x from 2 to
            // 4 gives 3. The centre becomes the piece origin.
            smallestX += ((largestX - smallestX) / 2.0f);
            smallestY += ((largestY - smallestY) / 2.0f);

			int baseVertex = 0;

			foreach (Triangle tri in outputTriangles)
			{
                meshVertices.Add(new Vector3(tri.p0.x - smallestX, tri.p0.y - smallestY, depth));
                meshVertices.Add(new Vector3(tri.p1.x - smallestX, tri.p1.y - smallestY, depth));
                meshVertices.Add(new Vector3(tri.p2.x - smallestX, tri.p2.y - smallestY, depth));

                // UVs come from the unshifted outline coordinates scaled by the board size, so
                // they do not depend on the centring.
                uvs.Add(new Vector2(tri.p0.x / XScale, tri.p0.y / YScale));
                uvs.Add(new Vector2(tri.p1.x / XScale, tri.p1.y / YScale));
                uvs.Add(new Vector2(tri.p2.x / XScale, tri.p2.y / YScale));

				indices.Add (baseVertex + 0);
				indices.Add (baseVertex + 1);
				indices.Add (baseVertex + 2);

				baseVertex += 3;
			}

			// Side wall: each outline point adds a vertex at face depth and one at z=0, continuing
			// the vertex numbering after the face triangles.
			if (pieceDepth > 0.0f)
			{
				float xpos = 0;
				int count = 0;
				int len = vertices.Count;
				// Using <= len with the modulo repeats point 0 at the end, which closes the ring.
				for (count = 0; count <= len; count++)
				{
				    Vector2 vertex = vertices[count % vertices.Count];
                    meshVertices.Add(new Vector3(vertex.x - smallestX, vertex.y - smallestY, depth));
					// Scaling the whole vector also pushes x and y 5% out from the piece centre,
					// so the rim at z=0 is slightly wider. z stays 0.
					meshVertices.Add(new Vector3(vertex.x - smallestX, vertex.y - smallestY, 0.0f) * 1.05f);

					// The wall texture advances 0.036 in u per outline point. v runs 0 at the face
					// and 1 at the rim.
					uvs.Add(new Vector2(xpos, 0));
					uvs.Add(new Vector2(xpos, 1));
					xpos += 0.036f;

					// After the first pair, each new front/back pair forms a quad with the
					// previous pair as two triangles. baseVertex moves on by 2 per outline point.
					if (count > 0)
					{
						endIndices.Add(baseVertex + 0);
						endIndices.Add(baseVertex + 1);
						endIndices.Add(baseVertex + 2);

						endIndices.Add(baseVertex + 3);
						endIndices.Add(baseVertex + 2);
						endIndices.Add(baseVertex + 1);

						baseVertex += 2;
					}
				}
			}

			// Pieces are direct children of this object, which is what Save iterates over.
			GameObject pieceShapeObject = new GameObject("Piece " + pieceSTR);
			pieceShapeObject.transform.parent = transform;
            pieceShapeObject.transform.localPosition = new Vector3(smallestX, smallestY, 0.0f);
            var pieceMesh = pieceShapeObject.AddComponent<MeshFilter>().mesh;

			pieceMesh.Clear();
			// Submesh 0 is the face and submesh 1 the wall, which is empty when pieceDepth is 0.
			pieceMesh.subMeshCount = 2;
			pieceMesh.vertices = meshVertices.ToArray();
			pieceMesh.SetTriangles(indices.ToArray(), 0);
			pieceMesh.SetTriangles(endIndices.ToArray(), 1);
			pieceMesh.uv = uvs.ToArray();

			pieceMesh.Optimize();
			pieceMesh.RecalculateNormals();
			
			pieceShapeObject.AddComponent<MeshRenderer>().sharedMaterials = materials;
            // Passing pieces.Count before the Add below makes the id equal to the list index.
            pieceShapeObject.AddComponent<JigsawPieceGO>().setId(pieces.Count).setPiece(piece, smallestX, smallestY)
				.set3d(pieceDepth > 0f).RecalculateBounds();
			// The box is fitted to the mesh. For flat pieces it is given 0.1 of depth so raycasts
			// can hit it.
			pieceShapeObject.AddComponent<BoxCollider>();
            if (pieceDepth == 0.00f)
            {
                var collider = pieceShapeObject.GetComponent<BoxCollider>();
                collider.size = new Vector3(collider.size.x, collider.size.y, 0.1f);
            }
			pieces.Add(pieceShapeObject.GetComponent<JigsawPieceGO>());

			// Setup plugs

			for (int i = 0; i < plugPositions.Count; i++)
			{
				// The anchor is placed relative to the piece centre, which is the object's origin.
				Vector3 pos = plugPositions[i];
				Vector3 dir = plugDirections[i];
				GameObject plugAnchor = new GameObject("Plug");
				plugAnchor.transform.parent = pieceShapeObject.transform;
				plugAnchor.transform.localPosition = pos - new Vector3(smallestX, smallestY);

				var thisPlugLogic = plugAnchor.AddComponent<JigsawPlugLogic>().setId(plugs.Count);
				thisPlugLogic.direction = dir;
				plugs.Add(thisPlugLogic);
			}
		}

		DateTime plugGetStart = DateTime.Now;

		// Setup plug matches
		foreach (JigsawPlugLogic plug in plugs)
		{
			// Pairs greedily by world position. Neighbouring pieces sample the same shared tab
			// curve, so their anchors coincide. Plugs within sqrt(0.001), about 0.032 units, are
			// linked both ways. The search compares every pair of plugs.
			if (plug.matchingPlug != null)
			{
				continue;
			}

			foreach (JigsawPlugLogic otherPlug in plugs)
			{
				if (plug == otherPlug)
				{
					continue;
				}

				if (otherPlug.matchingPlug != null)
				{
					continue;
				}

				Vector3 diff = plug.transform.position - otherPlug.transform.position;
				if (diff.sqrMagnitude <= .001f)
				{
					plug.matchingPlug = otherPlug;
					otherPlug.matchingPlug = plug;
					break;
				}
			}
		}
		
		foreach (JigsawPlugLogic plug in plugs)
		{
			if (plug.matchingPlug != null)
			{
				continue;
			}

            // A plug left without a partner is only logged and stays in play.
            UnityEngine.Debug.LogError("Unmatched plug");
		}

		DateTime plugGetEnd = DateTime.Now;
		Debug.Log("Plug iteration took " + (plugGetEnd - plugGetStart).TotalMilliseconds + " ms");

	    // partLoaded is a reader already past the header and settings. It is consumed once, then
	    // closed and cleared.
	    if (GameSettings.partLoaded != null)
	    {
	        LoadPieceStructure(GameSettings.partLoaded);
	        GameSettings.partLoaded = null;
	        GameSettings.loadingStream.Close();
	        GameSettings.loadingStream = null;
	    }
	    else
	    {
			// Only the fresh-game branch reorders pieces. In the load branch, list index still
			// equals id, which LoadPieceStructure needs.
			pieces.Shuffle();
			foreach (JigsawPieceGO piece in pieces)
			{
                pieceTray.AddPiece(piece.transform, true, false);
			}
		}

        pieceTray.LayoutPieces();

		float endTime = Time.realtimeSinceStartup;
		float elapsedTime = endTime - startTime;
		Debug.Log("took " + elapsedTime);
	}

    /// <summary>
    /// Started after every drop. It waits 1.5 s, then declares a win when no JigsawPlugLogic is
    /// left in the scene. Won is checked before and after the wait because several instances can
    /// overlap. On a win it deletes the autosave, slides in the menu, records the best piece count
    /// and reveals stars.
    /// </summary>
    private IEnumerator CheckWin()
    {
        if (Won)
        {
            yield break;
        }
        
        yield return new WaitForSeconds(1.5f);

        if (Won)
        {
            yield break;
        }
        
        Debug.Log(FindObjectsOfType<JigsawPlugLogic>().Length);
        if (FindObjectOfType<JigsawPlugLogic>() == null) // Win state
        {
			if (GoogleAnalytics.instance)
			{
				GoogleAnalytics.instance.LogEvent("wingame", GameSettings.selectedID, "Win #" + GameSettings.selectedID);
				GoogleAnalytics.instance.LogScreen("Win Screen");
            }
            Debug.Log("Win");
            Won = true;
            var start = WinMenu.localPosition;

            var multiplier = 3;

            // A failed delete is ignored.
            try
            {
                File.Delete(Application.persistentDataPath+"/"+"autosave"+".ljs");
            }
            catch (Exception)
            {
            }

            // i grows by three times the frame time, so the slide lasts about 1/3 s.
            for (float i = 0; i < 1.0f; i += Time.deltaTime * multiplier)
            {
                WinMenu.localPosition = Vector3.Lerp(start, WinMenuFinalPosition, ScaleFuncs.CubicEaseOut(i));
                yield return new WaitForEndOfFrame();
            }
            
            WinMenu.localPosition = WinMenuFinalPosition;

			if (GameFeatures.instance != null && GameFeatures.instance.ContactForm)
			{
				ThanksScreen.SetActive(true);
			}

            // A 20x20 puzzle is 400 pieces and earns all three stars. 10x10 is exactly 100, which
            // is not above 100, so it earns one.
            var numPieces = GameSettings.pieceHeight * GameSettings.pieceWidth;
            var prefKey = "best" + GameSettings.selectedID;

            var lastBest = 0;

            if (PlayerPrefs.HasKey(prefKey))
            {
                lastBest = PlayerPrefs.GetInt(prefKey);
            }

            // The stored value is the larger of the previous best and this puzzle's piece count.
            if (numPieces > lastBest)
            {
                lastBest = numPieces;
            }

            PlayerPrefs.SetInt(prefKey, lastBest);

            yield return new WaitForSeconds(0.5f);

            Stars[0].AnimationTime = 0;
            Stars[0].gameObject.SetActive(true);

            if (numPieces > 100)
            {
                yield return new WaitForSeconds(0.2f);
                Stars[1].AnimationTime = 0;
                Stars[1].gameObject.SetActive(true);
            }

            if (numPieces > 300)
            {
                yield return new WaitForSeconds(0.2f);
                Stars[2].AnimationTime = 0;
                Stars[2].gameObject.SetActive(true);
            }
        }
    }

    private void onTransitionComplete()
    {
		// Loads the first scene in the build list.
		Application.LoadLevel(0);
    }

    /// <summary>
    /// Moves y linearly from its starting value to targetY over the given number of frames. The
    /// last step uses (frames)/frames = 1, so it ends exactly on target. With 10 frames, t runs 0.1
    /// to 1.0.
    /// </summary>
    private IEnumerator TweenTransformY(int frames, Transform transform, float targetY)
    {
		float start = transform.position.y;

        for (var i = 0; i < frames; i++)
        {
            yield return new WaitForEndOfFrame();
            var pos = transform.position;
            pos.y = Mathf.Lerp(start, targetY, (i + 1) / (float)frames);
            transform.position = pos;
        }
    }

    /// <summary>
    /// Same as TweenTransformY, but on the x axis.
    /// </summary>
    private IEnumerator TweenTransformX(int frames, Transform transform, float targetX)
    {
        float start = transform.position.x;

        for (var i = 0; i < frames; i++)
        {
            yield return new WaitForEndOfFrame();
            var pos = transform.position;
            pos.x = Mathf.Lerp(start, targetX, (i + 1) / (float)frames);
            transform.position = pos;
        }
    }

	void Update()
	{
	    if (GameSettings.paused)
	    {
	        return;
	    }

		// Two or more touches skip all handling, so a held piece or a pan stays as it is.
		if (Input.touches.Length > 1)
		{
			return;
		}

        // -1 means no pointer. This branch only uses the values after a touch or button has set
        // them.
        float x1 = -1;
        float y1 = -1;

        if (Input.touches.Length > 0)
        {
            x1 = Input.touches[0].position.x;
            y1 = Input.touches[0].position.y;
        } 
        else if (Input.GetMouseButton(0))
        {
            x1 = Input.mousePosition.x;
            y1 = Input.mousePosition.y;
        }
        else
        {
	        // On release after a pan, a camera within 0.5 of x=0 and within 1 of y=0 eases x back
	        // to 0 over 10 frames. The y check is mirrored, and both can fire.
	        if (DraggingStage && Mathf.Abs(Camera.main.transform.position.x) < 0.5f)
	        {
	            if (Mathf.Abs(Camera.main.transform.position.y) < 1.0f)
	            {
                    Debug.Log("TX");
                    StartCoroutine(TweenTransformX(10, Camera.main.transform, 0));
	            }
	        }

            if (DraggingStage && Mathf.Abs(Camera.main.transform.position.y) < 0.5f)
            {
                if (Mathf.Abs(Camera.main.transform.position.x) < 1.0f)
                {
                    Debug.Log("TY");
					StartCoroutine(TweenTransformY(10, Camera.main.transform, 0));
                }
            }

        	DraggingStage = false;
            if (Dragging != null)
            {
                // A piece released on the tray layer goes back to the tray: no join attempt, no
                // win check, no save.
                if (Dragging.gameObject.layer == PieceTray.TRAY_LAYER)
                {
                    Debug.Log("Drop in tray");
                    pieceTray.AddPiece(Dragging.transform, false, true);
                    StopDraggingPiece();

                    pieceTray.allowHandleInput = true;
                    return;
                }

                // Includes plugs of pieces already merged under the held one.
                JigsawPlugLogic[] plugs = Dragging.GetComponentsInChildren<JigsawPlugLogic>();

                int matches = 0;

                foreach (JigsawPlugLogic plug in plugs)
                {
                    if (plug.AttemptJoin())
                    {
						// Sound plays only when "sound" is 1. 3D pieces play it 0.2 s later.
						if (PlayerPrefs.GetInt("sound") == 1)
						{
							if (pieceDepth == 0.00f)
							{
                                this.ConnectSound.mute = false;
								this.ConnectSound.Play();
							}
							else
							{
                                this.ConnectSound.mute = false;
								this.ConnectSound.PlayDelayed(0.2f);
							}
						}
                        matches++;

                        if (SnapEffect != null)
                        {
                            Transform snap = (Transform)Instantiate(SnapEffect);
                            snap.position = plug.transform.position + new Vector3(0, 0, -0.25f);
                        }
                    }
                }

                // Drop runs only when nothing joined.
                if (matches == 0)
                {
                    Dragging.Drop();
                }

                StartCoroutine("CheckWin");

                StopDraggingPiece();
                pieceTray.allowHandleInput = true;
				// Every drop outside the tray autosaves. Save does nothing once the game is won.
				Save ("autosave");
			}
            return;
        }

		Ray ray = Camera.main.ScreenPointToRay(new Vector2(x1, y1));

		RaycastHit hit;

        // The tray can hand over a piece through passDrag. A zero DragOffset puts the piece's
        // origin at the pointer hit.
        if (pieceTray.passDrag != null)
        {
            var piece = pieceTray.passDrag.gameObject.GetComponent<JigsawPieceGO>();

            if (piece != null)
            {
                DragOffset = new Vector3(0,0,0);
                StartDraggingPiece(piece);
                pieceTray.allowHandleInput = false;
            }

            pieceTray.passDrag = null;
        }

        // While the tray owns input and no piece is held, this frame is left to the tray.
        if (!Dragging && pieceTray.handlingInput)
        {
            DraggingStage = false;
            pieceTray.allowHandleInput = true;
            return;
        }

        // Camera movement takes priority: any held piece is released and panning stops.
        if (cameraMovement.isHandlingInput())
        {
            DraggingStage = false;
            StopDraggingPiece();
            pieceTray.allowHandleInput = true;
            return;
        }

		if (DraggingStage)
		{
			// Mask 256 selects layer 8 only. The pan and drag rays measure against that layer.
			if (!Physics.Raycast(ray, out hit, 500, 256))
			{
				return;
			}

			Debug.DrawLine(ray.origin, hit.point, Color.blue);
			Debug.DrawLine(MouseStartOffset, hit.point, Color.green);
			
			// The camera moves opposite to the pointer's world delta, so the board stays under the
			// finger. Example: a hit 1 unit right of the start point moves the camera 1 unit left.
			Camera.main.transform.position = CameraStartOffset + MouseStartOffset - hit.point;
			Vector3 cPos = Camera.main.transform.position;
			if (cPos.x < -Frame.transform.localScale.x / 2.0f)
			{
				cPos.x = -Frame.transform.localScale.x / 2.0f;
			}
			if (cPos.x > Frame.transform.localScale.x / 2.0f)
			{
				cPos.x = Frame.transform.localScale.x / 2.0f;
			}
			if (cPos.y < -Frame.transform.localScale.y / 2.0f)
			{
				cPos.y = -Frame.transform.localScale.y / 2.0f;
			}
			if (cPos.y > Frame.transform.localScale.y / 2.0f)
			{
				cPos.y = Frame.transform.localScale.y / 2.0f;
			}
			Camera.main.transform.position = cPos;
            if (Input.touches.Length > 0)
            {
                x1 = Input.touches[0].position.x;
                y1 = Input.touches[0].position.y;
            }
            else if (Input.GetMouseButton(0))
            {
                x1 = Input.mousePosition.x;
                y1 = Input.mousePosition.y;
            }
            // Re-casting from the moved camera resets the baseline, so the next frame measures
            // only new movement.
            ray = Camera.main.ScreenPointToRay(new Vector2(x1, y1));

            if (!Physics.Raycast(ray, out hit, 500, 256))
            {
                return;
            }

            Debug.DrawLine(ray.origin, hit.point, Color.cyan);

			CameraStartOffset = Camera.main.transform.position;
			MouseStartOffset = hit.point;
        }
        else if (Dragging != null)
        {
            if (!Physics.Raycast(ray, out hit, 100f, 256))
            {
                return;
            }

            // LAYER_BOTTOM_WORLD marks the dragged piece and its children. StopDraggingPiece resets
            // them to 0.
            Dragging.gameObject.layer = (int)ObjectLayer.LAYER_BOTTOM_WORLD;

            Ray ray2 = GUICamera.ScreenPointToRay(new Vector2(x1, y1));

            RaycastHit hitUI;

            // Only single pieces (tag not "compound") over the tray, found with the GUI camera
            // ray, are placed in the tray. Groups always stay on the board.
            if (Dragging.tag != "compound" && Physics.Raycast(ray2, out hitUI, 100.0f, (1 << PieceTray.TRAY_LAYER)))
            {
                pieceTray.SetPieceAt(Dragging.transform, hitUI.point);
            }
            else
            {
                var point = hit.point + DragOffset;
                // Keeps the piece's own z. Only x and y follow the pointer.
                point.z = Dragging.transform.position.z;
                Dragging.transform.position = point;
				Dragging.transform.localScale = Vector3.one;

                Debug.DrawLine(hit.point, hit.point - (Vector3.forward * 10.0f), Color.red);
            }
		}
		else
		{
			// No piece is held: the ray is tested against all layers to decide between grabbing
			// and panning.
			if (!Physics.Raycast(ray, out hit, 100f))
			{
				return;
			}

			JigsawPieceGO piece = hit.collider.gameObject.GetComponent<JigsawPieceGO>();

            if (piece == null)
            {
                // Missing every piece starts a pan, with its baseline taken on layer 8.
                if (!Physics.Raycast(ray, out hit, 500, 256))
                {
                    return;
                }
                
                MouseStartOffset = hit.point;
                CameraStartOffset = Camera.main.transform.position;
                DraggingStage = true;

                return;
            }

			// A hit on a piece merged into another grabs the parent, so the whole group moves.
			JigsawPieceGO outerPiece = piece.transform.parent.GetComponent<JigsawPieceGO>();

			if (outerPiece != null)
			{
				piece = outerPiece;
			}

			if (piece.locked)
			{
				return;
			}

            StartDraggingPiece(piece);

			// Stores the grab point, so the piece does not jump to centre on the pointer.
			DragOffset = Dragging.transform.position - hit.point;

            // Tray input stays off until the piece is released.
            pieceTray.allowHandleInput = false;

            Debug.DrawLine(hit.point, hit.point - (Vector3.forward * 10.0f), Color.red);
		}
	}

    /// <summary>
    /// Only objects still on LAYER_BOTTOM_WORLD are reset, so a piece moved to the tray layer
    /// keeps that layer.
    /// </summary>
    private void StopDraggingPiece()
    {
        // No-op when nothing is held, so release paths can call it without checking.
        if (Dragging == null)
        {
            return;
        }

        if (Dragging.gameObject.layer == (int)ObjectLayer.LAYER_BOTTOM_WORLD)
        {
            Dragging.gameObject.layer = 0;
        }

        for (int i = 0; i < Dragging.transform.childCount; i++)
        {
            if (Dragging.transform.GetChild(i).gameObject.layer != (int)ObjectLayer.LAYER_BOTTOM_WORLD)
            {
                continue;
            }

            Dragging.transform.GetChild(i).gameObject.layer = 0;
        }

        Dragging = null;
    }

    /// <summary>
    /// Marks the piece and its direct children with LAYER_BOTTOM_WORLD (grandchildren are not
    /// changed), then calls PickUp on the piece.
    /// </summary>
    private void StartDraggingPiece(JigsawPieceGO piece)
    {
        Dragging = piece;
        Dragging.gameObject.layer = (int)ObjectLayer.LAYER_BOTTOM_WORLD;

        for (int i = 0; i < Dragging.transform.childCount; i++)
        {
            Dragging.transform.GetChild(i).gameObject.layer = (int)ObjectLayer.LAYER_BOTTOM_WORLD;
        }

        Dragging.PickUp();
    }
}
