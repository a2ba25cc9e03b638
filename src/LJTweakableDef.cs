using System;


////////////////////////////////////////////////////////////////////////////////
// This is actually a small library in its own right, and is meant to
// expose a bunch of variables that would not be exposed normally by default in unity.
////////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class LJTweakableDef
{
	[System.Serializable]
	public enum InputType
	{
		String,
		Int,
		Float,
	};
	
	public string name;
	public InputType inputType;
	public float min;
	public float max;
	public string currentValue;
	
	public string getAsString()
	{
		return currentValue;
	}
	
	public int getAsInt()
	{
		// int.Parse and float.Parse throw when currentValue is not a valid number.
		return int.Parse(currentValue);
	}
	
	public float getAsFloat()
	{
		return float.Parse(currentValue);
	}
	
	public bool getAsBool()
	{
		// Only the exact lowercase "true", "yes" or "1" count as true; anything else is false.
		return currentValue == "true" || currentValue == "yes" || currentValue == "1";
	}
}
