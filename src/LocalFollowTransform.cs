/*
 * Each LateUpdate, after Update has moved things, local position becomes the target's world
 * position times Multiplier plus Offset: (2,0,0) with Multiplier 0.5 and Offset (0,1,0) gives
 * (1,1,0).
 */
using UnityEngine;

public class LocalFollowTransform : MonoBehaviour
{

	public	Transform	GlobalTarget;
	public	Vector3		Offset;
	public	float		Multiplier;

	void LateUpdate()
	{
		transform.localPosition = GlobalTarget.transform.position * Multiplier + Offset;
	}
}
