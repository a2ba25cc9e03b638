using UnityEngine;

/// <summary>
/// A knob dragged along a track from trackStart to trackEnd (its parent's local x). currentPercent
/// is its place on the track and currentValue the matching value between min and max.
/// </summary>
public class SliderButton : MonoBehaviour
{
	public float min;
	public float max = 1;
	public float trackStart = -1;
	public float trackEnd = 1;
	public float currentPercent;
	public float currentValue;

	void Awake()
	{
		SetPercent((transform.localPosition.x - trackStart) / (trackEnd - trackStart));
	}

	void OnMouseDrag()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		Vector3 point = ray.GetPoint((transform.position.z - ray.origin.z) / ray.direction.z);
		if (transform.parent != null)
		{
			point = transform.parent.InverseTransformPoint(point);
		}
		SetPercent((point.x - trackStart) / (trackEnd - trackStart));
	}

	void SetPercent(float percent)
	{
		currentPercent = Mathf.Clamp01(percent);
		currentValue = min + (max - min) * currentPercent;
		Vector3 local = transform.localPosition;
		local.x = trackStart + (trackEnd - trackStart) * currentPercent;
		transform.localPosition = local;
	}
}
