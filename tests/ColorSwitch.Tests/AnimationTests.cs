/*
 * Sets AnimAutoRotate to a linear one-second sweep from 0 to 90 degrees about z, so after half a
 * second it should have turned about 45.
 */
using UnityEngine;
using Xunit;

public class AnimationTests
{
	[Fact]
	public void AutoRotateTurnsItsTransformAsItsSettingsSay()
	{
		Host.Reset();
		var go = new GameObject("spinner");
		var rotate = go.AddComponent<AnimAutoRotate>();
		rotate.animMode = Tether.Anim.Modes.Linear;
		rotate.animPeriod = 1;
		rotate.animReflected = false;
		rotate.animMin = Vector3.zero;
		rotate.animMax = new Vector3(0, 0, 90);

		Host.Run(0.5f);

		Assert.InRange(go.transform.localEulerAngles.z, 40f, 50f);
	}
}
