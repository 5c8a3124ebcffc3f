using PowerTools;
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;
using pattern;
using System;

/// <summary>
/// Level items are the direct children of this transform, and their sibling order is the level
/// order that every lookup and the reflow walk.
/// </summary>
public class LevelEditorOrganizer : MonoBehaviour, ILevelItemManager {
	public bool pauseOffscreenObstacles;

	static public LevelEditorOrganizer Instance = null;

	/// <summary>
	/// Editor property to set layout style.
	/// </summary>
	public LevelLayoutStyle layoutStyle;

	/// <summary>
	/// Tracks the active layout style.
	/// Used to create a new layout delegate when set.
	/// </summary>
	private LevelLayoutStyle lastLayoutStyle;

	/// <summary>
	/// The delegate which arranges the level layout.
	/// </summary>
	private LevelLayoutDelegate layout;

	/// <summary>
	/// Catalogs for this level.
	/// </summary>
	public ObstacleCatalog[] catalogs;

	/// <summary>
	/// Controllers for different AppModel modes.
	/// </summary>
	public GameModeController[] allModes;

	/// <summary>
	/// Maintains a list of active items.
	/// Used to calculate a continuous layout for the level.
	/// </summary>
	private List<LevelItem> activeItems;

	/// <summary>
	/// How far off screen an object should be for auto-pausing it.
	/// </summary>
	public float inRangeBuffer = 3.0f;

	void Awake() {
		// The last organizer to wake becomes Instance. It is never cleared here.
		Instance = this;
	}

	/// <summary>
	/// Sets the external level item layout algorithm
	/// </summary>
	/// <param name="newDel">New layout delegate</param>
	public void setExternalLayoutDelegate(LevelLayoutDelegate newDel) {
		layout = newDel;
		// Recording the current style makes setupLayoutDelegate keep this external delegate until
		// layoutStyle is changed.
		lastLayoutStyle = layoutStyle;

		// Activate this layout by calling reflow... 
		// this prevents having to press a button twice before getting the right layout.
		reflowLevel();
	}

	private void setupLayoutDelegate() {
		// If a layout delegate exists and the style is the same, return.
		// Otherwise, go ahead and reconfigure it.
		if (layout != null && lastLayoutStyle == layoutStyle) {
			return;
		}

		// Change to the new layout
		lastLayoutStyle = layoutStyle;

		switch (layoutStyle) {
		case LevelLayoutStyle.Grid:
			layout = new LevelLayoutDelegateGrid();
			break;

		case LevelLayoutStyle.Launch:
			layout = new LevelLayoutDelegateLaunch();
			break;

		case LevelLayoutStyle.Gravity:
			layout = new LevelLayoutDelegateGravity();
			break;

		case LevelLayoutStyle.Ocean:
			layout = new LevelLayoutDelegateOcean();
			break;

		case LevelLayoutStyle.StackVerticalMultipath:
			layout = new LevelLayoutDelegateStackVertMultipath();
			break;

		case LevelLayoutStyle.Line:
			layout = new LevelLayoutDelegateLine();
			break;

		case LevelLayoutStyle.StackVerticalInverted:
			layout = new LevelLayoutDelegateStackVertInverted();
			break;

		case LevelLayoutStyle.Escape:
			layout = new LevelLayoutDelegateEscape();
			break;

		case LevelLayoutStyle.StackVerticalNoGap:
			layout = new LevelLayoutDelegateStackVertNoGap();
			break;

		case LevelLayoutStyle.StackHorizontal:
			layout = new LevelLayoutDelegateStackHorizontal();
			break;

		case LevelLayoutStyle.StackHorizontalMultipath:
			layout = new LevelLayoutDelegateStackHorizontalMultipath();
			break;

		case LevelLayoutStyle.OceanInverted:
			layout = new LevelLayoutDelegateOceanInvert();
			break;

		case LevelLayoutStyle.StackVerticalConstantMotion:
			layout = new LevelLayoutDelegateStackVertConstantMotion();
			break;

		case LevelLayoutStyle.StackVerticalMultipathInverted:
			layout = new LevelLayoutDelegateStackVertMultipathInverted();
			break;

		case LevelLayoutStyle.StackVertical:
		// Any style without its own case falls back to the plain vertical stack.
		default:
			layout = new LevelLayoutDelegateStackVert();
			break;
		}
	}

	public bool forceSavePos() {
		if (layout != null) {
			return layout.forceSavePos();
		}

		return false;
	}

	/// <summary>
	/// Checks the game object for a game mode controller supporting the specified AppModel mode.
	/// </summary>
	/// <returns>The game mode controller or null</returns>
	/// <param name="activeMode">Active mode</param>
	public GameModeController getMode(AppModel.Mode activeMode) {
		if (allModes != null) {
			for (int g = 0; g < allModes.Length; ++g) {
				GameModeController ctrl = allModes[g];
				// Null slots are skipped and the first match wins, so the order of allModes
				// decides between controllers that share a mode.
				if (ctrl != null && ctrl.supportsMode(activeMode)) {
					return ctrl;
				}
			}
		}

		return null;
    }

