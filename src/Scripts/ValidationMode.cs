// What a validation run does: Report checks every level of the scene's level catalogs and reports what it finds.
public enum ValidationMode
{
	Report,
}
