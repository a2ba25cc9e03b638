using System;
using UnityEngine;

/// <summary>
/// A modal question with buttons. Choose(i) calls back with the button's index and closes it.
/// </summary>
public class LDialog : MonoBehaviour
{
	public string[] buttons;
	Action<int> onChosen;

	public static LDialog Create(string title, string message, string[] buttons, Action<int> onChosen)
	{
		GameObject go = new GameObject("LDialog");
		go.AddComponent<UILabel>().text = title + "\n" + message + "\n[" + string.Join("] [", buttons) + "]";
		LDialog dialog = go.AddComponent<LDialog>();
		dialog.buttons = buttons;
		dialog.onChosen = onChosen;
		return dialog;
	}

	public void Choose(int button)
	{
		Destroy(gameObject);
		onChosen(button);
	}
}
