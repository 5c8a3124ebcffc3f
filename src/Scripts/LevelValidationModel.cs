/*
 * Checks the scene's level setup. It maps each game mode to its controller and indexes obstacle
 * catalog entries by name. It then loads every level file of each mode found in the level catalogs
 * and checks the level's obstacles against those catalog entries. Each finding becomes a report
 * entry tagged with a category and a severity, and a summary is logged at the end. ValidateAll
 * clears the shared collections at the start of each run, and the validation steps fill them in
 * order: controllers, then catalogs, then levels.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// One report line plus its string properties; the severity helpers always put "category" and
/// "severity" keys here.
/// </summary>
public class ValidationReportEntry
{
    public string text;
    public Dictionary<string, string> props;

    public ValidationReportEntry(string t, Dictionary<string, string> p)
    {
        this.text = t;
        // A null property map is replaced with an empty one, so props is never null.
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        this.props = p;
    }
}

public class LevelValidationModel
{
    /// <summary>
    /// Layer indices that a ColorObstacle collider may use without a warning. NameToLayer returns
    /// -1 for an unknown name, so a missing layer adds -1, which no GameObject layer matches.
    /// </summary>
    private List<int> validLayers = new List<int>();
    /// <summary>
    /// Only reachable through Instance, so every caller shares one model and its collections.
    /// </summary>
    private LevelValidationModel() {
        validLayers = new List<int>();
        obstacleLayer = UnityEngine.LayerMask.NameToLayer("obstacles");
        validLayers.Add(obstacleLayer);
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("Boundary"));
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("PhysicsObstacle"));
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("ballCollideOnly"));
        }

    /// <summary>
    /// Obstacle name to prefab and owning catalog; when names repeat across catalogs, the last
    /// catalog read wins.
    /// </summary>
    private Dictionary<string, CatalogEntry> catalogEntries;
    /// <summary>
    /// Mode to the controller object that supports it; the last controller seen for a mode is kept.
    /// </summary>
    private Dictionary<AppModel.Mode, GameObject> modeControllers;
    private List<ValidationReportEntry> validationReportItems;

    private int obstacleLayer;
    private ValidationMode validationMode;
    private Type obstacleComponent;
    private ObstacleReplacementSet obstacleReplacements;

    private static LevelValidationModel _instance;

    /// <summary>
    /// The first access constructs the model and runs init, so the collections exist before any
    /// validation runs.
    /// </summary>
    public static LevelValidationModel Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LevelValidationModel();
                _instance.init();
            }
            return _instance;
        }
    }

    private void init() {
        catalogEntries = new Dictionary<string, CatalogEntry>();
        modeControllers = new Dictionary<AppModel.Mode, GameObject>();
        validationReportItems = new List<ValidationReportEntry>();
    }

    /// <summary>
    /// The name of each value is stored as the "category" property of report entries, and
    /// presentReport filters on it.
    /// </summary>
    private enum Category {NoControllers, MultipleControllers, NoObstacleCatalogs, NoLevelCatalogs, MissingLevelEntry, NoObstaclePrefab, NoObstacleEntry, BadCollisionLayer, HeavyPolyCollider, NonTriggerCollider, KillObstacle, ZeroScale, ZeroCycleTime, Features, ObstacleComponent, Other}

    /// <summary>
    /// The "record" severity is stored but not logged, and presentReport does not count it as an
    /// error or warning. All four helpers write into the caller's dictionary, overwriting any
    /// existing category or severity keys.
    /// </summary>
    private void Record(string t, Category cat = Category.Other, Dictionary<string, string> p = null)
    {
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        p["category"] = cat.ToString();
        p["severity"] = "record";
        this.validationReportItems.Add(new ValidationReportEntry(t, p));
    }

    private void Note(string t, Category cat = Category.Other, Dictionary<string, string> p = null)
    {
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        p["category"] = cat.ToString();
        p["severity"] = "note";
        Debug.Log(t);
        this.validationReportItems.Add(new ValidationReportEntry(t, p));
    }

    private void Warning(string t, Category cat = Category.Other, Dictionary<string, string> p = null)
    {
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        p["category"] = cat.ToString();
        p["severity"] = "warning";
        Debug.LogWarning(t);
        this.validationReportItems.Add(new ValidationReportEntry(t, p));
    }
    private void Error(string t, Category cat = Category.Other, Dictionary<string, string> p = null)
    {
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        p["category"] = cat.ToString();
        p["severity"] = "error";
        Debug.LogError(t); 
        validationReportItems.Add(new ValidationReportEntry(t, p));
    }

    /// <summary>
    /// Flags and prefabs for obstacle replacement; ValidateAll stores the set in a field for the
    /// run.
    /// </summary>
    public struct ObstacleReplacementSet
    {
        public bool replaceStandardSwitcher;
        public GameObject standardSwitcherPrefab;
        public bool replaceLaunchSwitcher;
        public GameObject launchSwitcherPrefab;
        public bool replaceStandardSpike;
        public GameObject standardSpikePrefab;
        public bool replaceLineSpike;
        public GameObject lineSpikePrefab;
        public bool modifySwooshSwitchers;
        public bool modifyGravitySwitchers;
    }

    /// <summary>
    /// Stores the replacement set and then runs the full validation; the set stays in the field for
    /// later calls.
    /// </summary>
    public bool ValidateAll(ValidationMode mode, ObstacleReplacementSet replacementSet)
    {
        obstacleReplacements = replacementSet;
        return this.ValidateAll(mode);
    }

    /// <summary>
    /// Stores the component type and then runs the same full validation.
    /// </summary>
    public bool ValidateAll(ValidationMode mode, Type component)
    {
        obstacleComponent = component;
        return this.ValidateAll(mode);
    }


    /// <summary>
    /// Returns true only when no check that reports an error failed; warnings never change the
    /// result.
    /// </summary>
    public bool ValidateAll(ValidationMode mode)
    {
        this.validationMode = mode;
        // Rebuilt on every run, so the summary count reflects only this validation.
        this.prefabModes = new Dictionary<GameObject, HashSet<AppModel.Mode>>();

        var valid = true;
        validationReportItems.Clear();
        catalogEntries.Clear();
        modeControllers.Clear();

        // the editor's mode controllers and obstacle catalogs, and the level catalogs of the scene
        LevelEditorOrganizer organizer = LevelEditorOrganizer.Instance;
        foreach (GameModeController ctrl in organizer.allModes)
        {
            foreach (AppModel.Mode m in ctrl.supportedModes)
            {
                // A repeated mode is reported, but the map is still overwritten, so the later
                // controller in allModes is kept.
                if (modeControllers.ContainsKey(m))
                {
                    Error(string.Format("{0} has more than one controller", m), Category.MultipleControllers);
                    valid = false;
                }
                modeControllers[m] = ctrl.gameObject;
            }
        }
        if (organizer.catalogs.Length == 0)
        {
            Error("No obstacle catalogs", Category.NoObstacleCatalogs);
            valid = false;
        }
        foreach (ObstacleCatalog catalog in organizer.catalogs)
        {
            foreach (ObstacleCatalog.Entry entry in catalog.obstacles)
            {
                catalogEntries[entry.name] = new CatalogEntry(entry.prefab, catalog);
            }
        }
        ModeLevelCatalog[] levelCatalogs = UnityEngine.Object.FindObjectsOfType<ModeLevelCatalog>();
        if (levelCatalogs.Length == 0)
        {
            Error("No level catalogs", Category.NoLevelCatalogs);
            valid = false;
        }
        // Each level catalog contributes its first non-endless mode, and Distinct validates each
        // mode once. For example, catalogs {Endless, Classic} and {Classic} both yield Classic, so
        // Classic is validated once. First throws if a catalog lists no non-endless mode.
        foreach (AppModel.Mode m in levelCatalogs.Select(c => c.supportedModes.First(sm => !GameModeModel.isEndless(sm))).Distinct())
        {
            // The &= keeps later modes validating after one fails.
            valid &= validateMode(m);
        }

        presentReport();
        return valid;
    }

    private Dictionary<GameObject, HashSet<AppModel.Mode>> prefabModes;
    private AppModel.Mode currentMode;
    private ObstacleCatalog currentCatalog;

    /// <summary>
    /// Returns nothing when predicate is false. Otherwise it groups that category's entries by the
    /// given property, with the largest group first. Entries read here must carry the key;
    /// NoObstaclePrefab entries get "name" from validateOne.
    /// </summary>
    private IGrouping<string, ValidationReportEntry>[] filterItemsBy(Category cat, string key, bool predicate)
    {
        if (!predicate)
        {
            return new IGrouping<string, ValidationReportEntry>[]{ };
        }
        return this.validationReportItems.Where(i => i.props["category"] == cat.ToString()).GroupBy(i => i.props[key]).OrderByDescending(ps => ps.Count()).ToArray();
    }

    private int countItemsBySeverity(string severity)
    {
        return this.validationReportItems.Where(i => i.props["severity"] == severity).Count();
    }

    /// <summary>
    /// Counts only the error and warning severities. Missing-prefab groups are listed only when
    /// errors exist; for example, prefab "x" missing in three levels logs "No prefab x: 3
    /// level(s)".
    /// </summary>
    private void presentReport()
    {
        int errors = countItemsBySeverity("error");
        int warnings = countItemsBySeverity("warning");
        foreach (var group in filterItemsBy(Category.NoObstaclePrefab, "name", errors > 0))
        {
            Debug.LogFormat("No prefab {0}: {1} level(s)", group.Key, group.Count());
        }
        if (errors + warnings == 0)
        {
            // prefabModes.Count is the number of distinct prefabs that some level referenced.
            Debug.LogFormat("Validation clean: {0} prefabs in use", prefabModes.Count);
        }
        else
        {
            Debug.LogFormat("Validation: {0} error(s), {1} warning(s)", errors, warnings);
        }
    }

    /// <summary>
    /// Validates every level of every catalog that supports the mode, not just the catalog that
    /// nominated it, so a level file listed in two such catalogs is checked twice.
    /// </summary>
    private bool validateMode(AppModel.Mode modeId)
    {

        currentMode = modeId;

        var valid = true;
        if (!modeControllers.ContainsKey(modeId))
        {
            Error(string.Format("{0} has no controller", modeId), Category.NoControllers);
            valid = false;
        }
        foreach (ModeLevelCatalog levels in UnityEngine.Object.FindObjectsOfType<ModeLevelCatalog>().Where(c => c.supportsMode(modeId)))
        {
            foreach (TextAsset asset in levels.getAllLevels())
            {
                // A null slot in a catalog's level arrays counts as an error, and that slot is
                // skipped.
                if (asset == null)
                {
                    Error(string.Format("{0}: a level of {1} has no file", modeId, levels.name), Category.MissingLevelEntry);
                    valid = false;
                    continue;
                }
                valid &= validateOne(asset, modeId);
            }
        }
        return valid;
    }

    /// <summary>
    /// Loads the obstacle entries of one level. Each name must resolve to a catalog prefab, and
    /// each prefab's use is recorded per mode. Size and scale, and then the collider layer and
    /// trigger flag of every ColorObstacle part, are checked.
    /// </summary>
    private bool validateOne(TextAsset asset, AppModel.Mode modeId)
    {
        var valid = true;
        foreach (LevelLayoutLoader.ObstacleEntry entry in LevelLayoutLoader.Instance.loadObstacles(asset))
        {
            var p = new Dictionary<string, string> { { "level", asset.name }, { "name", entry.name } };
            CatalogEntry found;
            // A name that is not in the catalogs and a catalog entry with a null prefab are both
            // reported the same way, and the rest of the checks for that entry are skipped.
            if (!catalogEntries.TryGetValue(entry.name, out found) || found.prefab == null)
            {
                Error(string.Format("{0}: no prefab for {1}", asset.name, entry.name), Category.NoObstaclePrefab, p);
                valid = false;
                continue;
            }
            currentCatalog = found.catalog;
            if (!prefabModes.ContainsKey(found.prefab))
            {
                prefabModes[found.prefab] = new HashSet<AppModel.Mode>();
            }
            prefabModes[found.prefab].Add(modeId);

            // an item of no size or scale leaves no gap to the next
            if (entry.size == 0f || (entry.scale.HasValue && (entry.scale.Value.x == 0f || entry.scale.Value.y == 0f)))
            {
                // The check fires when the size is exactly zero or either scale axis is zero; for
                // example, scale (1, 0) fails. A null scale leaves only size checked.
                Error(string.Format("{0}: {1} takes no room, no gap to the next item", asset.name, entry.name), Category.ZeroScale, p);
                valid = false;
            }
            // The true argument includes inactive children, so disabled parts are checked too;
            // these findings are warnings and leave valid unchanged.
            foreach (ColorObstacle part in found.prefab.GetComponentsInChildren<ColorObstacle>(true))
            {
                Collider2D col = part.GetComponent<Collider2D>();
                // Only a Collider2D on the part's own object is looked at.
                if (col != null && !validLayers.Contains(part.gameObject.layer))
                {
                    Warning(string.Format("{0}: {1} collides on layer {2}", asset.name, part.name, part.gameObject.layer), Category.BadCollisionLayer, p);
                }
                if (col != null && !col.isTrigger)
                {
                    Warning(string.Format("{0}: {1} is not a trigger", asset.name, part.name), Category.NonTriggerCollider, p);
                }
            }
        }
        return valid;
    }
}
