/*
 * A serialized list that pairs each game mode with a title prefab.
 */
using System;
using UnityEngine;

public class ModeTitleCatalog : MonoBehaviour
{

    [Serializable]
    public class ModeEntry
    {
        public AppModel.Mode mode;
        public GameObject prefab;

    }

    public ModeEntry[] titleCatalogs;
}
