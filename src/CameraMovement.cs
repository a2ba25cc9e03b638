using UnityEngine;

/// <summary>
/// Zooms the camera it sits on by the mouse wheel and by a two-finger pinch, keeping the field of
/// view within [MinFOV, MaxFOV].
/// </summary>
public class CameraMovement : MonoBehaviour
{
	public float MaxFOV = 60;
	public float MinFOV = 15;
	public float WheelSpeed = 20;

	bool pinching;
	float pinchStartDistance;
	float pinchStartFOV;

	public bool isHandlingInput()
	{
		return pinching;
	}

	void Update()
	{
		if (Input.touches.Length == 2)
		{
			float distance = (Input.touches[0].position - Input.touches[1].position).magnitude;
			if (!pinching)
			{
				pinching = true;
				pinchStartDistance = distance;
				pinchStartFOV = camera.fieldOfView;
			}
			else if (distance > 0)
			{
				camera.fieldOfView = pinchStartFOV * pinchStartDistance / distance;
			}
		}
		else
		{
			pinching = false;
		}

		camera.fieldOfView = Mathf.Clamp(camera.fieldOfView - Input.GetAxis("Mouse ScrollWheel") * WheelSpeed, MinFOV, MaxFOV);
	}
}
