/*
 * Runs the main menu. It publishes itself in the static CurrentInstance during Start so other menu
 * components can call it, and it keeps four groups of option toggles in step with the PlayerPrefs
 * keys music, sound, 3d and tilt. It loads the chosen image into GameSettings and onto the piece
 * preview. LoadGame checks a save file's header, leaves the stream open in GameSettings, and
 * starts the game once the saved image has loaded; Awake mutes or loads the menu music.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MenuSceneLogic : MonoBehaviour
{
	private const uint MAGIC = 0x75265533;
	private const int SAVE_VERSION = 1;

	/// <summary>
	/// Set in Start, not Awake, so it does not point to this object until this object's Start has
	/// run.
	/// </summary>
	public	static	MenuSceneLogic	CurrentInstance;

	public	UIToggle[]	Music;
	public	UIToggle[]	SoundEffects;
	public	UIToggle[]	RaisedPieces;
	public 	UIToggle[]	PieceTilting;
	public	GameObject	EdgeStyleSlider;

	public	Renderer	PiecePreview;

	/// <summary>
	/// True while this class sets toggles itself, so UpdateOptions ignores those changes and does
	/// not treat them as clicks.
	/// </summary>
	bool Locked;
	/// <summary>
	/// Makes the next finished preview load call StartGame; only LoadGame sets it.
	/// </summary>
	bool BootGameOnceLoaded;

	void	Start()
	{
		CurrentInstance = this;

		RegisterCallbacks(RaisedPieces);
		RegisterCallbacks(PieceTilting);
		RegisterCallbacks(SoundEffects);
		RegisterCallbacks(Music);

		// Missing keys default to 1, so every option starts switched on.
		if(!PlayerPrefs.HasKey("music"))
		{
			PlayerPrefs.SetInt("music", 1);
		}
		if(!PlayerPrefs.HasKey("sound"))
		{
			PlayerPrefs.SetInt("sound", 1);
		}
		if(!PlayerPrefs.HasKey("3d"))
		{
			PlayerPrefs.SetInt("3d", 1);
		}
		if(!PlayerPrefs.HasKey("tilt"))
		{
			PlayerPrefs.SetInt("tilt", 1);
		}

		SetCheckboxes("music", Music);
		SetCheckboxes("sound", SoundEffects);
		SetCheckboxes("3d", RaisedPieces);
		SetCheckboxes("tilt", PieceTilting);
		OnSettingChanged();
	}

	void	Awake()
	{
		AudioSource[] sources = FindObjectsOfType<AudioSource>();
		foreach(AudioSource source in sources)
		{
			if(source.gameObject.tag == "Music")
			{
				if(source.clip == null)
				{
					// Each Music source without a clip starts its own load; a later load stops at
					// the first source that already has a clip.
					StartCoroutine(__LoadMusic());
				}

				// Awake runs before Start writes the defaults, so a missing key falls back to 1,
				// unmuted.
				source.mute = PlayerPrefs.GetInt("music", 1) == 0;
			}
		}

		AdLogic.ShowInterstitial();
	}

	/// <summary>
	/// The toggles are inverted: a setting stored as 1 shows as an unchecked toggle, so
	/// EnableToggle sets false and DisableToggle sets true.
	/// </summary>
	void	EnableToggle(UIToggle toggle)
	{
		Locked = true;
		toggle.Set(false);
		Locked = false;
	}

	void	DisableToggle(UIToggle toggle)
	{
		Locked = true;
		toggle.Set(true);
		Locked = false;
	}

	void CallMultiple(Action<UIToggle> action, UIToggle[] Toggles)
	{
		for(int i = 0; i < Toggles.Length; i++)
		{
			action(Toggles[i]);
		}
	}

	void	RegisterCallbacks(UIToggle[] Toggles)
	{
		for(int i = 0; i < Toggles.Length; i++)
		{
			// The delegate names the method as a string, so renaming UpdateOptions breaks every
			// option toggle.
			Toggles[i].onChange.Add(new EventDelegate(this, "UpdateOptions"));
		}
	}

	public	void StartGame()
	{
		// Loads scene index 1 of the build settings.
		Application.LoadLevel(1);
	}

	public	void	Quit()
	{
		Application.Quit();
	}

	public	void	LoadGame(string file)
	{
		Debug.Log(file);

		// A good header leaves the stream open in GameSettings after this method returns.
		GameSettings.loadingStream = File.OpenRead(file);

		// The reader is not disposed, because disposing a BinaryReader closes the stream that
		// GameSettings keeps.
		BinaryReader reader = new BinaryReader(GameSettings.loadingStream);

		// A file under 8 bytes cannot hold the magic number and the version, so it is rejected
		// before anything is read.
		if(GameSettings.loadingStream.Length < 8 || reader.ReadUInt32() != MAGIC)
		{
			Debug.LogError("Invalid save file");
			GameSettings.loadingStream.Close();
			return;
		}

		int version = reader.ReadInt32();

		// Any version up to SAVE_VERSION is accepted, older ones included.
		if(version > SAVE_VERSION)
		{
			Debug.LogError("Save version too high!");
			GameSettings.loadingStream.Close();
			return;
		}

		GameSettings.Load(reader);

		// Hack
		BootGameOnceLoaded = true;
		// The preview coroutine sees BootGameOnceLoaded and starts the game once the image is in.
		SelectGameImage(GameSettings.selectedID);
	}

	public	void	UpdateOptions()
	{
		if(Locked)
			return;

		CheckSettingChanged("music", Music);
		CheckSettingChanged("sound", SoundEffects);
		CheckSettingChanged("3d", RaisedPieces);
		CheckSettingChanged("tilt", PieceTilting);
	}

	void	CheckSettingChanged(string setting, UIToggle[] toggles)
	{
		// toggled is the value every toggle should show for the stored setting. A toggle that
		// differs has been clicked, so the setting flips: if music is 1, the toggles should be
		// false; a clicked one is true, so music becomes 0 and the rest of the group is set to
		// match.
		bool toggled = PlayerPrefs.GetInt(setting) != 1;
		for(int i = 0; i < toggles.Length; i++)
		{
			if(toggles[i].value != toggled)
			{
				Debug.Log(setting + " changed");

				PlayerPrefs.SetInt(setting, toggled ? 1 : 0);
				PlayerPrefs.Save();

				OnSettingChanged();
				SetCheckboxes(setting, toggles);

				if(setting == "music")
				{
					AudioSource[] sources = FindObjectsOfType<AudioSource>();
					foreach(AudioSource source in sources)
					{
						if(source.gameObject.tag == "Music")
						{
							source.mute = PlayerPrefs.GetInt("music") == 0;
						}
					}
				}

				// Only the first differing toggle counts, since the whole group was just
				// re-synced.
				return;
			}
		}
	}

	void	SetCheckboxes(string setting, UIToggle[] toggles)
	{
		if(PlayerPrefs.GetInt(setting) == 1)
		{	
			CallMultiple(EnableToggle, toggles);
		}
		else
		{
			CallMultiple(DisableToggle, toggles);
		}
	}

	public	void	SelectGameImage(int id)
	{
		StartCoroutine(__LoadPreviewImage(id));
	}

	void	OnSettingChanged()
	{
		// The edge-style slider is shown only while raised pieces are on.
		EdgeStyleSlider.SetActive(PlayerPrefs.GetInt("3d") == 1);
		GameSettings.enableTilt = PlayerPrefs.GetInt("tilt") == 1;
	}

	IEnumerator	__LoadPreviewImage(int id)
	{
		// id indexes JigsawLoader.SceneDimensions and LiveDefinitions directly, so it must lie
		// within their range.
		GameSettings.selectedID = id;
		GameSettings.selectedImageDimensions = JigsawLoader.SceneDimensions[id];
		GameSettings.liveDefinition = JigsawLoader.LiveDefinitions[id];

		string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "images/" + id.ToString() + ".jpg");
		if(filePath.Contains("://"))
		{
			WWW www = new WWW(filePath);
			yield return www;
			
			GameSettings.selectedTexture = www.texture;
		}
		else
		{
			byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
			// LoadImage replaces this 1024x1024 placeholder with the image's own size.
			Texture2D newTex = new Texture2D(1024, 1024);
		    newTex.LoadImage(imageBytes);
		    imageBytes = null;

					    GameSettings.selectedTexture = newTex;
		}

		GameSettings.selectedTexture.anisoLevel = 3;
		
		PiecePreview.material.SetTexture(0, GameSettings.selectedTexture);

		// The flag is cleared before StartGame, so a later preview change does not start the game
		// again.
		if(BootGameOnceLoaded)
		{
			BootGameOnceLoaded = false;
			StartGame();
		}
	}

	IEnumerator	__LoadMusic()
	{
		string filePath = System.IO.Path.Combine(Application.streamingAssetsPath, "music.mp3");

		Debug.Log(filePath);

		if(!filePath.Contains("://"))
		{
			filePath = "file://" + filePath;
		}

		WWW www = new WWW(filePath);
		yield return www;

		AudioSource[] possibleMusicSources = FindObjectsOfType<AudioSource>();

		foreach(AudioSource s in possibleMusicSources)
		{
			if(s.gameObject.tag == "Music")
			{
				// Ends the whole coroutine at the first Music source that already has a clip, so a
				// second load started from Awake does not replace the first one's clip.
				if(s.clip != null) yield break;
				// The arguments ask for a clip that is not 3D, not streamed, and decoded as MPEG
				// audio.
				s.clip = www.GetAudioClip(false, false, AudioType.MPEG);
				if(!s.isPlaying) s.Play();
			}
		}
	}
}
