using UnityEngine;

// An obstacle the validation found in a catalog: its prefab, and the catalog that holds it.
public class CatalogEntry
{
	public GameObject prefab;
	public ObstacleCatalog catalog;

	public CatalogEntry(GameObject p, ObstacleCatalog c)
	{
		prefab = p;
		catalog = c;
	}
}
