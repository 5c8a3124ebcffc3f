// Stand-in for PowerTools (an outside Unity add-on): LevelEditorOrganizer imports its namespace and calls
// none of its members, so the stand-in is the namespace alone.
namespace PowerTools
{
	public static class PowerToolsNamespace { }
}
