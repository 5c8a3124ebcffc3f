using System.Collections.Generic;

// A mode with several balls in play at once.
public interface IMultiBallGameDelegate {
	List<ColorBall> getActiveBalls();
}
