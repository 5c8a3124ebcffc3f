/*
 * Drives an obstacle with a normalized local time, curLocalTime, measured in cycles.
 * advanceLocalTime moves it by delta time scaled by controlSpeed and a speed-up factor and divided
 * by cycleTime, then wraps or clamps it. Subclasses override applyUpdate and turn that time into
 * eased values between two ends with the updateVector and updateScalar helpers. When a cycle
 * wraps, the obstacle triggers its chained obstacles and animators, and reset restarts both the
 * time and that chain. This class has no per-frame Unity update of its own; time moves only
 * through performManualUpdate or advanceByTime. Instances join a static list on enable so that
 * pauseAll and unpauseAll reach their animators.
 */
using UnityEngine;
using System.Collections.Generic;
using Tether;

public class ObstacleAnimBase : MonoBehaviour, IRangeControl, ISpeedControl {

  public enum Difficulty {
    Easy,
    Medium,
    Hard,
    Custom
  };

  /// <summary>
  /// Entries leave the list only in OnDestroy, so disabled instances are still paused and unpaused.
  /// </summary>
  public static List<ObstacleAnimBase> ActiveObstacleAnims = new List<ObstacleAnimBase>();

  /// <summary>
  /// When false, init leaves both rigidbody references null.
  /// </summary>
  static bool animateRBs = true; // config option

  protected bool manualUpdates = false;

  protected Transform mTransform = null;
  protected Rigidbody mRB = null;
  protected Rigidbody2D mRB2D = null;

  protected float startTime;

  [Header("Trigger & Loop")]

  [Tooltip("Wait for an ObstacleAnimTrigger to start the animation")]
  public bool waitToTrigger = false;
  [Tooltip("Reset animation when obstacle comes into range")]
  public bool cullingSphereReset = false;
  [Tooltip("Reset animation when player continues")]
  public bool resetOnContinue = false;
  [Tooltip("Loop the animation")]
  public bool looping = true;
  [Tooltip("Disable object at end of cycle")]
  public bool disableAtEnd = false;
  
  [Header("Flip Direction")]
  public bool cycleReverse = false;

  /// <summary>
  /// Seconds spent in the current normal-plus-fast speed period, kept by computeCycleSpeedup;
  /// cycleLocalOdd flips each time that period wraps.
  /// </summary>
  protected float cycleLocalTime = 0f;
  protected bool cycleLocalOdd = false;

  [Header("Cycle Offsets")]
  public float cycleTimeOffsetStep = 0f;
  public float cycleTimeOffsetStepMax = 100f;

  protected float cycleTimeOffset = 0f;

  [Header("Time To Cycle")]
  public TimeModel.Channel timeChannel = TimeModel.Channel.Level;

  protected float cycleTime = 1f;
  /// <summary>
  /// x and y are the shortest and longest cycle durations; updateCycleTime picks one between them
  /// by instRandom.
  /// </summary>
  public Vector2 cycleTimeEasy = Vector2.one * 5f;
  public Vector2 cycleTimeMed = Vector2.one * 4f;
  public Vector2 cycleTimeHard = Vector2.one * 3f;

  [Header("Cycle Speedup Blending")]
  public float cycleFastScale = 1f;
  [Tooltip("How many cycles to run at normal / fast speeds")]
  public Vector3 cycleFastPeriodOnOffBlend = Vector3.zero;

  public bool animReflected = true;

  [Header("Cycle Curve (make sure AnimMode, if present, set to CustomCurve)")]
  public Anim.Modes animMode = Anim.Modes.Linear;
  public AnimationCurve animationCurve;

  /// <summary>
  /// Kept in [0,2) when reflected (forward then back) and [0,1) otherwise.
  /// </summary>
  protected float curLocalTime = 0.5f;
  [Header("Animation % Start Position 0-1")]
  public float startingOffset = 0.5f;

  [Header("Trigger Chaining")]
  public ObstacleAnimBase[] obstacleTargets;
  public Animator[] animatorTargets;
  public string animatorState;
  public string idleState = "Idle";

  protected bool freeMove = false;

  /// <summary>
  /// When true, reset leaves the GameObject's active state alone.
  /// </summary>
  protected bool switcherHint = false;

  [HideInInspector]
  public Difficulty instDifficulty = Difficulty.Easy;
  protected float instRandom = 0f;
  protected float timeOverride = 0f;

