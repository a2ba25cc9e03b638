/*
 * Turns the piece-count slider into a grid size. The slider value to the power 2.5, times
 * MaxPieces, gives a target count; a grid with the image's width-to-height ratio is grown until it
 * reaches that target. The result goes to the label, the three star widgets and
 * GameSettings.pieceWidth/pieceHeight.
 */
using UnityEngine;

public class PieceCountSelector : MonoBehaviour
{
	public	float	MaxPieces = 700f;

	public	UISlider	Slider;
	public	UILabel		PieceCountLabel;

	public	float	Star1Threshold = 4f;
	public	float	Star2Threshold = 100f;
	public	float	Star3Threshold = 300f;

	public	UIWidget Star1, Star2, Star3;



	public	void	OnSliderChanged()
	{
		// The curve gives finer steps at low counts: a slider value of 0.5 gives about 0.177 × 700
		// ≈ 124 pieces wanted.
		float n = Mathf.Pow(Slider.value, 2.5f);
		n *= MaxPieces;

		float aspect = 0.72813237f;
		if(GameSettings.selectedImageDimensions.magnitude > 0f)
			aspect = (GameSettings.selectedImageDimensions.x / GameSettings.selectedImageDimensions.y);
		
		// A zero ratio becomes 1.
		if(float.IsNaN(aspect) || aspect <= 0f)
		{
			if(aspect == 0f)
				aspect = 1f;
		}

		int height = 2;
		int width = 2;
		int attempts = 10000;
		// The shorter side is stepped up and the longer one derived by rounding. With aspect 0.728
		// and a target of 124, height 13 gives width 9 and 117 pieces, still short; height 14
		// gives width 10 and 140, which ends the loop.
		if(aspect < 1.0f)
		{
			while(width*height < n && attempts > 0)
			{
				height++;
				width = Mathf.RoundToInt(height*aspect);
				attempts--;
			}
		}
		else
		{
			while(width*height < n && attempts > 0)
			{
				width++;
				height = Mathf.RoundToInt(width/aspect);
				attempts--;
			}
		}
		// If 10000 steps never reach the target, the grid falls back to 4 tall.
		if(attempts <= 0)
		{
			height = 4;
			width = Mathf.RoundToInt(height*aspect);
		}
		
		int pieceCount = width*height;

		// While GameSettings.partLoaded is set, the grid is computed but nothing is shown or
		// stored.
		if(GameSettings.partLoaded != null)
			return;
		
		// With the default thresholds, 140 pieces lights the first two stars.
		Star1.gameObject.SetActive(pieceCount >= Star1Threshold);
		Star2.gameObject.SetActive(pieceCount >= Star2Threshold);
		Star3.gameObject.SetActive(pieceCount >= Star3Threshold);
		
		GameSettings.pieceWidth = width;
		GameSettings.pieceHeight = height;

		PieceCountLabel.text = pieceCount + " Pieces";
	}
}
