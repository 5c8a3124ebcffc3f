namespace Tether {
	// LevelItemIce names Tether._Direction (as Directions) and uses none of its values.
	public enum _Direction { }
}
