using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class ValidationReportEntry
{
    public string text;
    public Dictionary<string, string> props;

    public ValidationReportEntry(string t, Dictionary<string, string> p)
    {
        this.text = t;
        if (p == null)
        {
            p = new Dictionary<string, string>();
        }
        this.props = p;
    }
}

public class LevelValidationModel
{
    private List<int> validLayers = new List<int>();
    private LevelValidationModel() {
        validLayers = new List<int>();
        obstacleLayer = UnityEngine.LayerMask.NameToLayer("obstacles");
        validLayers.Add(obstacleLayer);
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("Boundary"));
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("PhysicsObstacle"));
        validLayers.Add(UnityEngine.LayerMask.NameToLayer("ballCollideOnly"));
        }

    private Dictionary<string, CatalogEntry> catalogEntries;
    private Dictionary<AppModel.Mode, GameObject> modeControllers;
    private List<ValidationReportEntry> validationReportItems;

    private int obstacleLayer;
    private ValidationMode validationMode;
    private Type obstacleComponent;
    private ObstacleReplacementSet obstacleReplacements;

    private static LevelValidationModel _instance;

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

    private void init() { }

    private enum Category {NoControllers, MultipleControllers, NoObstacleCatalogs, NoLevelCatalogs, MissingLevelEntry, NoObstaclePrefab, NoObstacleEntry, BadCollisionLayer, HeavyPolyCollider, NonTriggerCollider, KillObstacle, ZeroScale, ZeroCycleTime, Features, ObstacleComponent, Other}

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

    public bool ValidateAll(ValidationMode mode, ObstacleReplacementSet replacementSet)
    {
        obstacleReplacements = replacementSet;
        return this.ValidateAll(mode);
    }

    public bool ValidateAll(ValidationMode mode, Type component)
    {
        obstacleComponent = component;
        return this.ValidateAll(mode);
    }


    public bool ValidateAll(ValidationMode mode)
    {
        this.validationMode = mode;
        this.prefabModes = new Dictionary<GameObject, HashSet<AppModel.Mode>>();

        var valid = true;

        return valid;
    }

    private Dictionary<GameObject, HashSet<AppModel.Mode>> prefabModes;
    private AppModel.Mode currentMode;
    private ObstacleCatalog currentCatalog;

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

    private void presentReport()
    {

    }

    private bool validateMode(AppModel.Mode modeId)
    {

        currentMode = modeId;

        var valid = true;
        return valid;
    }

    private bool validateOne(TextAsset asset, AppModel.Mode modeId)
    {
        var valid = true;
        return valid;
    }
}
