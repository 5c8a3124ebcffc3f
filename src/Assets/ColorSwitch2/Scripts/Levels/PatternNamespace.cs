namespace pattern {
	// LevelEditorOrganizer imports the pattern namespace and calls nothing in it; this keeps the namespace.
	static class PatternNamespace { }
}
