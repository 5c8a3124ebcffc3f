namespace Tether.Assertions {
	// The first commit's files import Tether.Assertions and call nothing in it; this keeps the namespace.
	static class AssertionsNamespace { }
}
