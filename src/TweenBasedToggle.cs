/*
 * Shows ObjectToToggle only when the tween is past 0.9 of its way, and acts only when CheckTweener
 * is called.
 */
using UnityEngine;

public class TweenBasedToggle : MonoBehaviour
{
	public UITweener Tweener;
	public GameObject ObjectToToggle;

	public	void	CheckTweener()
	{
		if(Tweener.tweenFactor > 0.9)
		{
			ObjectToToggle.SetActive(true);
		} else {
			ObjectToToggle.SetActive(false);
		}
	}
}
