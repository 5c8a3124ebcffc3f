namespace ColorSwitch.Common {
	// The game's colours, by the name the newer modes use.
	public class Colors : Tether.Colors { }
}
