namespace Tether.UI {
	// The first commit's views import Tether.UI and call nothing in it; this keeps the namespace.
	static class UINamespace { }
}
