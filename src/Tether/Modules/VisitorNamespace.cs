namespace Tether.Modules.Visitor {
	// LevelEditorController imports Tether.Modules.Visitor and calls nothing in it; this keeps the namespace.
	static class VisitorNamespace { }
}
