using UnityEngine;

namespace Tether {
	// What a level item drives in its children: speed, range, colour and fade.
	public interface ISpeedControl {
		void enableManualUpdate(Transform root);
		void performManualUpdate();
		void reset();
		void resetFromContinue();
		void setSpeed(float speed);
		void advanceByTime(float time);
		float getHierarchyScore();
	}

	/// <summary>
	/// Callers switch an item between the two states; no range value or distance is passed in.
	/// </summary>
	public interface IRangeControl {
		void setInRange();
		void setOutOfRange();
	}

	public interface IColorControl {
		void updateColor();
	}

	public interface IFadeControl {
		void setAlpha(float alpha);
	}
}