  public bool inRange = true;

  protected float hierarchyScore = 1f;
  protected float controlSpeed = 1f;

  public bool autoEnableGameObjectOnReset = true;

  public virtual string typeName() {
    return "base";
  }

  void Awake() {
    init();
  }

  protected virtual void init() {
    mTransform = transform;
    if (animateRBs) {
      mRB = gameObject.GetComponent<Rigidbody>();
      mRB2D = gameObject.GetComponent<Rigidbody2D>();
    } else {
      mRB = null;
      mRB2D = null;
    }

    if (mRB2D!=null) {
      mRB2D.interpolation = RigidbodyInterpolation2D.None;
      mRB2D.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
    }

    // An obstacle that waits for a trigger starts out of range, so applyUpdate is skipped until
    // doTrigger sets inRange.
    if (waitToTrigger && inRange) {
      inRange = false;
    }

    freeMove = false;
  }

  protected void LogTime(string s) {
  }

  public virtual void reset() {
    if (mTransform==null) {
      mTransform = transform;
    }
    LogTime("OAB reset");
    if ((!switcherHint)&&autoEnableGameObjectOnReset) {
      gameObject.Activate();
    }

    // Restarts both clocks and moves the cycle to startingOffset. freeMove is cleared so that this
    // jump is not counted as a finished cycle.
    startTime = TimeModel.Instance.fixedTimeSinceLoad(timeChannel);
    cycleLocalTime = 0f;

    curLocalTime = startingOffset;
    freeMove = false;
    if (waitToTrigger && inRange) {
      inRange = false;
    }
    // Applies the pose at the starting offset before resetting the chained targets.
    applyUpdate();
    resetChain();
  }

  /// <summary>
  /// Steps once by an explicit time, with inRange forced true and getDeltaTime returning that time;
  /// both are restored afterwards. A time of 0 or less makes getDeltaTime use the channel's fixed
  /// delta instead.
  /// </summary>
  public virtual void advanceByTime(float time) {

    var oldTime = timeOverride;
    var oldRange = inRange;

    inRange = true;
    timeOverride = time;

    advanceLocalTime();
    applyUpdate();

    timeOverride = oldTime;
    inRange = oldRange;
  }

  protected virtual void applyUpdate() {

  }

  public virtual void resetFromContinue() {
    if (resetOnContinue) {
      reset();
    }
  }

  protected virtual float getHierarchyScoreBase() {
    return 1f;
  }

  public virtual float getHierarchyScore() {
    return hierarchyScore;
  }

  /// <summary>
  /// hierarchyScore starts at the base score and gains 1 per ancestor below controllingTransform.
  /// For example, if the grandparent is the controller, the score is 1 + 1 = 2. If the controller
  /// is not an ancestor, every ancestor up to the root is counted.
  /// </summary>
  public void enableManualUpdate(Transform controllingTransform) {
    manualUpdates = true;
    hierarchyScore = getHierarchyScoreBase();
    for (var t = transform.parent; t!=null; t=t.parent) {
      if (t==controllingTransform) {
        break;
      }
      hierarchyScore++;
    }
  }

  /// <summary>
  /// Time advances even out of range, but the pose is applied only in range.
  /// </summary>
  public virtual void performManualUpdate() {
    if (!enabled) {
      return;
    }
    advanceLocalTime();
    if (inRange) {
      applyUpdate();
    }
  }
  
  /// <summary>
  /// Resets on every enable; the Contains check keeps re-enabled instances from being listed twice.
  /// </summary>
  void OnEnable() {
    reset();

    if (!ActiveObstacleAnims.Contains(this)) {
      ActiveObstacleAnims.Add(this);
    }
  }

  private void OnDestroy() {
    ActiveObstacleAnims.Remove(this);
  }

  protected float getDeltaTime() {
    if (timeOverride>0f) {
      return timeOverride;
    }
    return TimeModel.Instance.fixedDeltaTime(timeChannel);
  }

  public void setSwitcherHint(bool targetOfSwitcher) {
    switcherHint = targetOfSwitcher;
  }

