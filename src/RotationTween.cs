/*
 * Blends the local rotation from a start to a target orientation by slerping with an animation
 * curve sampled at the elapsed time, and can remove itself after destroyTime.
 */
using UnityEngine;

public class RotationTween : MonoBehaviour {
	public Vector3 startRotation;
	public bool inheritStartRotation;
	public Vector3 targetRotation;
	public AnimationCurve tweenTime;

	public float currentTime;
	public float destroyTime;

	private Quaternion _start;
	private Quaternion _end;

	void Start () {
		if (inheritStartRotation) {
			startRotation = transform.localEulerAngles;
		}
		_start = Quaternion.Euler(startRotation);
		_end = Quaternion.Euler(targetRotation);
	}

	// Update is called once per frame
	void Update () {
		currentTime += Time.deltaTime;
		if (destroyTime > 0 && currentTime > destroyTime) {
			// Removes only this component, and the rotation below is still applied for this frame.
			Destroy(this);
		}
		transform.localRotation = Quaternion.Slerp(_start, _end, tweenTime.Evaluate(currentTime));
	}
}
