// The physics layers the game casts against.
public static class LayerModel {
	public enum Presets {
		Obstacles = 8,
		Boundary = 9,
		PhysicalObstacles = 10,
	}

	public const int All = ~0;

	public static int MaskIn(Presets layer) {
		return 1 << (int)layer;
	}
}