    public void updateMode(AppModel.Mode activeMode) {
        // Find the mode we want to change into.
        if (allModes != null) {
            for (int g = 0; g < allModes.Length; ++g) {
                GameModeController ctrl = allModes[g];
                if (ctrl != null && ctrl.supportsMode(activeMode)) {
                    return;
                }
            }
        }
    }

    private void setupItemCullingGroups() {
		Camera cam = Camera.main;
		Transform levelHolder = this.transform;
		int numChildren = levelHolder.childCount;
		for (int g = 0; g < numChildren; ++g) {
			Transform child = levelHolder.GetChild(g);
			LevelItem li = child.gameObject.GetComponent<LevelItem>();
			li.setCullingGroup(cam);
		}
	}

	/// <summary>
	/// Updates the in range obstacles.
	/// If they are beyond the screen plus a buffer - disable their update loop.
	/// </summary>
	public void updateInRangeObstacles() {
		ColorSwitchCamera cam = ColorSwitchCamera.instance;
		if (cam == null) {
			return;
		}

		// Determine the range for cutoff by adding a bit of a buffer to the visible bounds.
		Vector2 visible = cam.getVisibleBounds();
		Vector3 camCenter = cam.transform.position;

		Transform levelHolder = this.transform;
		int numChildren = levelHolder.childCount;
		for (int g = 0; g < numChildren; ++g) {
			Transform child = levelHolder.GetChild(g);
			// Every child must carry a LevelItem. A child without one throws here, whereas
			// reflowLevel skips it.
			LevelItem li = child.gameObject.GetComponent<LevelItem>();
			li.checkVisibleBounds(cam, visible, inRangeBuffer);
		}
	}

	/// <summary>
	/// A non-negative index counts only that catalog and must be below catalogs.Length. A negative
	/// index (the default) sums all catalogs. Example: counts 2 and 3 give 5.
	/// </summary>
	public int countGaps(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countGaps();
		} else if (which < catalogs.Length) {
			int gaps = 0;
			foreach (var catalog in catalogs) {
				gaps += catalog.countGaps();
			}

			return gaps;
		}

