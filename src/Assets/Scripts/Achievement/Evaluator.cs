namespace Tether {
	// Whether an achievement's condition is met.
	public delegate bool Evaluator();
}