  public virtual void updateCycleTime() {

    Vector2 vec = Vector2.zero;
    switch (instDifficulty) {
      case Difficulty.Easy: 
        vec = cycleTimeEasy;
        break;
      case Difficulty.Medium:
        vec = cycleTimeMed;
        break;
      case Difficulty.Hard:
        vec = cycleTimeHard;
        break;
      default:
        vec = cycleTimeEasy;
        break;
    }

    // Example: a range of (3,5) with instRandom 0.5 gives cycleTime 4. Custom uses the Easy range.
    cycleTime = Mathf.Lerp(vec.x,vec.y,instRandom);

    computeCycleOffset();
  }

  protected virtual void advanceLocalTime() {

    var speedupFactor = computeCycleSpeedup();
    var deltaTime = getDeltaTime() * controlSpeed * speedupFactor;

    if (Mathf.Approximately(cycleTime,0f)) {
      // expected behavior... when duration is 0, assume 1 cycle / 1 second
      deltaTime *= 60f;
    } else {
      deltaTime /= cycleTime;
    }

    if (cycleReverse) {
      deltaTime = -deltaTime;
    }

    // Example, reflected and looping: 1.9 + 0.2 = 2.1 wraps to 0.1. Going backward to -0.3 gives 2
    // + (-0.3 % 1) = 1.7, since C# % keeps the sign of the dividend.
    curLocalTime += deltaTime;

    // Taken after the step but before wrapping, so it differs from the result only when a wrap or
    // clamp changed the value.
    float prevLocalTime = curLocalTime;

    if (animReflected) {
      if (looping) {
        // max just under 2.0 (backwards and forwards)
        if (curLocalTime<0f) {
          curLocalTime = 2f+(curLocalTime%1f);
        } else {
          curLocalTime = curLocalTime%2f;
        }
      } else {
        curLocalTime = Mathf.Clamp(curLocalTime,0f,1.9999f);
      }
    } else {
      if (looping) {
        // just under 1.0 (gettin near th' end o' th' curve)
        if (curLocalTime<0f) {
          curLocalTime = 1f+(curLocalTime%1f);
        } else {
          curLocalTime = curLocalTime%1f;
        }
      } else {
        curLocalTime = Mathf.Clamp(curLocalTime,0f,0.9999f);
      }
    }

    // freeMove records that the last step moved without wrapping, so a wrap fires the cycle end
    // only after a plain step. Two wraps in a row fire once. A non-looping clamp fires once and
    // then stays silent while the value is pinned at the limit.
    if (inRange && deltaTime!=0f) {
      // avoid triggering on full-reset
      bool hasCycled = (Mathf.Abs(curLocalTime-prevLocalTime)>0.0001f);
      if (freeMove && hasCycled) {
        onCycleFinished();
        triggerChain();

        if (disableAtEnd) {
          gameObject.Deactivate();
        }
      }
      freeMove = !hasCycled;
    }
  }

  protected virtual void onCycleFinished() {
  }

  /// <summary>
  /// Gives the same scaling as advanceLocalTime without delta time, in cycles per second. Its call
  /// to computeCycleSpeedup also advances the speed-up clock.
  /// </summary>
  protected virtual float computeLocalTimeScale() {

    var speedupFactor = computeCycleSpeedup();
    var deltaTime = controlSpeed * speedupFactor;

    if (Mathf.Approximately(cycleTime,0f)) {
      // expected behavior... when duration is 0, assume 1 cycle / 1 second
      deltaTime *= 60f;
    } else {
      deltaTime /= cycleTime;
    }

    if (cycleReverse) {
      return -deltaTime;
    }

    return deltaTime;
  }

