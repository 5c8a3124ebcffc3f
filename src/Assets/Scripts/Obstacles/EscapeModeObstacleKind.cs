// Where an Escape obstacle stands: round the outside of the way up, or inside it.
public enum EscapeModeObstacleKind {
	Outside,
	Inside,
}
