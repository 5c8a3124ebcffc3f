/*
 * Gives the sprite a random color at start: a random ColorModel preset by default, otherwise a
 * random entry from the colors array.
 */
using UnityEngine;

public class ColorRandomizer : MonoBehaviour 
{
	public Color[] colors;
	public SpriteRenderer mRenderer;
	public bool useDefaultColors = true;
	
	// Use this for initialization
	void Start () 
	{
		if (useDefaultColors)
		{
			mRenderer.color = ColorModel.getColor( ColorModel.random() );
		} else if (colors!=null) {
			int randomColorIndex = RandomModel.Range(0, colors.Length);
			mRenderer.color = colors[randomColorIndex];
		}
	}
}
