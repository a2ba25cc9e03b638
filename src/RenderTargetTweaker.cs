/*
 * Fixes the camera's aspect at 0.728 from Start onward, so it no longer follows the screen.
 */
using UnityEngine;

public class RenderTargetTweaker : MonoBehaviour {

	void	Start()
	{
		camera.aspect = 0.728f;
	}

	void	Update()
	{
	}
}
