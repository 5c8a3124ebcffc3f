using System.Collections.Generic;
using UnityEngine;

namespace Tether {
	// Reuses instances of prefabs: an instance that was deactivated is handed out again
	// instead of cloning the prefab anew.
	public class PrefabPool {
		Transform parent;
		Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();

		public PrefabPool(Transform newParent) {
			parent = newParent;
		}

		List<GameObject> poolFor(GameObject prefab) {
			List<GameObject> pool;
			if (!pools.TryGetValue(prefab, out pool)) {
				pool = new List<GameObject>();
				pools[prefab] = pool;
			}
			return pool;
		}

		GameObject create(GameObject prefab, List<GameObject> pool) {
			GameObject obj = (GameObject)Object.Instantiate(prefab, parent, false);
			obj.name = prefab.name;
			pool.Add(obj);
			return obj;
		}

		// an active instance of the prefab, reused if one lies idle
		public GameObject getInstance(GameObject prefab) {
			if (prefab == null) {
				return null;
			}
			List<GameObject> pool = poolFor(prefab);
			pool.RemoveAll(o => o == null);
			foreach (GameObject obj in pool) {
				if (!obj.activeSelf) {
					obj.SetActive(true);
					return obj;
				}
			}
			return create(prefab, pool);
		}

		// makes sure count idle instances are ready
		public void warmup(GameObject prefab, int count = 1) {
			if (prefab == null) {
				return;
			}
			List<GameObject> pool = poolFor(prefab);
			int idle = pool.FindAll(o => o != null && !o.activeSelf).Count;
			for (int i = idle; i < count; i++) {
				create(prefab, pool).SetActive(false);
			}
		}

		public void deactivateAll(GameObject prefab) {
			if (prefab != null && pools.ContainsKey(prefab)) {
				foreach (GameObject obj in pools[prefab]) {
					if (obj != null) {
						obj.SetActive(false);
					}
				}
			}
		}

		public void deactivateAll() {
			foreach (List<GameObject> pool in pools.Values) {
				foreach (GameObject obj in pool) {
					if (obj != null) {
						obj.SetActive(false);
					}
				}
			}
		}
	}
}
