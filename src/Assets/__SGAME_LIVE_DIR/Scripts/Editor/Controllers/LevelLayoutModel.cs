/*
 * Builds and maintains the items of a play session, either from a fixed plan of named obstacles or
 * as an endless stream picked by difficulty. Spawning waits for two signals: an internal one from
 * Start (endless) or setLevelCatalog (fixed), and an external one from spawnLevel. Whichever
 * arrives second starts the work. Prefabs are looked up across the catalogs, taken from a pool and
 * parented under this object. The layout delegate positions them, the optional composition
 * delegate chooses or filters endless items, and the game delegate is told of each spawn. Every
 * item joins activeItems, which is re-sorted lazily for the next, previous, switcher, colour and
 * safe-respawn queries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LevelLayoutModel : MonoBehaviour, ILevelItemManager {
    /// <summary>
    /// Set in Awake to the most recently woken instance, so other code reaches this component
    /// through it.
    /// </summary>
    public static LevelLayoutModel Instance;

    /// <summary>
    /// Searched in array order by every prefab lookup, so the first catalog holding a match wins.
    /// addCatalog and addCatalogPrefabs append to the end, so later catalogs only supply names that
    /// earlier ones lack.
    /// </summary>
    public ObstacleCatalog[] catalogs;

    /// <summary>
    /// Extra distance past the camera's visible bounds that an endless item must clear before the
    /// default cleanup removes it.
    /// </summary>
    public float obstacleBuffer = 5.0f;
    /// <summary>
    /// Fraction of a safe item's size used by getSafeLocationFromItem; 0.3 gives an offset of -0.2
    /// times the size from the item's position.
    /// </summary>
    float safeRespawnPosition = 0.3f;
    /// <summary>
    /// Axis the safe-location queries project onto with a dot product, so ahead and behind in those
    /// methods mean along and against this vector.
    /// </summary>
    public Vector3 layoutDir = Vector3.up;
    public ColorSwitchCamera mCam;
    private ILevelLayoutGameDelegate gameDelegate;

    /// <summary>
    /// Highest difficulty already scanned by updateSortedObstacles; -1 means none, so a first call
    /// with difficulty 0 still scans.
    /// </summary>
    int lastDifficulty = -1;
    public string catalogNameGapSM = "gap-small";
    public string catalogNameGapMD = "gap";
    public string catalogNameGapLG = "gap-big";
    /// <summary>
    /// Thresholds on spawnedItems for the gap added when an endless item gets no switcher: up to 2
    /// uses the large gap, up to 5 the medium gap and up to 10 the small gap. Beyond 10 no gap is
    /// spawned.
    /// </summary>
    public int gapLargeLevel = 2;
    public int gapMedLevel = 5;
    public int gapSmallLevel = 10;
    /// <summary>
    /// Passed through to LevelItem.setDifficulty for every endless obstacle.
    /// </summary>
    public float minEndlessEasySetting = 0;
    /// <summary>
    /// Endless obstacles spawned since the last reset. Together with spawnedStars it forms the
    /// difficulty, and its parity decides endless reversal.
    /// </summary>
    int spawnedItems = 0;
    /// <summary>
    /// Star collectibles with a positive collect count spawned so far; also compared with
    /// modeHighScore to place the high score line.
    /// </summary>
    int spawnedStars = 0;
    bool spawnedHighScoreLine = false;
    bool showHighScore = true;
    public bool useScaleToFlip = true;

    /// <summary>
    /// Margin handed to each item's visible-bounds check in updateItemsInRange.
    /// </summary>
    public float inRangeBuffer = 3;
    Transform mTransform;
    /// <summary>
    /// First item of an endless run. It is kept through full cleanups and takes the colour of the
    /// first obstacle that forces a switch.
    /// </summary>
    LevelItem startItem;
    ColorModel.Preset startColor;
    ModeLevelCatalog activeLevelCatalog;

    public ModeLevelCatalog[] allLevelCatalogs;


    /// <summary>
    /// Set to false whenever activeItems gains an item, so the next query re-sorts the list once.
    /// </summary>
    bool activeItemsSorted = false;
    List<LevelItem> activeItems;

    /// <summary>
    /// Endless-capable obstacle prefabs in the order given by LevelItem.CompareItemSpawnLevel. Only
    /// the first obstaclesForDifficulty entries are eligible for random picks.
    /// </summary>
    List<LevelItem> sortedObstacles;
    int obstaclesForDifficulty = 0;

    bool isEndless;

    public bool warmupCatalog = false;

    /// <summary>
    /// Solid colour that no forced-switch obstacle may bring while it is set; None disables the
    /// block.
    /// </summary>
    ColorModel.Preset blockSpawningColor;
    /// <summary>
    /// Solid colour of the last switcher spawned, so randomObstacle avoids an item forcing the same
    /// colour next; random-mix switchers clear it.
    /// </summary>
    ColorModel.Preset lastSwitcher;

    /// <summary>
    /// Rounded top score of the active mode; a value of zero disables the high score line.
    /// </summary>
    int modeHighScore;
    /// <summary>
    /// Spawning runs only once both flags are true. Each setter checks the other flag, so the order
    /// of the two calls does not matter.
    /// </summary>
    bool readyInternal = false;
    bool readyExternal = false;

    /// <summary>
    /// Only the four solid presets can be blocked; any other value, including the random mixes,
    /// clears the block.
    /// </summary>
    public void blockItemsWithColor(ColorModel.Preset colorType) {

        switch (colorType) {
            case ColorModel.Preset.Blue:
            case ColorModel.Preset.Gold:
            case ColorModel.Preset.Pink:
            case ColorModel.Preset.Purple:
                blockSpawningColor = colorType;
                break;
            default:
                blockSpawningColor = ColorModel.Preset.None;
                break;
        }
    }
    /// <summary>
    /// Appends a catalog unless it is null or already present by reference, rebuilding the array
    /// one slot longer each time.
    /// </summary>
    public void addCatalog(ObstacleCatalog newCatalog) {
        if (newCatalog == null) {
            return;
        }

        for (int i = 0; i < catalogs.Length; i++) {
            if (catalogs[i] == newCatalog) {
                return;
            }
        }
        ObstacleCatalog[] temp = new ObstacleCatalog[catalogs.Length + 1];
        for (int a = 0; a < catalogs.Length; a++) {
            temp[a] = catalogs[a];
        }
        temp[catalogs.Length] = newCatalog;
        catalogs = temp;
    }
    /// <summary>
    /// Instantiates each catalog prefab under this object, keeping its local transform, and appends
    /// its ObstacleCatalog after the existing catalogs. Null entries are logged and skipped, and
    /// the array is trimmed to what was filled. For example, 2 existing catalogs plus 3 prefabs
    /// with one null give a 5-slot array resized to 4.
    /// </summary>
    public void addCatalogPrefabs(GameObject[] newCatalogPrefabs) {
        if (newCatalogPrefabs == null) {
            return;
        }
        int catalogLength = newCatalogPrefabs.Length;
        if (catalogs != null) {
            catalogLength += catalogs.Length;
        }

        ObstacleCatalog[] temp = new ObstacleCatalog[catalogLength];
        int newCount = 0;
        for (int i = 0; i < catalogs.Length; i++) {
            temp[newCount++] = catalogs[i];
        }
        for (int i = 0; i < newCatalogPrefabs.Length; i++) {
            GameObject obj = newCatalogPrefabs[i];
            if (obj == null) {
                Debug.LogFormat("null entry #{0} in catalog ", i);
                continue;
            }
            GameObject cloned = (GameObject)Instantiate(newCatalogPrefabs[i]);
            cloned.transform.SetParent(transform, false);
            ObstacleCatalog obs = cloned.GetComponent<ObstacleCatalog>();
            temp[newCount++] = obs;
        }
        System.Array.Resize(ref temp, newCount);
        catalogs = temp;
    }

    /// <summary>
    /// Runs before Start, so the pool and the cached transform exist before any spawning path can
    /// use them.
    /// </summary>
    void Awake() {
        Instance = this;
        mTransform = transform;
        prefabPool = new PrefabPool(mTransform);
    }

    void Start() {
        mCam = ColorSwitchCamera.instance;
        isEndless = GameModeModel.isEndless(AppModel.ActiveMode);
        ColorModel.instance.randomize();

        // Only endless mode becomes internally ready here; fixed levels wait for setLevelCatalog.
        if (isEndless) {
            modeHighScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.ActiveMode));
            readyInternal = true;
            if (readyExternal) {
                StartCoroutine(spawnEndlessObstacles());
            }
        }
    }

    /// <summary>
    /// Stops the endless high score line from being spawned; nothing in this class sets the flag
    /// back.
    /// </summary>
    public void disableEndlessHighScore() {
        showHighScore = false;
    }

    /// <summary>
    /// Marks the fixed-level side as ready and, if spawnLevel has already been called, builds the
    /// level at once.
    /// </summary>
    public void setLevelCatalog(ModeLevelCatalog newCat) {
        activeLevelCatalog = newCat;
        readyInternal = true;
        if (readyExternal) {
            spawnLevelObstacles();
        }
    }
    public void setGameDelegate(ILevelLayoutGameDelegate newDelegate) {
        gameDelegate = newDelegate;
    }

    /// <summary>
    /// The layout delegate positions every item and must be set before spawning starts; the
    /// composer is optional and is checked for null before use.
    /// </summary>
    LevelLayoutDelegate layout;
    LevelCompositionDelegate composer;

    public void setLayoutDelegate(LevelLayoutDelegate newDel) {
        layout = newDel;
    }

    public void setCompositionDelegate(LevelCompositionDelegate newDel) {
        composer = newDel;
    }

    /// <summary>
    /// Marks the caller side as ready. If the mode side is ready too, spawning happens now;
    /// otherwise Start or setLevelCatalog will start it when they run.
    /// </summary>
    public void spawnLevel() {
        readyExternal = true;
        if (readyInternal) {
            if (isEndless) {
                StartCoroutine(spawnEndlessObstacles());
                if (layout != null) {
                    // The endless range-check coroutine starts only when the layout asks for it;
                    // fixed levels make this choice in spawnLevelObstacles.
                    if (layout.updateInRangeEndless()) {
                        StartCoroutine(updateItemsInRange());
                    }
                }
            } else {
                spawnLevelObstacles();
            }
        }
    }

    /// <summary>
    /// Forces one extra check for a new endless item outside the per-frame loop; it still spawns
    /// only if the layout reports it is ready.
    /// </summary>
    public void nudgeEndlessObstacles() {
        spawnNewEndlessObstacles();
    }

    /// <summary>
    /// Asks each catalog in order and returns the first non-null prefab, or null when no catalog
    /// has the name. The special-prefab lookups below follow the same first-match rule.
    /// </summary>
    GameObject findPrefab(string name) {
        foreach (ObstacleCatalog item in catalogs) {
            GameObject ret = item.findPrefab(name);
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabStart() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabStart();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabEnd() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabEnd();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabStar() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabCollectStar();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabHighScore() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabHighScore();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }

    GameObject findPrefabSwitch4() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitch4();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitch3() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitch3();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }

    GameObject findPrefabSwitchBlueGold() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchBlueGold();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchBluePink() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchBluePink();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchBluePurple() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchBluePurple();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchGoldPurple() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchGoldPurple();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchPinkGold() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchPinkGold();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchPinkPurple() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchPinkPurple();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }

    GameObject findPrefabSwitchBlue() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchBlue();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchGold() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchGold();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchPurple() {
        for (int i = 0; i < catalogs.Length; i++) {
            GameObject ret = catalogs[i].findPrefabSwitchPurple();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }
    GameObject findPrefabSwitchPink() {
        for (int i = 0; i < catalogs.Length; i++) {

            GameObject ret = catalogs[i].findPrefabSwitchPink();
            if (ret != null) {
                return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects every catalog obstacle whose prefab root carries a LevelItem marked
    /// endlessAvailable, then sorts them for updateSortedObstacles. The list is allocated once,
    /// with capacity for all obstacles, and only cleared on later calls. obstaclesForDifficulty is
    /// not touched here; resetObstacleCounts restarts the eligible prefix.
    /// </summary>
    void prepareObstacles() {
        if (sortedObstacles != null) {
            sortedObstacles.Clear();
        } else {
            int cnt = 0;
            foreach (ObstacleCatalog cat in catalogs) {
                cnt += cat.countObstacles();
            }
            sortedObstacles = new List<LevelItem>(cnt);
        }
        foreach (ObstacleCatalog catalog in catalogs) {
            for (int i = 0; i < catalog.obstacles.Length; i++) {
                GameObject o = catalog.obstacles[i].prefab;
                LevelItem li = o.GetComponent<LevelItem>();
                if (li != null) {
                    if (li.endlessAvailable) {
                        sortedObstacles.Add(li);
                    }
                }
            }
        }
        if (sortedObstacles.Count > 0) {
            sortedObstacles.Sort(LevelItem.CompareItemSpawnLevel);
        }
    }

    /// <summary>
    /// In endless mode, removes everything except the start item and resets the counters. On fixed
    /// levels, each item gets a fresh random chance to toggle its reversal and flip before being
    /// reset.
    /// </summary>
    public void Reset() {
        if (GameModeModel.isEndless(AppModel.ActiveMode)) {
            cleanupEndlessObstacles(true);
        } else {
            foreach (LevelItem item in activeItems) {
                reverseLayoutItem(item);
                flipLayoutItem(item);
                item.reset();
                item.resetSwitcher();
            }
        }
    }

    /// <summary>
    /// Returns the counters to their initial values, so difficulty, the star count, the high score
    /// line and the eligible obstacle prefix all start over.
    /// </summary>
    void resetObstacleCounts() {
        spawnedItems = 0;
        spawnedStars = 0;
        spawnedHighScoreLine = false;
        lastDifficulty = -1;
        obstaclesForDifficulty = 0;
    }

    /// <summary>
    /// Grows the eligible prefix while entries have endlessStartEnd.x at most the difficulty,
    /// stopping at the first that exceeds it, so lower starts must come first. It scans forward
    /// only when the difficulty rises. With starts 0, 0, 2, 5 and difficulty 2 the prefix becomes
    /// 3; a later difficulty of 3 stops at the 5 and stays at 3.
    /// </summary>
    void updateSortedObstacles(int difficulty) {
        if (lastDifficulty >= difficulty) {
            return;
        }
        lastDifficulty = difficulty;
        int count = sortedObstacles.Count;
        for (int i = obstaclesForDifficulty; i < count; i++) {
            if (sortedObstacles[i].endlessStartEnd.x <= difficulty) {
                obstaclesForDifficulty += 1;
            } else {
                return;
            }
        }
    }

    GameObject randomObstacle(int difficulty) {
        updateSortedObstacles(difficulty);

        // Makes up to 100 random picks from the eligible prefix and returns null if every pick is
        // rejected.
        for (int i = 100; i > 0; i--) {
            int index = RandomModel.Range(0, obstaclesForDifficulty);
            LevelItem item = sortedObstacles[index];
            if (composer != null) {
                if (!composer.checkEndlessItemFilter(item)) {
                    continue;
                }
            }
            // Rejects an item that would force the blocked colour or repeat the last solid
            // switcher colour.
            if (item.endlessForceSwitch != ColorModel.Preset.None) {
                if (item.endlessForceSwitch == blockSpawningColor || item.endlessForceSwitch == lastSwitcher) {
                    continue; // found our last forced color
                }
            }
            // A positive endlessStartEnd.y is an exclusive upper difficulty: with y of 4, the item
            // is allowed at difficulty 3 but rejected at 4. A y of zero or less sets no upper
            // limit.
            if (item.endlessStartEnd.y > 0) {
                if (item.endlessStartEnd.y > difficulty) {
                    // fine, it's below the max allowed difficulty for this
                } else {
                    // not fine, we don't want this one
                    continue;
                }
            }
            return item.gameObject;
        }


        return null;

    }

    /// <summary>
    /// Spawns the first star prefab found in the catalogs, and only when the layout allows
    /// automatic stars.
    /// </summary>
    void spawnItemStar() {
        if (!layout.autoSpawnStar()) {
            return;
        }
        GameObject star = findPrefabStar();
        if (star != null) {
            spawnPrefabIntoLevel(star);
        }
    }

    /// <summary>
    /// Adds what goes in front of a freshly spawned endless obstacle: a switcher for its forced
    /// colour or, failing that, a gap. It runs before the obstacle itself is placed, so the
    /// switcher or gap is placed and added to activeItems first.
    /// </summary>
    void spawnItemSwitcher(LevelItem item) {
        if (!isEndless)
            return;

        if (item == null || activeItems.Count == 0) {
            return;
        }

        // The first obstacle that forces a colour gets no switcher. Its colour is recorded as
        // startColor and given to the start item instead.
        if (startColor == ColorModel.Preset.None && item.endlessForceSwitch != ColorModel.Preset.None) {
            startColor = item.endlessForceSwitch;
            startItem.endlessForceSwitch = startColor;
        } else {
            bool trackAsLastSwitcher = false;
            GameObject obj = null;
            // Maps the forced preset to a switcher prefab; only the four solid colours are
            // remembered as lastSwitcher.
            switch (item.endlessForceSwitch) {
                case ColorModel.Preset.Blue:
                    trackAsLastSwitcher = true;
                    obj = findPrefabSwitchBlue();
                    break;

                case ColorModel.Preset.Gold:
                    trackAsLastSwitcher = true;
                    obj = findPrefabSwitchGold();
                    break;

                case ColorModel.Preset.Purple:
                    trackAsLastSwitcher = true;
                    obj = findPrefabSwitchPurple();
                    break;

                case ColorModel.Preset.Pink:
                    trackAsLastSwitcher = true;
                    obj = findPrefabSwitchPink();
                    break;

                case ColorModel.Preset.Random:
                    obj = findPrefabSwitch4();
                    break;

                case ColorModel.Preset.RandomBlueGold:
                    obj = findPrefabSwitchBlueGold();
                    break;

                case ColorModel.Preset.RandomBluePink:
                    obj = findPrefabSwitchBluePink();
                    break;

                case ColorModel.Preset.RandomBluePurple:
                    obj = findPrefabSwitchBluePurple();
                    break;

                case ColorModel.Preset.RandomGoldPurple:
                    obj = findPrefabSwitchGoldPurple();
                    break;

                case ColorModel.Preset.RandomPinkGold:
                    obj = findPrefabSwitchPinkGold();
                    break;

                case ColorModel.Preset.RandomPinkPurple:
                    obj = findPrefabSwitchPinkPurple();
                    break;

                case ColorModel.Preset.Random3:
                    obj = findPrefabSwitch3();
                    break;

                default:
                    break;
            }
            if (obj != null) {
                if (trackAsLastSwitcher) {
                    lastSwitcher = item.endlessForceSwitch;
                } else {
                    lastSwitcher = ColorModel.Preset.None;
                }

                if (layout.autoSpawnSwitcher()) {
                    spawnPrefabIntoLevel(obj);
                }

            } else {
                // Reached for None, for unmapped presets and for a forced colour whose switcher
                // prefab is missing. With spawnedItems of 4 and the default thresholds the medium
                // gap is chosen; above 10, obj stays null and nothing is added.
                if (layout.autoSpawnGaps()) {
                    if (spawnedItems <= gapLargeLevel) {
                        obj = findPrefab(catalogNameGapLG);
                    } else if (spawnedItems <= gapMedLevel) {
                        obj = findPrefab(catalogNameGapMD);
                    } else if (spawnedItems <= gapSmallLevel) {
                        obj = findPrefab(catalogNameGapSM);
                    }

                    if (obj != null) {
                        spawnPrefabIntoLevel(obj);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns every collectible inside the instance and counts stars with a positive collect count,
    /// which feeds the difficulty and the high score check.
    /// </summary>
    void spawnCollectibles(GameObject obj) {
        Collectible[] all = obj.GetComponentsInChildren<Collectible>();
        if (all != null) {
            int cCount = all.Length;
            for (int i = 0; i < cCount; i++) {
                Collectible co = all[i];
                co.spawnItem(false);
                if(co.type == Collectible.Type.Star && co.collectCount > 0) {
                    spawnedStars += 1;
                }
            }
        }
    }

    PrefabPool prefabPool;
    /// <summary>
    /// Places one planned item of a fixed level. The pooled instance takes its settings from the
    /// plan entry and is parented under this object at the end of the sibling order. It is then
    /// randomly reversed and flipped, and handed to the layout with its plan index and plan size
    /// before joining activeItems.
    /// </summary>
    void spawnPrefabIntoLevelLayout(GameObject prefab, LevelLayoutLoader.ObstacleEntry entry, int index, int total) {
        if (prefab != null) {
            GameObject item = prefabPool.getInstance(prefab);
            LevelItem li = item.GetComponentInChildren<LevelItem>();
            if (li == null) {
                Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", item.name);

            }
            li.updateFromEntry(entry);
            li.mTransform.SetParent(mTransform, false);
            li.mTransform.SetAsLastSibling();


            reverseLayoutItem(li);
            flipLayoutItem(li);

            spawnCollectibles(item);

            layout.placeNextItem(li, activeItems, index, total);
            activeItems.Add(li);
            activeItemsSorted = false;
            if (gameDelegate != null) {
                gameDelegate.levelItemSpawned(li);
            }
        }
    }

    /// <summary>
    /// Places a helper item such as a start, star, switcher, gap or high score line, with no plan
    /// data and no reversal or flip; index and total are passed as 0. An instance without a
    /// LevelItem is deactivated and dropped.
    /// </summary>
    void spawnPrefabIntoLevel(GameObject prefab) {
        if (prefab != null) {
            GameObject item = prefabPool.getInstance(prefab);
            if (item == null) {
                return;
            }
            LevelItem li = item.GetComponentInChildren<LevelItem>();
            if (li == null) {
                Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", item.name);
                item.Deactivate();
                return;
            }


            li.mTransform.SetParent(mTransform, false);
            li.mTransform.SetAsLastSibling();

            spawnCollectibles(item);

            layout.placeNextItem(li, activeItems, 0, 0);
            activeItems.Add(li);
            activeItemsSorted = false;
            if (gameDelegate != null) {
                gameDelegate.levelItemSpawned(li);
            }
        }
    }

    /// <summary>
    /// Negating the speed and toggling the flag together means a second call restores the original
    /// state.
    /// </summary>
    void doReverse(LevelItem item) {
        item.setSpeed(-item.speed);
        item.reversed = !item.reversed;
    }
    /// <summary>
    /// Toggles the flipped flag and mirrors the item: by rotating 180 degrees around Y when
    /// useScaleToFlip is off, otherwise by negating a scale axis. Left-pivot layouts negate Y scale
    /// on the item and on each collectible it returns; for a collectible under the item the two
    /// negations cancel, so it moves with the mirror but keeps its own orientation. Other layouts
    /// negate X on the item only.
    /// </summary>
    void doFlip(LevelItem item) {
        item.flipped = !item.flipped;
        if (useScaleToFlip) {
            if (layoutLeftPivot(item)) {
                Vector3 s = item.transform.localScale;
                s.y = -s.y;
                item.transform.localScale = s;
                Collectible[] cols = item.returnCollectibles();
                foreach (Collectible col in cols) {
                    s = col.gameObject.transform.localScale;
                    s.y = -s.y;
                    col.gameObject.transform.localScale = s;
                }

            } else {
                Vector3 s = item.transform.localScale;
                s.x = -s.x;
                item.transform.localScale = s;
            }
        } else {
            Vector3 s = item.transform.localEulerAngles;
            s.y += 180;
            item.transform.localEulerAngles = s;
        }
    }

    /// <summary>
    /// Fixed-level reversal is skipped for items that cannot reverse or may only reverse in endless
    /// mode. Otherwise it always happens when forceReverse is set, and on a coin toss when it is
    /// not.
    /// </summary>
    void reverseLayoutItem(LevelItem item) {
        if (!item.endlessCanReverse) {
            return;
        }
        if (item.canReverseEndlessOnly) {
            return;
        }

        if (forceReverse) {
            doReverse(item);
        } else if (RandomModel.Bool()) {
            doReverse(item);
        }
    }
    /// <summary>
    /// Endless reversal accepts either flag and, unless forced, reverses items spawned at an odd
    /// spawnedItems count, so consecutive obstacles alternate. The obstacle spawned at count 3 is
    /// reversed; the one at count 4 is not.
    /// </summary>
    void reverseEndlessItem(LevelItem item) {
        if (item.endlessCanReverse || item.canReverseEndlessOnly) {
            if (forceReverse) {
                doReverse(item);
            } else if ((spawnedItems & 1) == 1) {
                doReverse(item);
            }
        }
    }

    /// <summary>
    /// Same rules as reverseLayoutItem, applied to flipping.
    /// </summary>
    void flipLayoutItem(LevelItem item) {
        if (!item.endlessCanFlip) {
            return;
        }
        if (item.canFlipEndlessOnly) {
            return;
        }
        if (forceItemFlip) {
            doFlip(item);
        } else if (RandomModel.Bool()) {
            doFlip(item);
        }
    }
    /// <summary>
    /// Unlike endless reversal, endless flipping is random rather than alternating.
    /// </summary>
    void flipEndlessItem(LevelItem item) {
        if (item.endlessCanFlip || item.canFlipEndlessOnly) {
            if (forceItemFlip) {
                doFlip(item);
            } else if (RandomModel.Bool()) {
                doFlip(item);
            }
        }
    }
    /// <summary>
    /// Make every eligible item reverse or flip instead of leaving it to chance or parity.
    /// </summary>
    public bool forceReverse = false;
    public bool forceItemFlip = false;

    /// <summary>
    /// Spawns one endless obstacle and its extras. The difficulty is the larger of obstacles and
    /// stars spawned so far, taken before this item's own stars are counted. spawnedItems grows
    /// only after placement, so it is also this obstacle's zero-based index for reversal parity.
    /// </summary>
    void spawnEndlessPrefab(GameObject prefab, bool addStar = false) {
        if (prefab == null) {
            return;
        }

        GameObject item = prefabPool.getInstance(prefab);
        LevelItem li = item.GetComponentInChildren<LevelItem>();
        if (li == null) {
            Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", item.name);
        }
        // A pooled instance may not have cached its transform yet; it is cached here before being
        // used for parenting.
        if (li.mTransform == null) {
            li.mTransform = li.transform;
        }

        li.mTransform.SetParent(mTransform, false);
        li.mTransform.SetAsLastSibling();

        // Clears state left over from the item's previous use in the pool.
        li.reset();
        li.resetSwitcher();

        li.setDifficulty(Mathf.Max(spawnedItems, spawnedStars), RandomModel.Value(), minEndlessEasySetting);
        reverseEndlessItem(li);
        flipEndlessItem(li);
        spawnCollectibles(item);

        spawnItemSwitcher(li);

        // addStar comes from the spawn loop; a star is added only when the obstacle also asks for
        // one.
        if (addStar && li.endlessForceStar) {
            spawnItemStar();
        }
        layout.placeNextItem(li, activeItems, 0, 0);
        spawnedItems += 1;
        activeItems.Add(li);
        activeItemsSorted = false;
        if (gameDelegate != null) {
            gameDelegate.endlessItemSpawned(li);
        }
    }

    /// <summary>
    /// Builds a fixed level from the layout file of the active mode, difficulty and level, looking
    /// up each plan entry by name. Entries with no prefab are skipped, but the index still
    /// advances, so the layout sees plan positions and the full plan count.
    /// </summary>
    void spawnLevelObstacles() {
        layout.init(false);
        if (composer != null) {
            composer.init(layout, false);
        }
        activeItems = new List<LevelItem>();
        TextAsset file = activeLevelCatalog.getLayout(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);

        List<LevelLayoutLoader.ObstacleEntry> plan = LevelLayoutLoader.Instance.loadObstacles(file);
        int count = plan.Count;
        int index = 0;
        foreach (LevelLayoutLoader.ObstacleEntry entry in plan) {
            GameObject prefab = findPrefab(entry.name);
            spawnPrefabIntoLevelLayout(prefab, entry, index, count);
            index += 1;
        }



        // When the layout wants out-of-range handling, items use culling groups if the active game
        // mode asks for them, otherwise the per-frame bounds coroutine. With no active game mode
        // the coroutine is used.
        if (layout.checkOutOfRangeObstacles()) {
            if (GameModeController.activeGameMode != null) {
                if (GameModeController.activeGameMode.useCullingGroupRangeChecks) {
                    setupItemCullingGroups();
                } else {
                    StartCoroutine(updateItemsInRange());
                }
            } else {
                StartCoroutine(updateItemsInRange());
            }
        }
    }

    /// <summary>
    /// Sets up an endless run: a fresh activeItems, the sorted obstacle list, initialised delegates
    /// and the start prefab, which becomes activeItems[0] and startItem. It then loops once per
    /// frame for as long as the coroutine runs. Each pass first removes items out of range, then
    /// adds at most one new obstacle.
    /// </summary>
    IEnumerator spawnEndlessObstacles() {
        Transform mTransform = transform;
        activeItems = new List<LevelItem>();
        prepareObstacles();
        layout.init(false);
        if (composer != null) {
            composer.init(layout, false);
        }


        GameObject startPrefab = findPrefabStart();
        spawnPrefabIntoLevel(startPrefab);
        layout.updateStartPos();
        if (activeItems.Count > 0) {
            startItem = activeItems[0];
        } else {
            startItem = null;
        }

        bool done = false;
        while (!done) {
            cleanupEndlessObstacles(false);
            spawnNewEndlessObstacles();
            yield return null;
        }
    }

    /// <summary>
    /// Gives the camera to each item present at the time of the call, for its culling group.
    /// </summary>
    void setupItemCullingGroups() {
        Camera cam = mCam.getCamera();
        int cnt = activeItems.Count;
        for (int i = 0; i < cnt; i++) {
            activeItems[i].setCullingGroup(cam);
        }
    }

    /// <summary>
    /// Each frame, passes the camera's visible bounds and inRangeBuffer to every active item and
    /// leaves the in-range decision to the item.
    /// </summary>
    IEnumerator updateItemsInRange() {
        bool done = false;
        while (!done) {
            Vector2 camBounds = mCam.getVisibleBounds();
            int cnt = activeItems.Count;
            for (int i = 0; i < cnt; i++) {
                LevelItem item = activeItems[i];
                item.checkVisibleBounds(mCam, camBounds, inRangeBuffer);
            }
            yield return null;
        }
    }

    public void updateColors() {
        foreach (LevelItem item in activeItems) {
            item.reset();
        }
    }

    /// <summary>
    /// Runs when the layout says another item is needed. The high score line appears once per run,
    /// on the first check after the stars spawned reach the stored top score. With a top score of
    /// 20 it comes after 20 stars, and the flag is set even if no prefab exists, so it is not
    /// retried. The composer may supply the next obstacle; otherwise one is drawn at random at the
    /// current difficulty.
    /// </summary>
    void spawnNewEndlessObstacles() {
        //new endless
        if (layout.readyForNewEndlessItem(mCam)) {
            GameObject obj = null;
            if (showHighScore && modeHighScore > 0 && spawnedStars >= modeHighScore && spawnedHighScoreLine == false) {
                obj = findPrefabHighScore();
                if (obj != null) {
                    spawnPrefabIntoLevel(obj);
                }
                spawnedHighScoreLine = true;
            }

            obj = null;
            if (composer != null) {
                obj = composer.getEndlessCompositionItem(spawnedStars, spawnedItems, modeHighScore);
            }
            if (obj == null) {
                obj = randomObstacle(Mathf.Max(spawnedItems, spawnedStars));
            }
            if (obj != null) {
                spawnEndlessPrefab(obj, true);
            }
        }
    }

    /// <summary>
    /// With forceAll, tears the endless run back to its start item and resets the colours,
    /// counters, high score and both delegates. Otherwise it removes old items that left the camera
    /// range, either through the layout's own count or through the default bounds check.
    /// </summary>
    void cleanupEndlessObstacles(bool forceAll) {

        if (forceAll) {

            // Walks backwards, deactivating every item except start items and reporting each
            // despawn. activeItems[0] is then kept as the only entry, which relies on the start
            // prefab having been spawned first.
            for (int i = activeItems.Count - 1; i >= 0; i--) {
                GameObject go = activeItems[i].gameObject;
                if (go.GetComponent<LevelItemStart>() != null) {
                    continue;
                }
                if (gameDelegate != null) {
                    gameDelegate.endlessItemDespawned(activeItems[i]);
                }
                go.Deactivate();
            }
            LevelItem start = activeItems[0];
            activeItems.Clear();
            activeItems.Add(start);
            activeItemsSorted = false;
            startColor = ColorModel.Preset.None;
            lastSwitcher = startColor;
            blockSpawningColor = ColorModel.Preset.None;
            // Read again, so a changed top score applies to the next run.
            modeHighScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.ActiveMode));
            resetObstacleCounts();
            layout.resetToStart();
            if (composer != null) {
                composer.resetToStart();
            }
            if (gameDelegate != null) {
                gameDelegate.endlessLevelReset();
            }
        } else {
            int removeCount = 0;
            if (layout.controlEndlessRemove()) {
                removeCount = layout.countEndlessItemsToRemove(mCam, activeItems, gameDelegate);
            } else {
                Vector2 min;
                Vector2 max;
                Vector2 camBounds = mCam.getVisibleBounds();
                int cnt = activeItems.Count;
                // Starts at 1 to skip the start item and stops at the first item still in range,
                // so only the oldest items at the front are removed. camBounds.x is the lower
                // visible edge and camBounds.y the upper one. With bounds 10 to 20 and a buffer of
                // 5, an item whose max y is below 5 or whose min y is above 25 is removed.
                for (int i = 1; i < cnt; i++) {
                    LevelItem item = activeItems[i];
                    item.getEndlessBounds(out min, out max);
                    if (min.y > camBounds.y + obstacleBuffer || max.y < camBounds.x - obstacleBuffer) {
                        removeCount += 1;
                        if (gameDelegate != null) {
                            gameDelegate.endlessItemDespawned(item);
                        }
                        item.gameObject.Deactivate();
                    } else {
                        break;
                    }
                }
            }
            // Walks backwards so that RemoveAt never shifts an unvisited index. It drops every
            // deactivated item except start items, whichever path deactivated them.
            if (removeCount > 0) {
                int cnt = activeItems.Count;
                for (int i = cnt - 1; i >= 0; i--) {
                    if (activeItems[i].gameObject.activeSelf == false) {
                        if ((activeItems[i] is LevelItemStart) == false) {
                            activeItems.RemoveAt(i);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Returns the item's index in activeItems, as it stands without sorting, divided by the count.
    /// Index 2 of 10 gives 0.2 and the last item 0.9, so the result never reaches 1. Unknown items
    /// and an empty list give 0.
    /// </summary>
    public float calculateItemProgress(LevelItem item) {
        if (activeItems.Count == 0) {
            return 0;
        }
        float progress = activeItems.IndexOf(item);
        if (progress < 0) {
            return 0;
        }
        return progress / activeItems.Count;
    }

    /// <summary>
    /// Sorts by height, or by inverted height, only once after each spawn. When the layout disables
    /// height sorting, the list stays in spawn order and is simply marked as sorted.
    /// </summary>
    void sortActiveItems() {
        if (layout != null) {
            if (layout.shouldSortItemsByHeight() == false) {
                    activeItemsSorted = true;
                    return;
            }
        }
        if (!activeItemsSorted && activeItems != null) {
            if (layout.shouldSortItemsInverted()) {
                activeItems.Sort(LevelItem.CompareItemHeightInverted);
            } else {
                activeItems.Sort(LevelItem.CompareItemHeight);
            }
            activeItemsSorted = true;
        }
    }

    /// <summary>
    /// Returns the first switcher collectible after the given item in sorted order. An item not in
    /// the list is treated as index 0, so the search then begins at the second entry.
    /// </summary>
    public Collectible getNextSwitcher(LevelItem after) {
        if (activeItems == null) {
            return null;
        }
        sortActiveItems();
        int index = activeItems.IndexOf(after);
        if (index < 0) {
            index = 0;
        }
        if (index >= 0) {
            for (int i = index + 1; i < activeItems.Count; i++) {
                if (activeItems[i] is Collectible) {
                    Collectible col = (Collectible)activeItems[i];
                    if (col.type == Collectible.Type.Switcher) {
                        return col;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the live sorted list rather than a copy, so any change by the caller alters the
    /// level's own list.
    /// </summary>
    public List<LevelItem> getAllItems() {
        if (activeItems == null) {
            return null;
        }
        sortActiveItems();
        return activeItems;

    }

    /// <summary>
    /// A null item and an unknown item both give the second entry; the last item yields null.
    /// </summary>
    public LevelItem getNextItem(LevelItem after) {
        if (activeItems == null) {
            return null;
        }
        sortActiveItems();
        if (after == null && activeItems.Count > 1) {
            return activeItems[1];
        }
        int index = activeItems.IndexOf(after);
        if (index < 0) {
            index = 0;
        }
        if (index >= 0 && index < activeItems.Count - 1) {
            return activeItems[index + 1];
        }
        return null;
    }
    /// <summary>
    /// Returns null for a null item, an unknown item or the first entry.
    /// </summary>
    public LevelItem getPrevItem(LevelItem after) {
        if (activeItems == null || after == null) {
            return null;
        }
        sortActiveItems();
        int index = activeItems.IndexOf(after);
        if (index < 1) {
            return null;
        }
        return activeItems[index - 1];
    }

    /// <summary>
    /// Predicts the colour after an item by scanning later entries for the first switcher
    /// collectible or the first item that forces a switch. A switcher offering four or more colours
    /// reports Random. One with fewer returns one of its colours picked at random, so repeat calls
    /// may differ. An item not in the list gives None.
    /// </summary>
    public ColorModel.Preset getNextColor(LevelItem after) {
        if (activeItems == null) {
            return ColorModel.Preset.None;
        }
        sortActiveItems();
        int index = activeItems.IndexOf(after);
        if (index >= 0) {
            int cnt = activeItems.Count;
            for (int i = index + 1; i < cnt; i++) {
                if (activeItems[i] is Collectible) {
                    Collectible col = (Collectible)activeItems[i];
                    if (col.type == Collectible.Type.Switcher) {
                        if (col.colorTypes.Length >= 4) {
                            return ColorModel.Preset.Random;
                        } else {
                            int r = RandomModel.Range(0, col.colorTypes.Length);
                            return col.colorTypes[r];
                        }
                    }
                } else {
                    if (activeItems[i].endlessForceSwitch != ColorModel.Preset.None) {
                        Debug.LogFormat("NEXT COLOR from {0} to {1} gives {2}", after.name, activeItems[i].name, activeItems[i].endlessForceSwitch);
                        return activeItems[i].endlessForceSwitch;
                    }
                }
            }
        }
        return ColorModel.Preset.None;
    }

    /// <summary>
    /// Orders higher y first: lhs below rhs returns 1, lhs above rhs returns -1, and differences
    /// within Mathf.Epsilon count as equal.
    /// </summary>
    static int CompareItemHeight(LevelItem lhs, LevelItem rhs) {
        if (lhs == rhs) {
            return 0;
        }
        float height = lhs.getPosition().y - rhs.getPosition().y;
        if (Mathf.Abs(height) > Mathf.Epsilon) {
            if (height < 0) {
                return 1;
            } else if (height > 0) {
                return -1;
            }
        }
         return 0;
    }

    /// <summary>
    /// Finds the nearest safe item at or behind the target along layoutDir, letting the target sit
    /// up to half the item's size behind the item's position. With layoutDir up, an item at y 10 of
    /// size 4 accepts targets from y 8 upward; a target at 9 gives a distance of -1.
    /// </summary>
    LevelItem getSafeItemUnder(Vector3 targetPos) {
        float shortest = float.MaxValue;
        int best = -1;
        int cnt = activeItems.Count;
        for (int i = 0; i < cnt; i++) {
            LevelItem item = activeItems[i];
            if (!item.isSafe) {
                continue;
            }
            Vector3 diff = targetPos - item.getPosition();
            float dist = Vector3.Dot(layoutDir, diff);
            if (dist >= item.size * -0.5f && shortest > dist) {
                shortest = dist;
                best = i;
            }
        }
        if (best < 0) {
            return null;
        }
        return activeItems[best];
    }

    /// <summary>
    /// Finds the nearest safe item at or ahead of the target along layoutDir and returns a point
    /// 0.3 of its size behind its position. With allowUnderIfInside, the item may also lie up to
    /// half its size behind the target. An item at y 10 of size 5 gives y 8.5. With no match the
    /// target is returned unchanged.
    /// </summary>
    public Vector3 getSafeZoneOver(Vector3 targetPos, bool allowUnderIfInside) {
        float shortest = float.MaxValue;
        int best = -1;
        float sectionSize = allowUnderIfInside ? -0.5f : 0;
        int cnt = activeItems.Count;
        for (int i = 0; i < cnt; i++) {
            LevelItem item = activeItems[i];
            if (!item.isSafe) {
                continue;
            }
            Vector3 diff = item.getPosition() - targetPos;
            float dist = Vector3.Dot(layoutDir, diff);
            if (dist >= item.size * sectionSize && shortest > dist) {
                shortest = dist;
                best = i;
            }
        }
        if (best < 0) {
            return targetPos;
        }
        LevelItem bestItem = activeItems[best];
        Vector3 position = bestItem.getPosition();
        position -= layoutDir * (bestItem.size * 0.3f);
        return position;
    }

    /// <summary>
    /// Moves a target out of the first unsafe, non-zero-sized item whose half-size band contains
    /// it, to the nearer edge of that band. With an item at y 10 of size 4, a target at 9 becomes 8
    /// and one at 11.5 becomes 12. Targets outside every band are returned unchanged.
    /// </summary>
    public Vector3 getSafeLocation(Vector3 startPos, Vector3 targetPos, bool allowBuffer = true) {
        int cnt = activeItems.Count;
        for (int i = 0; i < cnt; i++) {
            LevelItem item = activeItems[i];
            if (item.isSafe) {
                continue;
            }
            if (item.size <= Mathf.Epsilon) {
                continue;
            }
            Vector3 pos = item.getPosition();
            float itemSize = item.size * 0.5f;
            Vector3 diff = targetPos - pos;
            float dist = Vector3.Dot(layoutDir, diff);
            if (dist < 0 && -dist < itemSize) {
                Vector3 newPos = pos - itemSize * layoutDir;
                return newPos;
            } else if (dist > 0 && dist < itemSize) {
                Vector3 newPos = pos + itemSize * layoutDir;
                return newPos;
            }
        }
        return targetPos;
    }

    /// <summary>
    /// Picks a respawn point from the safe items under the current position and under the given
    /// item, preferring the one further along layoutDir when they differ. When neither exists, it
    /// falls back to the item's own position and then to fromPos.
    /// </summary>
    public Vector3 getSafeLocation(Vector3 fromPos, LevelItem fromItem) {
        LevelItem item = getSafeItemUnder(fromPos);
        LevelItem fromSafeItem = null;
        if (fromItem != null) {
            fromSafeItem = getSafeItemUnder(fromItem.getPosition());
        }
        if (item != null) {
            if (fromSafeItem != null && fromSafeItem != item) {
                Vector3 diff = item.getPosition() - fromSafeItem.getPosition();
                float dot = Vector3.Dot(diff, layoutDir);
                if (dot > 0) {
                    return getSafeLocationFromItem(item);
                } else {
                    return getSafeLocationFromItem(fromSafeItem);
                }
            }
            return getSafeLocationFromItem(item);
        } else if (fromSafeItem != null) {
            return getSafeLocationFromItem(fromSafeItem);
        }
        if (fromItem != null) {
            return fromItem.getPosition();
        }
        return fromPos;
    }

    /// <summary>
    /// Offsets the safe item's position by size times (safeRespawnPosition - 0.5) along layoutDir;
    /// with the default 0.3 and a size of 5, that is 1 unit back.
    /// </summary>
    Vector3 getSafeLocationFromItem(LevelItem safeItem) {
        float szDiff = safeItem.size * (safeRespawnPosition - 0.5f);
        Vector3 newPos = safeItem.getPosition() + szDiff * layoutDir;
        return newPos;
    }

    /// <summary>
    /// Both pivot queries defer to the layout delegate and report false when none is set; doFlip
    /// uses the left-pivot answer to choose its scale axis.
    /// </summary>
    public bool layoutBottomPivot(LevelItem forItem) {
        if (layout != null) {
            return layout.usesBottomPivot(forItem);
        }
        return false;
    }
    public bool layoutLeftPivot(LevelItem forItem) {
        if (layout != null) {
            return layout.usesLeftPivot(forItem);
        }
        return false;
    }
}
