/*
 * Turns the preview piece toward targetRotation while the slider is being dragged, and back to
 * originalRotation otherwise.
 */
using UnityEngine;

public class PiecePreviewFlipOnSlide : MonoBehaviour
{
	public	UISlider	slider;
	public	Vector3		targetRotation;
	public	Vector3		originalRotation;

	Quaternion target;
	Quaternion original;

	void	Start()
	{
		// The Euler angles are converted once, so editing the Vector3 fields after Start has no
		// effect.
		target = Quaternion.Euler(targetRotation);
		original = Quaternion.Euler(originalRotation);
	}

	void	Update()
	{
		Quaternion goal = slider.isChanging ? target : original;
		// Each frame covers 14% of the remaining turn, so the speed depends on the frame rate.
		transform.localRotation = Quaternion.Slerp(transform.localRotation, goal, 0.14f);
	}
}
