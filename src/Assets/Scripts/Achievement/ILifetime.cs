namespace Tether {
	// Marks data that lives as long as the player's install (saved, and merged with the cloud save).
	public interface ILifetime {
	}
}
