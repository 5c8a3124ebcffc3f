/*
 * A level item whose layout extent runs from its pivot along its own up axis for size units, so
 * its start is the pivot and its end is size units up. When useEndlessSwitchColor is on and a
 * switch collectible is assigned, starting the instance replaces the switch's colour list with the
 * colours that endlessForceSwitch names. Disabling the instance re-activates the switch if
 * switcherDisabled was set, then clears that flag. Editor gizmos draw an 8-wide box that covers
 * the same extent.
 */
using UnityEngine;
using Tether;
using Colors = ColorModel.Colors;
public class LevelItemBottomPivot : Tether.LevelItem {

	public bool useEndlessSwitchColor;

	protected override void disableInstance() {
		if (switcherDisabled) {
			switcherDisabled = false;
			Tether.Extensions.Activate(collectSwitch.gameObject);
		}
	}

	protected override void startInstance() {
		// Both checks are needed, because overrideSwitcherSettings writes into collectSwitch
		// without checking it for null.
		if ((useEndlessSwitchColor) && (collectSwitch != null)) {
			overrideSwitcherSettings();
		}
	}
	private void overrideSwitcherSettings() {
		// Maps the preset to the colours the switch may take. A single preset gives one colour and
		// each Random pair gives two. Random3 gives gold, pink and purple, and any other value
		// falls to the default of all four colours.
		switch (endlessForceSwitch) {
		case ColorModel.Preset.Blue :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Blue};
			break;
		case ColorModel.Preset.Gold :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Gold};
			break;
		case ColorModel.Preset.Pink :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Pink};
			break;
		case ColorModel.Preset.Purple :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Purple};
			break;
		case ColorModel.Preset.RandomBlueGold :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Blue, ColorModel.Preset.Gold};
			break;
		case ColorModel.Preset.RandomBluePink :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Blue, ColorModel.Preset.Pink};
			break;
		case ColorModel.Preset.RandomBluePurple :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Blue, ColorModel.Preset.Purple};
			break;
		case ColorModel.Preset.RandomGoldPurple :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Gold, ColorModel.Preset.Purple};
			break;
		case ColorModel.Preset.RandomPinkGold :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Pink, ColorModel.Preset.Gold};
			break;
		case ColorModel.Preset.RandomPinkPurple :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Pink, ColorModel.Preset.Purple};
			break;
		case ColorModel.Preset.Random3 :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple};
			break;
		default :
			collectSwitch.colorTypes = new ColorModel.Preset[] {ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple};
			break;
		}
	}


	// Used in editor for bounds, starting layout position, end layout position
	public override Vector3 getPositionEnd(Vector3 layoutDir) {
		// Example: a pivot at (0, 10, 0), an unrotated up axis and a size of 6 give an end at (0,
		// 16, 0).
		return mTransform.position + (mTransform.up * size);
	}

	// In layouter to help fit pieces together
	public override Vector3 getPositionStart(Vector3 layoutDir) {
		return mTransform.position;
	}

	// During layouter build, don't do collider expansion. This is just for position adjustments and bg texturing.
	public override Vector3 setPosition(Vector3 startPos, Vector3 layoutDir) {
		// Only the pivot moves, and the returned position is what the layouter chains to the next
		// piece.
		mTransform.position = startPos;
		return mTransform.position;
	}

	public override void hideSwitcher() {
		// Forwards to the base so that subclasses such as LevelItemControl can extend it through
		// base.hideSwitcher.
		base.hideSwitcher();
	}

	void OnDrawGizmosSelected () {
		Gizmos.color = UnityEngine.Color.HSVToRGB(getVerticalHue(), 1f, 1f);
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaSolid);
		
		Matrix4x4 temp = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		// Relevant to bottom pivot scenario
		Gizmos.DrawCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
		Gizmos.matrix = temp;

		// The cull sphere is drawn in world space after the matrix is restored, and only when a
		// positive radius is set.
		if (cullRad > 0f) {
			Gizmos.color = UnityEngine.Color.cyan;
			Gizmos.DrawWireSphere (cullPos, cullRad);
		}
	}

	void OnDrawGizmos () {
		Gizmos.color = UnityEngine.Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f);
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaWire);
		
		Matrix4x4 temp = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		// Relevant to bottom pivot scenario
		Gizmos.DrawWireCube(Vector3.up * size * 0.5f, new Vector3(8f, size, 1f));
		Gizmos.matrix = temp;
	}

}