		return 0;
	}

	/// <summary>
	/// Same index rule as countGaps.
	/// </summary>
	public int countCollectibles(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countCollectibles();
		} else if (which < catalogs.Length){
			int collectible = 0;
			foreach (var catalog in catalogs) {
				collectible += catalog.countCollectibles();
			}

			return collectible;
		}

		return 0;
	}

	/// <summary>
	/// Same index rule as countGaps.
	/// </summary>
	public int countObstacles(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countObstacles();
		} else if (which < catalogs.Length){
			int obstacles = 0;
			foreach (var catalog in catalogs) {
				obstacles += catalog.countObstacles();
			}

			return obstacles;
		}

		return 0;
	}

	GameObject findPrefab(string name) {
		// Brute force and iterate through all prefabs till we find the right one.
		foreach (ObstacleCatalog catalog in catalogs) {
			GameObject obj = catalog.findPrefab(name);
			if (obj != null) {
				return obj;
			}
		}

		return null;
	}

	/// <summary>
	/// Spawns all level objects from entries.
	/// </summary>
	/// <param name="entries">Each item of data to spawn as an obstacle in the level. </param>
	/// <returns>List of names that could not be found / spawned</returns>
	public List<string> spawnObstacles(List<LevelLayoutLoader.ObstacleEntry> entries) {
		// One missing prefab does not stop the rest from spawning. A name missing several times is
		// listed once per entry, in entry order.
		List<string> missing = new List<string>();

		for (int g = 0; g < entries.Count; ++g) {
			GameObject prefab = findPrefab(entries[g].name);
			if (prefab != null) {
				spawnPrefab(prefab, entries[g].name, entries[g]);
			} else {
				// Unable to find prefab named
                Debug.LogWarningFormat("Unable to find level layout prefab {0}", entries[g].name);

				// Post to missing
				missing.Add(entries[g].name);
			}
		}

		return missing;
	}

    public void spawnPrefab(GameObject prefab, string spawnName, LevelLayoutLoader.ObstacleEntry entry = null) {
        // The prefab's root must carry a LevelItem. entry may be null and is passed on unchanged.
        GameObject obj = Instantiate(prefab, transform);
        LevelItem item = obj.GetComponent<LevelItem>();
        item.spawnName = spawnName;
        item.updateFromEntry(entry);
    }

    private bool updateToModeCatalogs(GameModeController ctrl) {
		return false;
	}

    private void purgeEndItems(GameModeController ctrl) {
    }

	/// <summary>
	/// Reflows the level with updated values for srollSpeed and ObstacleSpacing.
	/// </summary>
	public void reflowLevel() {
		if (activeItems == null) {
			// The same list is reused, so any list returned earlier by getAllItems is emptied here
			// too.
			activeItems = new List<LevelItem>();
		} else {
			activeItems.Clear();
		}

		// Create a new layout delegate if it has not been set.
		// If it has been set - reinit it AND let it know it's at the first item.
		setupLayoutDelegate();
		// The delegate is re-initialised before any placement, so each reflow starts from the
		// first item.
		layout.init(false);
    
		Transform levelHolder = this.transform;
		int numChildren = levelHolder.childCount;

        // Store active items.
        for (int g = 0; g < numChildren; ++g) {
            Transform child = levelHolder.GetChild(g);
            LevelItem item = child.gameObject.GetComponent<LevelItem>();
            if (item != null) {
                activeItems.Add(item);

                // Collection stops at the first end item, which is moved to the last sibling so it
                // is placed last. Items that were after it now come before it in placement but are
                // missing from activeItems.
                if (item.isEnd) {
                    item.transform.SetAsLastSibling();
                    break;
                }
            }
        }

		for (int g = 0; g < numChildren; ++g) {
			Transform child = levelHolder.GetChild(g);
			Vector3 prevLocalPos = child.localPosition;
			LevelItem item = child.gameObject.GetComponent<LevelItem>();

			if (item == null) {
				continue;
			}

            item.mTransform = child;

            // g is the child index, counting children without a LevelItem. It is not an index into
            // activeItems.
            layout.placeNextItem(item, activeItems, g, numChildren);

			// If the position changes... 
			// 1) make it uniform
			// 2) Update all children in the obstacle so the contact points are re-aligned!
			// This is important for changing screen scale and the editor - otherwise collision breaks since it was set in a different position.
			var newPosition = child.localPosition;
			// 0.01 is squared distance, so only moves over 0.1 units re-align colliders.
			if ((prevLocalPos - newPosition).sqrMagnitude > 0.01f) {
				updateChildren(child);
			}
		}
	}

	void updateChildren(Transform obj) {
		var cols = obj.gameObject.GetComponentsInChildren<Collider2D>();
		if (cols != null) {
			foreach (var c in cols) {
				// Switching each collider off and on makes it register again at its new position.
				c.enabled = false;
				c.enabled = true;
			}
        }
    }

    /// <summary>
    /// Returns the first Switcher strictly after `after` in sibling order. With `after` null, it
    /// returns the first Switcher overall. Returns null if `after` is not a child or no Switcher
    /// follows it.
    /// </summary>
    public Collectible getNextSwitcher(LevelItem after) {
        int numChildren = transform.childCount;
        for (int g = 0; g < numChildren; ++g) {
            Transform child = transform.GetChild(g);
            LevelItem next = child.gameObject.GetComponent<LevelItem>();

            // Return level item if prev was not set.
            if (after == null) {
                var collectible = next as Collectible;
                if (collectible != null && collectible.type == Collectible.Type.Switcher) {
                    return collectible;
                }
                continue;
            }

            // If prev matches - turn "applied" flag on so we check the next on.
			if (next == after) {
				after = null;
            }
        }

        return null;
    }

    public List<LevelItem> getAllItems() {
        if (activeItems == null) {
            activeItems = new List<LevelItem>();
        } else {
            activeItems.Clear();
        }

        int numChildren = transform.childCount;
        for (int g = 0; g < numChildren; ++g) {
            Transform child = transform.GetChild(g);
            LevelItem next = child.gameObject.GetComponent<LevelItem>();
            if (next != null) {
				activeItems.Add(next);
            }
        }

        // This is the shared activeItems list, not a copy. The next reflowLevel or getAllItems
        // call clears and refills it.
        return activeItems;
    }

    public LevelItem getNextItem(LevelItem after) {
        int numChildren = transform.childCount;
        for (int g = 0; g < numChildren; ++g) {
            Transform child = transform.GetChild(g);
            LevelItem next = child.gameObject.GetComponent<LevelItem>();

            // Return level item if prev was not set.
            if (after == null) {
                // This is the next child's component, which is null if that child has no
                // LevelItem.
                return next;
            }

            // If prev matches - turn "applied" flag on so we check the next on.
            if (next == after) {
				after = null;
            }
        }

        return null;
    }

    public LevelItem getPrevItem(LevelItem after) {
        int numChildren = transform.childCount;
        LevelItem prev = null;

        for (int g = 0; g < numChildren; ++g) {
            Transform child = transform.GetChild(g);
            LevelItem next = child.gameObject.GetComponent<LevelItem>();

            if (next == after) {
                // This is null for the first child, and also when the previous child has no
                // LevelItem.
                return prev;
            }

            prev = next;
        }

        return null;
    }

    /// <summary>
    /// Checks the active level layout to determine if the provided level uses a bottom pivot for layout placement.
    /// </summary>
    /// <returns><c>true</c>, if bottom pivot was usesed, <c>false</c> otherwise.</returns>
    /// <param name="forItem">For item.</param>
    public bool layoutBottomPivot(LevelItem forItem) {
        if (layout != null) {
            return layout.usesBottomPivot(forItem);
        }

        return false;
    }
}
