/*
 * Static holder for the choices made before a game starts: scene, textures, image size, grid size,
 * live definition and piece-shape values.
 */
using UnityEngine;

public class PreGameSetup {
	
	public	static string	sceneId;
	public	static	float	pieceCurve = 0.720391f;
	public	static	float	pieceDisplacement = 0.1166688f;
	public	static	int		pieceTabStyle = 6;
	public	static	int		pieceSideMat = 1;

	public	static	Texture2D	thumbnailTexture, sceneTexture;

	public	static	Vector2		sceneImageDimensions;

	public	static	int	pieceWidth, pieceHeight;
		
	public	static	string	liveDefinition;
	
	/// <summary>
	/// The piece-shape values written here must match the field initializers, or a reset gives
	/// different defaults. sceneImageDimensions becomes (1,1) here, not zero.
	/// </summary>
	public	static	void	Clear()
	{
		sceneId = null;
		
		sceneTexture = null;
		thumbnailTexture = null;

		liveDefinition = null;

		sceneImageDimensions = Vector2.one;

		pieceWidth = pieceHeight = 0;

		pieceCurve = 0.720391f;
		pieceDisplacement = 0.1166688f;
		pieceTabStyle = 6;
		pieceSideMat = 1;
	}
}
