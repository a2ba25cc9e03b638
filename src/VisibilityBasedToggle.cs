/*
 * Shows ObjectToToggle while this object's renderer is seen by any camera, and hides it otherwise.
 */
using UnityEngine;

public class VisibilityBasedToggle : MonoBehaviour
{	
	public	GameObject	ObjectToToggle;

	void	OnBecameVisible()
	{
		ObjectToToggle.SetActive(true);
	}

	void	OnBecameInvisible()
	{
		ObjectToToggle.SetActive(false);
	}
}
