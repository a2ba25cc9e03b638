/*
 * Looks up named tuning values in an array set in the inspector. It scans the array in order and
 * converts the first entry whose name matches. A missing name gives 0, false or an empty string,
 * while a stored value that is not a valid number makes the parse throw.
 */
using UnityEngine;

public class LJTweakables : MonoBehaviour
{
	public LJTweakableDef[] definitions;
	
	public int getInt(string name)
	{
		foreach( LJTweakableDef def in definitions)
		{
			if (def.name == name){
				return def.getAsInt();
			}
		}
		return 0;
	}
	
	public float getFloat(string name)
	{
		foreach( LJTweakableDef def in definitions)
		{
			if (def.name == name){
				return def.getAsFloat();
			}
		}
		return 0;
	}
	
	public bool getBool(string name)
	{
		foreach( LJTweakableDef def in definitions)
		{
			if (def.name == name){
				return def.getAsBool();
			}
		}
		return false;
	}
	
	
	public string getString(string name)
	{
		foreach( LJTweakableDef def in definitions)
		{
			if (def.name == name){
				return def.getAsString();
			}
		}
		return "";
	}
}
