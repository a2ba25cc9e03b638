// Stand-in for the NGUI menu library: widgets keep their size, text and texture; toggles and
// sliders keep a value and fire onChange; tweeners move between two positions; EventDelegate calls
// its target's method by name. Nothing is drawn.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public void Execute()
	{
		if (target == null) return;
		MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		try { m.Invoke(target, null); }
		catch (TargetInvocationException e) { throw e.InnerException; }
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}
}

public class UIWidget : MonoBehaviour
{
	public int width = 100, height = 100;
}

public class UISprite : UIWidget { }

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool state;

	public bool value { get { return state; } set { Set(value); } }

	/// <summary>Changes the state and fires onChange when it differs.</summary>
	public void Set(bool value)
	{
		if (state == value) return;
		state = value;
		EventDelegate.Execute(onChange);
	}
}

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool isChanging;
	float current;

	public float value
	{
		get { return current; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == current) return;
			current = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIScrollView : MonoBehaviour { }

public class UITable : MonoBehaviour { }

/// <summary>Plays forward or back over duration seconds while enabled.</summary>
public class UITweener : MonoBehaviour
{
	public float tweenFactor;
	public float duration = 1;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float direction;

	/// <summary>Plays the other way; a tween that has not played yet plays forward.</summary>
	public void Toggle()
	{
		direction = direction == 0 ? 1 : -direction;
		enabled = true;
	}

	void Update()
	{
		if (direction == 0) direction = 1;
		tweenFactor = Mathf.Clamp01(tweenFactor + direction * Time.deltaTime / duration);
		Apply(tweenFactor);
		if (tweenFactor == (direction > 0 ? 1 : 0))
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	protected virtual void Apply(float factor) { }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	protected override void Apply(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public static class NGUITools
{
	/// <summary>A copy of the prefab as a child of parent, at its local origin and on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}
}
