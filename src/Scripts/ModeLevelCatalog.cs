/*
 * Lists the modes it supports and four difficulty lists of level files. It finds a layout either
 * by a flat index across all lists or by difficulty plus index. getAllLevels concatenates the
 * lists in the same easy, medium, hard, secret order that the flat index walks.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModeLevelCatalog : MonoBehaviour
{
    public AppModel.Mode[] supportedModes;

    public TextAsset[] easyLevels;
    public TextAsset[] medLevels;
    public TextAsset[] hardLevels;
    public TextAsset[] secretLevels;

    /// <summary>
    /// A null supportedModes array means no mode is supported.
    /// </summary>
    public bool supportsMode(AppModel.Mode whichMode)
    {
        if (supportedModes != null)
        {
            for (int i = 0; i < supportedModes.Length; i++)
            {
                if (supportedModes[i]==whichMode)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Subtracts each list's length in turn until the index fits. For example, with 5 easy and 3
    /// medium levels, index 6 becomes 6 - 5 = 1 and returns medLevels[1]. Any index at or past the
    /// combined length returns null.
    /// </summary>
    public TextAsset getLayoutOrNull(int whichLevel)
    {
        if (whichLevel < 0)
        {
            return null;
        }
        if (whichLevel < easyLevels.Length)
        {
            return easyLevels[whichLevel];
        }
        whichLevel -= easyLevels.Length;
        if (whichLevel < medLevels.Length)
        {
            return medLevels[whichLevel];
        }
        whichLevel -= medLevels.Length;
        if (whichLevel < hardLevels.Length)
        {
            return hardLevels[whichLevel];
        }
        whichLevel -= hardLevels.Length;
        if (whichLevel < secretLevels.Length)
        {
            return secretLevels[whichLevel];
        }
        return null;
    }

    /// <summary>
    /// Null slots are kept, which lets the validator report them.
    /// </summary>
    public List<TextAsset> getAllLevels()
    {
        List<TextAsset> allLevels = new List<TextAsset>();
        foreach (var item in easyLevels)
        {
            allLevels.Add(item);
        }
        foreach (var item in medLevels)
        {
            allLevels.Add(item);
        }
        foreach (var item in hardLevels)
        {
            allLevels.Add(item);
        }
        foreach (var item in secretLevels)
        {
            allLevels.Add(item);
        }
        return allLevels;
    }

    /// <summary>
    /// A mode this catalog does not support logs and returns null.
    /// </summary>
    public TextAsset getLayout(AppModel.Mode whichMode, GameModeModel.LevelDifficulty whichDiff, int whichLevel)
    {
        if(!supportsMode(whichMode))
        {
            Debug.LogFormat("Error, requesting mode {0} level {1} from wrong catalog {2}",whichMode,whichLevel,this.name);
            return null;
        }
        switch (whichDiff)
        {
            case GameModeModel.LevelDifficulty.Easy:
                if (whichLevel < easyLevels.Length)
                {
                    return easyLevels[whichLevel];
                }
                break;
            case GameModeModel.LevelDifficulty.Medium:
                if (whichLevel < medLevels.Length)
                {
                    return medLevels[whichLevel];
                }
                break;
            case GameModeModel.LevelDifficulty.Hard:
                if (whichLevel < hardLevels.Length)
                {
                    return hardLevels[whichLevel];
                }
                break;
            case GameModeModel.LevelDifficulty.Secret:
                if (whichLevel < secretLevels.Length)
                {
                    return secretLevels[whichLevel];
                }
                break;
        }

        // An index past the end of its list, or a difficulty not handled above, falls back to the
        // first easy level; for example, Hard index 4 with four hard levels returns easyLevels[0].
        return easyLevels[0];
    }

}
