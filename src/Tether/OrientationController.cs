/*
 * Switches the screen between free auto-rotation and portrait-only modes through static methods
 * that set Unity's Screen autorotate flags and orientation.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Tether
{
	public class OrientationController : MonoBehaviour
	{

		static public OrientationController Instance;
		

		static public void AllowAutoRotate()
		{
			Screen.autorotateToLandscapeLeft = true;
        	Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}

		/// <summary>
		/// Landscape is always disabled; with allowUpsideDown the orientation is AutoRotation so
		/// the two portrait flags decide, otherwise it is pinned to Portrait.
		/// </summary>
		static public void ForcePortrait(bool allowUpsideDown)
		{
			 Screen.autorotateToLandscapeLeft = false;
        	Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = allowUpsideDown;
			if (allowUpsideDown)
			{
				Screen.orientation = ScreenOrientation.AutoRotation;
				//iOSOrientation API doesn't pass through allowed upside down status.
			}
			else
			{
				Screen.orientation = ScreenOrientation.Portrait;
				//trigger a portait request.
			}
		}
	}
}
