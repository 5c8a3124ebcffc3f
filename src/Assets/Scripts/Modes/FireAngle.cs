// The edge of the view a ProjectileSpawner fires from (Random: any of the four).
public enum FireAngle {
	Top,
	Bottom,
	Left,
	Right,
	Random,
}