  /*
  alternates between a normal and a fast phase that repeats, and
  computes the speed factor, adjusted for either normal or fast

  each phase has configurable duration
  */
  protected float computeCycleSpeedup() {
    // Returns 1 when the scale is 1 or 0. Otherwise the period is blend0 seconds at normal speed
    // plus blend1 seconds at fast speed. Example: cycleTime 2, x 3, y 4 and scale 2 give blend0 6,
    // blend1 4 and a period of 10.
    if (Mathf.Abs(cycleFastScale-1f)<Mathf.Epsilon || Mathf.Abs(cycleFastScale)<Mathf.Epsilon) {
      return 1f;
    }

    var dur = Mathf.Abs(cycleTime);

    // valid range of _blend is 0-1
    var blend0 = dur * cycleFastPeriodOnOffBlend.x;
    var blend1 = dur * cycleFastPeriodOnOffBlend.y / cycleFastScale;

    var sum = blend0 + blend1;

    // Every call moves the phase clock by one step's delta.
    var delta = getDeltaTime();
    cycleLocalTime += delta;

    if (cycleLocalTime>sum) {
      cycleLocalOdd = !cycleLocalOdd;
      cycleLocalTime %= sum;
    }

    // While cycleLocalOdd is false, the first step of each phase ramps over one delta. The normal
    // phase goes from the fast scale toward 1 by toStart/delta, and the fast phase goes from 1
    // toward the scale by fromStart/delta. When the flag is true, both ramps are skipped.
    if (cycleLocalTime<blend0) {
      var toStart = cycleLocalTime;
      if (toStart<delta) {
        if (cycleLocalOdd) {
          return 1f;
        } else {
          var startBlend = Mathf.Clamp01(toStart/delta);
          var startVal = Mathf.Lerp(cycleFastScale,1f,startBlend);
          return startVal;
        }
      }
      return 1f;
    } else {
      var fromStart = cycleLocalTime-blend0;
      if (fromStart<delta) {
        var startBlend = Mathf.Clamp01(fromStart/delta);
        var startVal = Mathf.Lerp(1f,cycleFastScale,startBlend);
        if (cycleLocalOdd) {
          return cycleFastScale;
        } else {
          return startVal;
        }
      } else {
        return cycleFastScale;
      }
    }
  }

  /// <summary>
  /// Example: step 25 with max 100 gives 0.25. A max of 0 or less leaves the offset unchanged.
  /// </summary>
  protected void computeCycleOffset() {
    if (cycleTimeOffsetStepMax>0f) {
      cycleTimeOffset = cycleTimeOffsetStep / cycleTimeOffsetStepMax;
    }
  }

  protected float getTimeDelta() {
    return (TimeModel.Instance.fixedTimeSinceLoad(timeChannel)-startTime);
  }

  /// <summary>
  /// Returns the fractional part of time, with the sign dropped when takeAbsolute is set (-0.3
  /// becomes 0.3). When not looping, only a negative fraction is clamped, to 0.
  /// </summary>
  protected float adjustedTime(float time,bool takeAbsolute=true) {
    float pctTime = time%1f;
    float pct = (takeAbsolute ? Mathf.Abs(pctTime) : pctTime);
    if (!looping) {
      return Mathf.Clamp(pct,0f,animReflected ? 1.9999f : 0.9999f);
    }
    return pct;
  }

  /// <summary>
  /// When reflected, an odd whole-cycle count plays the fraction backwards, so 1.25 is eased at
  /// 0.75.
  /// </summary>
  protected Vector3 updateVectorWithTime(float time,Anim.Modes mode,bool reflected,Vector3 minVec,Vector3 maxVec) {
    var adjusted = adjustedTime(time,false);

    float pct;

    if (reflected) {
      int cyclesRun = Mathf.FloorToInt(time/1f);
      if ((cyclesRun&1)==1) {
        pct = Anim.getPct(1f-adjusted,1f,mode,animationCurve);
      } else {
        pct = Anim.getPct(adjusted,1f,mode,animationCurve);
      }
    } else {
      pct = Anim.getPct(adjusted,1f,mode,animationCurve);
    }

    return Vector3.LerpUnclamped(minVec,maxVec,pct);
  }

  /// <summary>
  /// Example: curLocalTime 1.3, reflected, gives cyclesRun 1, which is odd, so the curve is read at
  /// 0.7 and the value heads back toward minVec. LerpUnclamped lets eased values outside 0 to 1
  /// overshoot the ends.
  /// </summary>
  protected Vector3 updateVectorLocalTime(Vector3 minVec,Vector3 maxVec,float periodOffset=0f) {
    var time = curLocalTime+periodOffset;
    var adjusted = adjustedTime(time);

    float pct;
    if (animReflected) {
      int cyclesRun = Mathf.FloorToInt(time/1f);
      if ((cyclesRun&1)==1) {
        pct = Anim.getPct(1f-adjusted,1f,animMode,animationCurve);
      } else {
        pct = Anim.getPct(adjusted,1f,animMode,animationCurve);
      }
    } else {
      pct = Anim.getPct(adjusted,1f,animMode,animationCurve);
    }

    return Vector3.LerpUnclamped(minVec,maxVec,pct);
  }


