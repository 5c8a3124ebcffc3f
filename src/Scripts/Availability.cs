// Where a store item can be had.
public enum Availability {
	Store,
	Prize,
	Advent,
	Exclusive,
	Achievement,
}
