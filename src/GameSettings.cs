using System.IO;
using UnityEngine;

/// <summary>
/// The choices made in the menu that the game scene builds the puzzle from. Save and Load keep
/// what regenerates the same cut.
/// </summary>
public static class GameSettings
{
	public static int selectedID;
	public static Texture2D selectedTexture;
	public static Vector2 selectedImageDimensions;
	public static string liveDefinition = "";
	public static int pieceWidth = 4;
	public static int pieceHeight = 4;
	public static float pieceDepth = 0.22f;
	public static float rotation = PreGameSetup.pieceCurve;
	public static float displacement = PreGameSetup.pieceDisplacement;
	public static int tabStyle = PreGameSetup.pieceTabStyle;
	public static int sideMat = PreGameSetup.pieceSideMat;
	public static uint jigsawSeed;
	public static bool paused;
	public static bool enableTilt = true;
	public static BinaryReader partLoaded;
	public static Stream loadingStream;

	public static void Save(BinaryWriter writer)
	{
		writer.Write(selectedID);
		writer.Write(pieceWidth);
		writer.Write(pieceHeight);
		writer.Write(pieceDepth);
		writer.Write(rotation);
		writer.Write(displacement);
		writer.Write(tabStyle);
		writer.Write(sideMat);
		writer.Write(jigsawSeed);
	}

	/// <summary>
	/// Reads what Save wrote and leaves the reader in partLoaded for the game scene to read the rest.
	/// </summary>
	public static void Load(BinaryReader reader)
	{
		selectedID = reader.ReadInt32();
		pieceWidth = reader.ReadInt32();
		pieceHeight = reader.ReadInt32();
		pieceDepth = reader.ReadSingle();
		rotation = reader.ReadSingle();
		displacement = reader.ReadSingle();
		tabStyle = reader.ReadInt32();
		sideMat = reader.ReadInt32();
		jigsawSeed = reader.ReadUInt32();
		partLoaded = reader;
	}
}
