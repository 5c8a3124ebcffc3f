namespace Tether {
	// What a collectible tells the game: it is spawning, and something collected it.
	public interface ICollectibleDelegate {
		void itemSpawning(Collectible item);
		/// <summary>
		/// A collection passes the ball and the paddle involved in it.
		/// </summary>
		void collectItem(Collectible item, ColorBall withBall, ColorPaddle withPaddle);
	}
}
