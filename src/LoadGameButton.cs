using System.IO;
using UnityEngine;

/// <summary>
/// Continue in the classic menu: clicking it loads the autosave's settings and selects its picture;
/// once the picture is ready SingleMenuLogic calls ReadyToContinueLoading, which starts the game.
/// </summary>
public class LoadGameButton : MonoBehaviour
{
	private const uint MAGIC = 0x75265533;
	private const int SAVE_VERSION = 1;

	public SingleMenuLogic MenuLogic;

	bool waitingForImage;

	void OnMouseUpAsButton()
	{
		GameSettings.loadingStream = File.OpenRead(Application.persistentDataPath + "/autosave.ljs");
		BinaryReader reader = new BinaryReader(GameSettings.loadingStream);

		if (GameSettings.loadingStream.Length < 8 || reader.ReadUInt32() != MAGIC)
		{
			Debug.LogError("Invalid save file");
			GameSettings.loadingStream.Close();
			return;
		}

		if (reader.ReadInt32() > SAVE_VERSION)
		{
			Debug.LogError("Save version too high!");
			GameSettings.loadingStream.Close();
			return;
		}

		GameSettings.Load(reader);
		waitingForImage = true;
		MenuLogic.SelectGameImage(GameSettings.selectedID);
	}

	public void ReadyToContinueLoading()
	{
		if (!waitingForImage)
		{
			return;
		}

		waitingForImage = false;
		Application.LoadLevel(1);
	}
}
