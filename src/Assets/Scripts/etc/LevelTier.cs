namespace Tether.Cfg {
	// The tiers of a mode's levels, as its level groups go.
	public enum LevelTier {
		Easy,
		Medium,
		Hard,
		Secret,
	}
}