  /// <summary>
  /// Same as the vector form, but with the caller's curve and animMode.
  /// </summary>
  protected float updateScalarLocalTime(AnimationCurve curve,float minVal,float maxVal,float periodOffset=0f) {
    var time = curLocalTime+periodOffset;
    var adjusted = adjustedTime(time);

    float pct;

    if (animReflected) {
      int cyclesRun = Mathf.FloorToInt(time/1f);
      if ((cyclesRun&1)==1) {
        pct = Anim.getPct(1f-adjusted,1f,animMode,curve);
      } else {
        pct = Anim.getPct(adjusted,1f,animMode,curve);
      }
    } else {
      pct = Anim.getPct(adjusted,1f,animMode,curve);
    }

    return Mathf.LerpUnclamped(minVal,maxVal,pct);
  }

  // use this ONLY when you're also using animMode == CustomCurve
  protected float updateScalarLocalTimeSecondary(AnimationCurve curve,float minVal,float maxVal,float periodOffset=0f) {
    // Evaluates the given curve whatever animMode is.
    var time = curLocalTime+periodOffset;
    var adjusted = adjustedTime(time);

    float pct;

    if (animReflected) {
      int cyclesRun = Mathf.FloorToInt(time/1f);
      if ((cyclesRun&1)==1) {
        pct = Anim.getPct(1f-adjusted,1f,Anim.Modes.CustomCurve,curve);
      } else {
        pct = Anim.getPct(adjusted,1f,Anim.Modes.CustomCurve,curve);
      }
    } else {
      pct = Anim.getPct(adjusted,1f,Anim.Modes.CustomCurve,curve);
    }

    return Mathf.LerpUnclamped(minVal,maxVal,pct);
  }

  /// <summary>
  /// Ignored while waitToTrigger is set. With cullingSphereReset, coming back into range restarts
  /// the animation.
  /// </summary>
  public virtual void setInRange() {
    if (!waitToTrigger) {
      if (!inRange && cullingSphereReset) {
        reset();
      }
      inRange = true;
    }
  }

  public virtual void setOutOfRange() {
    inRange = false;
  }

  public void setSpeed(float newSpeed) {
    controlSpeed = newSpeed;
  }

  public void setDifficulty(Difficulty newDiff) {
    instDifficulty = newDiff;
  }

  public void setRandom(float randomVal=0f) {
    instRandom = randomVal;
  }

  /// <summary>
  /// Restarts each target obstacle through doTrigger and plays animatorState from the start on all
  /// layers (-1).
  /// </summary>
  protected void triggerChain() {
    LogTime("OAB triggerChain");
    foreach (var spin in obstacleTargets) {
      if (spin!=null) {
        spin.doTrigger();
      }
    }
    foreach (var animator in animatorTargets) {
      if (animator!=null) {
        animator.Play(animatorState,-1,0f);
      }
    }
  }

  /// <summary>
  /// Resets each target, and each target's reset in turn resets its own chain.
  /// </summary>
  public void resetChain() {
    LogTime("OAB resetChain");
    if (animatorTargets!=null) {
      foreach (var animator in animatorTargets) {
        if (animator!=null) {
          animator.Play(idleState,-1,0f);
        }
      }
    }
    if (obstacleTargets!=null) {
      foreach (var spin in obstacleTargets) {
        if (spin!=null) {
          spin.reset();
        }
      }
    }
  }

  /// <summary>
  /// reset sets inRange back to false for obstacles that wait for a trigger, so inRange must be set
  /// after it.
  /// </summary>
  public virtual void doTrigger() {
    LogTime("OAB doTrigger");
    reset();
    inRange = true;
  }

  public virtual void pauseAnimators() {
    foreach (var animator in animatorTargets) {
      if (animator!=null) {
        animator.speed = 0f;
      }
    }
  }

  public virtual void unpauseAnimators() {
    foreach (var animator in animatorTargets) {
      if (animator!=null) {
        animator.speed = 1f;
      }
    }
  }

  /// <summary>
  /// Sets the speed of every animator target of each listed instance to 0.
  /// </summary>
  public static void pauseAll() {
    foreach (var anim in ActiveObstacleAnims) {
      anim.pauseAnimators();
    }
  }

  public static void unpauseAll() {
    foreach (var anim in ActiveObstacleAnims) {
      anim.unpauseAnimators();
    }
  }
}
