/*
 * Pushes the 2D rigidbody with the same force at start and every frame, logging its speed each
 * frame.
 */
using UnityEngine;

public class TestImpulse : MonoBehaviour {
	public Vector2 impulse;
	
	void Start () {
		this.rigidbody2D.AddForce (impulse);
	}
	
	
	void Update () {
		this.rigidbody2D.AddForce (impulse);
		Debug.Log ("My velocity is: " + this.rigidbody2D.velocity.magnitude);
	}
}
