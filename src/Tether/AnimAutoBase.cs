using UnityEngine;

namespace Tether {
  /// <summary>
  /// Base for self-driven animations. Subclasses read elapsed time through getTimeDelta and use
  /// updateTime to end one-shot runs.
  /// </summary>
  public class AnimAutoBase : MonoBehaviour, ISpeedControl, IRangeControl {
    // Generic animation driver (with minimal features)
    // Animates from min..max, playing or looping, using an animation mode if desired.
    protected Transform mTransform;

    protected float startTime;
    protected float controlSpeed = 1.0f;
    public bool inRange = true;

    public bool looping = true;
    public bool playing = true;
    public bool autoplay;

    public TimeModel.Channel timeChannel = TimeModel.Channel.Level;

    protected bool manualUpdates;
    public bool resetOnContinue;

    protected float hierarchyScore = 1.0f;
    private float timeOverride;

    void Awake() {
      this.mTransform = this.transform;
    }
    
    public virtual void reset() {
      startTime = TimeModel.Instance.timeSinceLoad(timeChannel);
    }
    // it's possible reset on continue is desired, because after the game has been paused, there can
    // be a big difference between real and game time, which might cause the animation to drastically warp
    public virtual void resetFromContinue() {
      if (this.resetOnContinue) {
        reset();
      }
    }

    /// <summary>
    /// For one manual update, this forces inRange and replaces the clock with the given time, then
    /// restores both. An override of 0 means no override, so advancing by 0 uses the real clock.
    /// </summary>
    public void advanceByTime(float time) {
      var prevRange = inRange;
      inRange = true;
      timeOverride = time;
      performManualUpdate();
      inRange = prevRange;
      timeOverride = 0;
    }

    void OnEnable() {
      enable();
    }
    public virtual void enable() {
      // Looping animations always play on enable, even without autoplay.
      if (autoplay || looping) {
        play();
      } else {
        stop();
      }
    }
    public virtual void play() {
      reset();
      playing = true;
    }
    public virtual void stop() {
      playing = false;
    }
    protected float getTimeDelta() {
      if (Mathf.Approximately(timeOverride, 0)) {
        return TimeModel.Instance.timeSinceLoad(timeChannel) - startTime;
      } else {
        return timeOverride;
      }
    }
    // override this one to expose manual updates
    public virtual bool updateLocalTime(float localTime, float period, bool reflected) {
      // One-shot runs stop after one period, or two when reflected (forward and back). Returning
      // true means this base handled it; false leaves looping or stopped runs to the caller.
      if (playing && !looping) {
        float time = period * (reflected ? 2 : 1);
        if (localTime >= time) {
          stop();
        }
        return true;
      }

      return false;
      // fall back to default behavior
    }
    /// <summary>
    /// Same rule as updateLocalTime, but using clock time since reset.
    /// </summary>
    protected virtual bool updateTime(float period, bool reflected) {
      if (playing && !looping) {
        float timeDelta = getTimeDelta();
        float time = period * (reflected ? 2 : 1);
        if (timeDelta >= time) {
          stop();
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// The speed magnitude scales time, and a negative speed swaps the ends. periodOffset is added
    /// before scaling. With period 2, speed 1, 3 seconds elapsed and reflected, the second cycle
    /// runs backward, giving getPct(1, 2).
    /// </summary>
    protected Vector3 updateVector(float period, Anim.Modes mode, bool reflected, Vector3 minVec, Vector3 maxVec, float periodOffset = 0) {
      var animTimeModifier = Mathf.Abs(controlSpeed);
      float adjustedPeriod = period;

      float timeSinceStart = getTimeDelta();

      float adjustedTimeSinceStart = animTimeModifier * (timeSinceStart + periodOffset);
      float pingPongLoopTimeSinceStart = (adjustedTimeSinceStart % adjustedPeriod);
      float pct;
      if (reflected) {
        int pingPongIterations = Mathf.FloorToInt(adjustedTimeSinceStart / adjustedPeriod);
        if ((pingPongIterations & 1) == 1) {
          // times offset is odd => use maxTime - value
          pct = Anim.getPct(adjustedPeriod - pingPongLoopTimeSinceStart, adjustedPeriod, mode);
        } else {
          pct = Anim.getPct(pingPongLoopTimeSinceStart, adjustedPeriod, mode);
        }
      } else {
        pct = Anim.getPct(pingPongLoopTimeSinceStart, adjustedPeriod, mode);
      }
      if (controlSpeed < 0) {
        return Vector3.LerpUnclamped(maxVec, minVec, pct);
      }

      return Vector3.LerpUnclamped(minVec, maxVec, pct);
    }

    protected virtual float getHierarchyScoreBase() {
      return 1;
    }
    public virtual float getHierarchyScore() {
      return hierarchyScore;
    }

    public void enableManualUpdate(Transform controllingTransform) {
      manualUpdates = true;
      hierarchyScore = getHierarchyScoreBase();

      // start with the parent, and increase hierarchy score by 1 for each parent until we reach the controlling transform
      for (Transform t = this.transform.parent; t != null && t != controllingTransform; t = t.parent) {
        hierarchyScore++;
      }
    }
    public virtual void performManualUpdate() {
      // do nothing
    }

    public void setSpeed(float newSpeed) {
      this.controlSpeed = newSpeed;
    }

    public virtual void setInRange() {
      this.inRange = true;
    }

    public virtual void setOutOfRange() {
      this.inRange = false;
    }
  }
}
