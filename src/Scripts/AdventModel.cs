/*
 * Keeps one lazily created instance that holds timed reward events and their controllers, both
 * keyed by event id, and picks the active event by the reference time from ChallengeModel. init
 * fills the event table and then calls updateAdvent, which stores the chosen event in
 * currentAdvent. Every day-level query after that reads currentAdvent, so it stays as it is until
 * updateAdvent runs again. Whether a day is done is kept as a SettingsModel checkpoint under a key
 * the event builds from the day index, not in this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tether;

class AdventModel {

  private static AdventModel _instance = null;

  /// <summary>
  /// Creates the instance on first read and runs init at once, so both tables exist and
  /// currentAdvent is already chosen before any caller sees the instance.
  /// </summary>
  static public AdventModel Instance {
    get {
      if (_instance == null) {
        _instance = new AdventModel();
        _instance.init();
      }
      return _instance;
    }
  }

  int adventYear;
  Dictionary<string, AdventController> adventControllers;
  Dictionary<string, AdventEvent> adventEvents;
  public AdventEvent currentAdvent;

  void init() {
    adventControllers = new Dictionary<string, AdventController>();
    adventEvents = new Dictionary<string, AdventEvent>();

    // Each entry is the reward for one day index, so the array length is the number of days: 15
    // here. The schedule below repeats the first 12 entries.
    var lnySchedule = new RewardDef[] {
      new RewardDef(Inventory.Currency.Stars,60),
      new RewardDef(Inventory.Currency.Stars,80),
      new RewardDef("ball174"),
      new RewardDef(Inventory.Currency.Stars,100),
      new RewardDef(Inventory.Currency.Stars,120),
      new RewardDef("ball175"),
      new RewardDef(Inventory.Currency.Stars,140),
      new RewardDef(Inventory.Currency.Stars,160),
      new RewardDef("ball176"),
      new RewardDef(Inventory.Currency.Stars,180),
      new RewardDef(Inventory.Currency.Stars,200),
      new RewardDef("ball177"),
      new RewardDef(Inventory.Currency.Stars,225),
      new RewardDef(Inventory.Currency.Stars,250),
      new RewardDef("ball178"),
    };

    var snowSchedule = new RewardDef[] {
      new RewardDef(Inventory.Currency.Stars,60),
      new RewardDef(Inventory.Currency.Stars,80),
      new RewardDef("ball174"),
      new RewardDef(Inventory.Currency.Stars,100),
      new RewardDef(Inventory.Currency.Stars,120),
      new RewardDef("ball175"),
      new RewardDef(Inventory.Currency.Stars,140),
      new RewardDef(Inventory.Currency.Stars,160),
      new RewardDef("ball176"),
      new RewardDef(Inventory.Currency.Stars,180),
      new RewardDef(Inventory.Currency.Stars,200),
      new RewardDef("ball177"),
    };

    // Events are keyed by adventId, so registering a second event with the same id replaces the
    // first.
    registerEvent(new AdventEvent("lny2019",new DateTime(2019,2,5),lnySchedule,10,10));
    registerEvent(new AdventEvent("switchmas2019",new DateTime(2019,12,14),snowSchedule,10,10));
    // Must run after the events are registered, or getCurrentAdvent finds nothing and
    // currentAdvent stays null.
    updateAdvent();
  }

  public void updateAdvent() {
    currentAdvent = getCurrentAdvent();
  }

  /// <summary>
  /// Disables the layout of every registered controller whose id differs from the event. It enables
  /// the matching controller's layout only while the event is current, then lets that controller
  /// check its current and teaser states. Returns null when no controller is registered for the
  /// event, after all the others have been disabled.
  /// </summary>
  public AdventController findControllerForAdvent(AdventEvent advent) {
    foreach (var pair in adventControllers) {
      if (pair.Key!=advent.adventId) {
        pair.Value.disableLayout();
      }
    }

    if (adventControllers.ContainsKey(advent.adventId)) {
      var controller = adventControllers[advent.adventId];
      if (advent.isCurrent(ChallengeModel.getReferenceTime())) {
        controller.enableLayout();
      }
      controller.checkCurrent(ChallengeModel.getReferenceTime());
      controller.checkTeaser(ChallengeModel.getReferenceTime());
      return controller;
    }
    return null;
  }

  /// <summary>
  /// A current event wins over any teaser event, because every event is checked with isCurrent
  /// before any is checked with isTeaser. Among several matches, the first one the dictionary
  /// enumerates is returned.
  /// </summary>
  AdventEvent getCurrentAdvent() {
    foreach (var advPair in adventEvents) {
      if (advPair.Value.isCurrent(ChallengeModel.getReferenceTime())) {
        return advPair.Value;
      }
    }
    foreach (var advPair in adventEvents) {
      if (advPair.Value.isTeaser(ChallengeModel.getReferenceTime())) {
        return advPair.Value;
      }
    }
    return null;
  }

	/// <summary>
	/// Keyed by id, so a later controller with the same id replaces the earlier one. Unregistering
	/// removes whatever is stored under that id.
	/// </summary>
	public void registerController(AdventController ac) {
    adventControllers[ac.adventId] = ac;
	}

  public void unregisterController(AdventController ac) {
    adventControllers.Remove(ac.adventId);
  }

	public void registerEvent(AdventEvent ae) {
    adventEvents[ae.adventId] = ae;
	}

  public void unregisterEvent(AdventEvent ae) {
    adventEvents.Remove(ae.adventId);
  }

  /// <summary>
  /// Returns -1 when no event is active; otherwise the event maps the reference time to a day
  /// index.
  /// </summary>
  public int getAdventDay() {
    if (currentAdvent==null) {
      return -1;
    }
    var day = currentAdvent.getAdventDay(ChallengeModel.getReferenceTime());
    return day;
  }

  /// <summary>
  /// Falls back to a 50-star reward with a warning instead of returning null; getReward below does
  /// the same without logging.
  /// </summary>
  public RewardDef getAdventReward(int adventDay) {
    if (currentAdvent==null) {
      Debug.LogWarningFormat("wait what? no active advent");
      return new RewardDef(Inventory.Currency.Stars,50);
    }
    return currentAdvent.getReward(adventDay);
  }

  /// <summary>
  /// Sets or clears the day's checkpoint; does nothing without an active event.
  /// </summary>
  public void setAdventCompleted(int adventDay,bool completed=true) {
    if (currentAdvent!=null) {
      if (completed==true) {
        SettingsModel.markCheckpoint(currentAdvent.adventKey(adventDay));
      } else {        
        SettingsModel.unmarkCheckpoint(currentAdvent.adventKey(adventDay));
      }
    }
  }

  public void resetAdvent() {
    if (currentAdvent == null) {
      return;
    }
    // Clears one checkpoint per schedule entry, days 0 through length minus one.
    for(var i = 0; i < currentAdvent.rewardSchedule.Length; i++) {
      setAdventCompleted(i, false);
    }
  }

  public bool isAdventCompleted(int adventDay) {
    
    if (currentAdvent!=null) {
      
      // A day counts as done when its checkpoint time is anything but DateTime.MinValue.
      var t = SettingsModel.getCheckpointTime(currentAdvent.adventKey(adventDay));
      return (t!=DateTime.MinValue);
    }

    return false;
  }

  public RewardDef getReward(int adventDay) {
    if (currentAdvent==null) {
      return new RewardDef(Inventory.Currency.Stars,50);
    }
    return currentAdvent.getReward(adventDay);
  }

  public int getRewardCount() {
    if (currentAdvent==null) {
      return 0;
    }
    return currentAdvent.getRewardCount();
  }
}
