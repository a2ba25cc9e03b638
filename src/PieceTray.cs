using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The strip of loose pieces seen by the GUI camera. Its BoxCollider, on layer 10 like everything
/// it holds, spans the strip; pieces sit shrunk in slots along it and stay children of the
/// JigsawPieceCreator. Pressing the strip scrolls it; a piece pressed and pulled up past the strip
/// leaves it for the board and is handed over in passDrag. It must update before the creator.
/// </summary>
public class PieceTray : MonoBehaviour
{
	public const int TRAY_LAYER = 10;

	public Camera GUICamera;
	public float SlotSize = 1.28f;

	public bool handlingInput;
	public bool allowHandleInput = true;
	public Transform passDrag;

	List<Transform> pieces = new List<Transform>();
	float scroll;
	float pressX;
	float scrollAtPress;
	Transform held;

	Bounds Strip
	{
		get { return GetComponent<BoxCollider>().bounds; }
	}

	float FirstSlotX
	{
		get { return Strip.min.x + SlotSize / 2 + scroll; }
	}

	public void AddPiece(Transform piece, bool atEnd, bool layout)
	{
		pieces.Remove(piece);
		int at = pieces.Count;
		if (!atEnd)
		{
			at = Mathf.Clamp(Mathf.RoundToInt((piece.position.x - FirstSlotX) / SlotSize), 0, pieces.Count);
		}
		pieces.Insert(at, piece);
		Shrink(piece);
		piece.GetComponent<JigsawPieceGO>().PickUp();

		if (layout)
		{
			LayoutPieces();
		}
	}

	public void LayoutPieces()
	{
		Bounds strip = Strip;
		for (int i = 0; i < pieces.Count; i++)
		{
			pieces[i].position = new Vector3(FirstSlotX + i * SlotSize, strip.center.y, strip.min.z - 0.5f);
		}
	}

	/// <summary>
	/// Shows a piece dragged over the strip at the pointer's place in it.
	/// </summary>
	public void SetPieceAt(Transform piece, Vector3 point)
	{
		Bounds strip = Strip;
		Shrink(piece);
		piece.position = new Vector3(point.x, strip.center.y, strip.min.z - 0.5f);
	}

	void Shrink(Transform piece)
	{
		SetLayer(piece, TRAY_LAYER);
		Vector3 size = piece.GetComponent<JigsawPieceGO>().bounds.size;
		piece.localScale = Vector3.one * (SlotSize * 0.8f / Mathf.Max(size.x, size.y));
		piece.localRotation = Quaternion.identity;
	}

	static void SetLayer(Transform piece, int layer)
	{
		piece.gameObject.layer = layer;
		foreach (Transform child in piece)
		{
			child.gameObject.layer = layer;
		}
	}

	void Update()
	{
		bool pressed = Input.touches.Length > 0 || Input.GetMouseButton(0);
		Vector3 pointer = Input.touches.Length > 0 ? (Vector3)Input.touches[0].position : Input.mousePosition;

		if (!pressed || !allowHandleInput || Input.touches.Length > 1)
		{
			handlingInput = false;
			held = null;
			return;
		}

		if (!handlingInput)
		{
			RaycastHit hit;
			if (!Input.GetMouseButtonDown(0) || !Physics.Raycast(GUICamera.ScreenPointToRay(pointer), out hit, 100f, 1 << TRAY_LAYER))
			{
				return;
			}
			handlingInput = true;
			pressX = pointer.x;
			scrollAtPress = scroll;
			held = pieces.Contains(hit.collider.transform) ? hit.collider.transform : null;
			return;
		}

		if (held != null && pointer.y > GUICamera.WorldToScreenPoint(Strip.max).y)
		{
			PullOut(held, pointer);
			return;
		}

		float worldPerPixel = 2 * GUICamera.orthographicSize / Screen.height;
		float overflow = Mathf.Max(0, pieces.Count * SlotSize - Strip.size.x);
		scroll = Mathf.Clamp(scrollAtPress + (pointer.x - pressX) * worldPerPixel, -overflow, 0);
		LayoutPieces();
	}

	void PullOut(Transform piece, Vector3 pointer)
	{
		pieces.Remove(piece);
		SetLayer(piece, 0);
		piece.localScale = Vector3.one;

		RaycastHit hit;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(pointer), out hit, 500, 256))
		{
			piece.position = new Vector3(hit.point.x, hit.point.y, 0);
		}

		passDrag = piece;
		handlingInput = false;
		held = null;
		LayoutPieces();
	}
}
