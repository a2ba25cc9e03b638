/*
 * Sets a uniform local scale each frame from a curve sampled at the elapsed time.
 */
using UnityEngine;

public class ScaleTween : MonoBehaviour {

	public AnimationCurve localScale;
	public float currentTime;

	void Update () {
		currentTime += Time.deltaTime;
		float p = localScale.Evaluate (currentTime);
		transform.localScale = new Vector3 (p,p,p);
	}
}
