using System.Collections.Generic;
using UnityEngine;

namespace Tether {
	// Copies of prefabs made once under a parent and used again: an inactive copy is handed out before a new one is made.
	public class PrefabPool {
		Transform parent;
		Dictionary<GameObject, List<GameObject>> instances = new Dictionary<GameObject, List<GameObject>>();

		public PrefabPool(Transform parent) {
			this.parent = parent;
		}

		List<GameObject> copies(GameObject prefab) {
			List<GameObject> list;
			if (!instances.TryGetValue(prefab, out list)) {
				list = new List<GameObject>();
				instances[prefab] = list;
			}
			list.RemoveAll(g => g == null);
			return list;
		}

		GameObject make(GameObject prefab) {
			GameObject g = Object.Instantiate(prefab, parent);
			copies(prefab).Add(g);
			return g;
		}

		public void warmup(GameObject prefab, int count) {
			for (int i = copies(prefab).Count; i < count; ++i) {
				make(prefab).SetActive(false);
			}
		}

		public GameObject getInstance(GameObject prefab) {
			GameObject g = copies(prefab).Find(c => !c.activeSelf) ?? make(prefab);
			g.SetActive(true);
			return g;
		}

		public void deactivateAll(GameObject prefab) {
			copies(prefab).ForEach(g => g.SetActive(false));
		}
	}
}
