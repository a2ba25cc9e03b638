// Plain stand-ins for the ad service and the analytics plug-in: they log what they are asked and
// show or send nothing.
using UnityEngine;

public static class AdLogic
{
	public static void ShowInterstitial() { Debug.Log("Ad: interstitial not shown (stand-in)"); }
}

public class GoogleAnalytics : MonoBehaviour
{
	public static GoogleAnalytics instance;

	void Awake() { instance = this; }

	public void LogScreen(string title) { Debug.Log("Analytics screen: " + title); }
	public void LogEvent(string category, int id, string label) { Debug.Log("Analytics event: " + category + " " + id + " " + label); }
}
