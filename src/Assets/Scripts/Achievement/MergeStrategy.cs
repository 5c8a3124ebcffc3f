namespace Tether {
	// How a stat from a cloud save merges with the local one.
	public enum MergeStrategy {
		Add,
		First,
		Min,
		Max,
	}
}
