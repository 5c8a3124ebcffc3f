/*
 * Drives every child of this obstacle along one parametric path chosen by pathType, and spaces the
 * children evenly by giving child i a phase offset of i/childCount on top of the shared local
 * time. init caches each child's components once. Each step advances the local clock, then
 * updateRadius recomputes activeScale, the half-size of the path. applyUpdate then sends control
 * to one path routine, which works out each child's local position and passes it to moveChild,
 * plus fadeChild or rotateChild for some paths. The non-uniform variants first remap each child's
 * phase fraction through the nonUniformPathSpeed curve.
 */
using System.Linq;
using UnityEngine;
using Tether;

/// <summary>
/// Positions are in this object's local space and centred on it. Most paths span ±activeScale on
/// each axis, while Star and the line paths place children differently.
/// </summary>
public class ObstaclePathMover : ObstacleAnimBase {
  
  /// <summary>
  /// Each value selects one routine in applyUpdate. VerticalLineFade also fades children near both
  /// ends of the line, and HalfSquare and HalfSquareSCurve fade children during their horizontal
  /// runs.
  /// </summary>
  public enum PathType {
    Sine, Circle, Square, Star,
    HalfSquare, HalfSquareSCurve,
    SineLine, Line, Accordian,
    VerticalLine, VerticalLineFade
  }

  [Header("Path Movement Algorithm")]
  public ObstaclePathMover.PathType pathType;

  [Header("Non-uniform path animation")]
  public bool                 useNonUniformPath;
  /// <summary>
  /// Read only when useNonUniformPath is set. Anim.getPct evaluates it in CustomCurve mode to remap
  /// a child's 0..1 phase fraction, so children speed up or slow down at different parts of the
  /// path while their average period stays the same.
  /// </summary>
  public AnimationCurve       nonUniformPathSpeed;

  [Tooltip("Set this to move the standing wave in Sine Line mode")]
  public float               moveOffsetSpeed;

  [Tooltip("Start child particle systems on reset")]
  public bool                manageChildParticles;
  [Tooltip("Start child particle systems on loop")]
  public bool                playParticlesOnLoop;

  /// <summary>
  /// These arrays run in parallel and are indexed by child position. init fills them, and an entry
  /// is null where that child lacks the component, so every helper checks for null before use.
  /// </summary>
  private Rigidbody2D[]      childRBs;
  private Transform[]        children;
  private SpriteRenderer[]   spriteChildren;
  private ParticleSystem[]   particleChildren;
  private ColorObstacle[]    obstacleChildren;
  /// <summary>
  /// Holds one array per child of all TrailRenderers on that child and its descendants, including
  /// inactive ones. moveChild clears them when a child jumps.
  /// </summary>
  private TrailRenderer[][]  childTrails;

  [Tooltip("Set this to have the children turn to follow the path")]
  public bool                autoFacing;


  [Header("Path Size")]
  public Vector2             moveScale = Vector2.one;
  /// <summary>
  /// moveScale and moveScaleMax are the two ends of the radius animation. activeScale stays at
  /// moveScale when radiusCycleTime is zero.
  /// </summary>
  public Vector2             moveScaleMax = Vector2.one;
  /// <summary>
  /// Half-extent of the path that every path routine reads each step. Only resetRadius and
  /// updateRadius write it.
  /// </summary>
  private Vector2            activeScale = Vector2.one;

  // radius animating variables
  [Header("Radius Animation")]
  public Tether.Anim.Modes   radiusCycleMode = Tether.Anim.Modes.EaseInOut;
  public bool                radiusCycleReflected = true;
  /// <summary>
  /// Length of one radius cycle in the units of getDeltaTime × controlSpeed. updateCycleTime
  /// overwrites it from the difficulty ranges, and a value near zero turns the radius animation
  /// off.
  /// </summary>
  protected float            radiusCycleTime = 1f;
  /// <summary>
  /// For each difficulty, x and y are the lower and upper bounds of radiusCycleTime, and instRandom
  /// picks a value between them.
  /// </summary>
  public Vector2             radiusCycleEasy = Vector2.zero;
  public Vector2             radiusCycleMed = Vector2.zero;
  public Vector2             radiusCycleHard = Vector2.zero;


  /// <summary>
  /// starPoints multiplies the angle inside Sin for Star and SineLine, so it sets the lobes per
  /// revolution or the waves along the line. For example, 4 gives a star four points.
  /// </summary>
  [Header("Sine & Star Paths")]
  public float                 starPoints = 4f;

  [Header("Accordian Paths")]
  public float               segmentSize = 1.0f;

  /// <summary>
  /// localRadiusTime cycles over [0, 2) so that one reflected radius cycle covers two units.
  /// localOffsetTime stays within [-1, 1]. reset sets both to startingOffset.
  /// </summary>
  private float localRadiusTime = 0.5f;
  private float localOffsetTime = 0.5f;
  /// <summary>
  /// Applies to both ends of the line. For example, 0.1 fades a child in over t 0..0.1 and out over
  /// t 0.9..1.
  /// </summary>
  [Tooltip("Fraction of path to fade in/out in Vertical Line Fade mode")]
  public float fadeFraction = 0.1f;

  public override string typeName() { return "pathMover"; }

  /// <summary>
  /// Runs base.init first, then sizes every cache to the child count at this moment. Children added
  /// later are not driven, and indexing past the arrays would fail.
  /// </summary>
  protected override void init() {
    base.init();

    int n = transform.childCount;
    children = new Transform[n];
    spriteChildren = new SpriteRenderer[n];
    particleChildren = new ParticleSystem[n];
    obstacleChildren = new ColorObstacle[n];
    childRBs = new Rigidbody2D[n];
    childTrails = new TrailRenderer[n][];

    // grab all the children and their components
    for (int i=0; i<n; ++i) {
      children[i] = transform.GetChild(i);
      spriteChildren[i] = children[i].GetComponent<SpriteRenderer>();
      obstacleChildren[i] = children[i].GetComponent<ColorObstacle>();
      childRBs[i] = children[i].GetComponent<Rigidbody2D>();
      // The true argument includes inactive trail objects, so trails that are hidden now can still
      // be cleared on a jump.
      childTrails[i] = children[i].GetComponentsInChildren<TrailRenderer>(true);
      particleChildren[i] = children[i].GetComponent<ParticleSystem>();
    }
  }

  /// <summary>
  /// resetRadius returns activeScale to moveScale, and then both local clocks are set to
  /// startingOffset after base.reset. Particles restart only when manageChildParticles is set.
  /// </summary>
  public override void reset() {
    resetRadius();

    base.reset();

    localRadiusTime = startingOffset;
    localOffsetTime = startingOffset;

    if (manageChildParticles) {
      resetParticles();
    }
  }

  /// <summary>
  /// Plays only ParticleSystems found directly on each child, not on grandchildren. The null check
  /// on the array covers calls made before init.
  /// </summary>
  private void resetParticles() {
    if (particleChildren != null) {
      foreach (var part in particleChildren) {
        if (part != null) {
          part.Play();
        }
      }
    }
  }

  /// <summary>
  /// Particles restart at the end of each cycle only when playParticlesOnLoop is set. Nothing else
  /// happens on a cycle end.
  /// </summary>
  protected override void onCycleFinished() {
    // reset particles, if required
    if (playParticlesOnLoop) {
      resetParticles();
    }
  }

  /// <summary>
  /// Runs one full step (clock, radius and positions) with timeOverride set to the given time and
  /// inRange forced true, so children move even when out of range. Both fields are saved first and
  /// restored afterwards so that later normal updates are unaffected.
  /// </summary>
  public override void advanceByTime(float time) {
    float override_save = timeOverride;
    bool in_range_save = inRange;
    inRange = true;

    // advance by fake amount of time during update
    timeOverride = time;
    advanceLocalTime();
    updateRadius();
    applyUpdate();

    timeOverride = override_save;
    inRange = in_range_save;
  }

  /// <summary>
  /// A manual update runs the same clock-radius-position step as updatePath.
  /// </summary>
  public override void performManualUpdate() {
    updatePath();
  }

  /// <summary>
  /// After the base cycle time is set, the radius cycle range is picked by difficulty, and any
  /// unlisted difficulty falls back to Easy. For example, radiusCycleMed = (2, 4) with instRandom
  /// 0.25 gives radiusCycleTime 2.5. Mathf.Lerp clamps instRandom to 0..1.
  /// </summary>
  public override void updateCycleTime() {
    base.updateCycleTime();

    Vector2 v = Vector2.zero;
    switch(instDifficulty) {
      case Difficulty.Medium:
        v = radiusCycleMed;
        break;
      case Difficulty.Hard:
        v = radiusCycleHard;
        break;
      case Difficulty.Easy:
      default:
        v = radiusCycleEasy;
        break;
    }

    radiusCycleTime = Mathf.Lerp(v.x, v.y, instRandom);
  }

  /// <summary>
  /// Clocks and radius always advance, but positions are applied only while inRange. An obstacle
  /// out of range therefore keeps its phase and snaps to the right place when it comes back.
  /// </summary>
  public void updatePath() {
    if (!enabled || children == null || children.Length <= 0) { return; }

    advanceLocalTime();
    updateRadius();

    if (inRange) {
      applyUpdate();
    }
  }

  /// <summary>
  /// Repeats the guard because advanceByTime calls this directly. An unlisted pathType leaves
  /// children where they are.
  /// </summary>
  protected override void applyUpdate() {
    if (!enabled || children == null || children.Length <= 0) { return; }

    switch (pathType) {
      case PathType.Sine:
        updatePathSine();
        break;
      case PathType.SineLine:
        updatePathSineLine();
        break;
      case PathType.Circle:
        updatePathCircle();
        break;
      case PathType.Square:
        updatePathSquare();
        break;
      case PathType.Star:
        updatePathStar();
        break;
      case PathType.HalfSquare:
        updatePathHalfSquare();
        break;
      case PathType.HalfSquareSCurve:
        updatePathHalfSquareSCurve();
        break;
      case PathType.Accordian:
        updatePathAccordian();
        break;
      case PathType.Line:
        updatePathLine();
        break;
      case PathType.VerticalLine:
        updatePathVerticalLine();
        break;
      case PathType.VerticalLineFade:
        updatePathVerticalLineFade();
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Zeroing both clocks here also puts activeScale back at moveScale, matching the state before
  /// any radius animation.
  /// </summary>
  private void resetRadius() {
    localOffsetTime = 0f;
    localRadiusTime = 0f;

    // reset scale
    activeScale = moveScale;
  }

  /// <summary>
  /// Each step advances localRadiusTime by getDeltaTime × controlSpeed / radiusCycleTime. For
  /// example, a delta of 0.02, controlSpeed 1 and a cycle time of 2 give 0.01 per step, so 200
  /// steps cover the full 0..2 reflected cycle. The epsilon check avoids dividing by zero.
  /// </summary>
  private void updateRadius() {
    if (Mathf.Abs(radiusCycleTime) < Mathf.Epsilon) {
      // no change if we're not moving
      activeScale = moveScale;
    } else {
      float dt = getDeltaTime()*controlSpeed / radiusCycleTime;

      localRadiusTime += dt;
      // wraparound
      if (localRadiusTime < 0f) {
        // Handles a clock running backwards. -0.3 % 1 is -0.3 in C#, so the time becomes 1.7, near
        // the end of the two-unit cycle.
        localRadiusTime = 2f + (localRadiusTime%1f);
      } else {
        localRadiusTime %= 2f;
      }

      Vector3 minScale = new Vector3(moveScale.x, moveScale.y, 0f);
      Vector3 maxScale = new Vector3(moveScaleMax.x, moveScaleMax.y, 0f);
      Vector3 newScale = updateVectorWithTime(localRadiusTime, radiusCycleMode, radiusCycleReflected, minScale, maxScale);
      activeScale = new Vector2(newScale.x, newScale.y);
    }

    // This clock uses TimeModel's fixed delta for timeChannel, not getDeltaTime. It wraps only
    // past ±1, so its sign is kept. For example, 1.2 becomes 0.2 and -1.2 becomes -0.2.
    if (Mathf.Abs(moveOffsetSpeed) > 0f) {
      localOffsetTime += TimeModel.Instance.fixedDeltaTime(timeChannel) * controlSpeed * moveOffsetSpeed;
      if (localOffsetTime > 1f) {
        localOffsetTime %= 1f;
      } else if (localOffsetTime < -1f) {
        localOffsetTime %= 1f;
      }
    }
  }

  /// <summary>
  /// x = cos θ and y = sin θ·cos θ = ½·sin 2θ, which traces a figure-eight whose y reaches only
  /// half of activeScale.y. For example, θ = π/4 gives (0.707·sx, 0.5·sy). Four children sit 90°
  /// apart in angle.
  /// </summary>
  private void updatePathSine() {
    if (useNonUniformPath) {
      updatePathSineNonUniform();
      return;
    }

    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      float m = theta;

      moveChild(i, new Vector2(activeScale.x * Mathf.Cos(theta),
                               activeScale.y * Mathf.Sin(m) * Mathf.Cos(m)));
    }
  }

  /// <summary>
  /// theta is reduced to one revolution and remapped as a fraction of 2π through the curve. It is
  /// then turned back into an angle, so the curve shapes speed within each lap.
  /// </summary>
  private void updatePathSineNonUniform() {
    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      theta = 2f*Mathf.PI* Anim.getPct(theta % (2f*Mathf.PI), 2f*Mathf.PI,
                               Anim.Modes.CustomCurve, nonUniformPathSpeed);
      float m = theta;

      moveChild(i, new Vector2(activeScale.x * Mathf.Cos(theta),
                               activeScale.y * Mathf.Sin(m) * Mathf.Cos(m)));
    }
  }

  /// <summary>
  /// x comes from the base class's adjustedTime of the child's phase, mapped from 0..1 to -1..1. y
  /// is a sine whose angle adds localOffsetTime, so the wave can drift on its own while x moves.
  /// </summary>
  private void updatePathSineLine() {
    if (useNonUniformPath) {
      updatePathSineLineNonUniform();
      return;
    }

    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off += inc) {
      // this will make them equal
      float x = adjustedTime(off + curLocalTime, false);
      x = Mathf.LerpUnclamped(-1f, 1f, x);

      float theta = 2f*Mathf.PI*(off + localOffsetTime) + clockAngle;

      moveChild(i, new Vector2( activeScale.x * x,
                                activeScale.y * Mathf.Sin(theta*starPoints) ) );
    }
  }

  private void updatePathSineLineNonUniform() {
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off += inc) {
      //NOTE: we have to use linear mode here so in-out doesn't
      // move the clock speed, too.
      float x = adjustedTime(off + curLocalTime, false);
      x = Mathf.LerpUnclamped(-1f, 1f, x);

      float theta = 2f*Mathf.PI*(off + localOffsetTime) + clockAngle;

      moveChild(i, new Vector2( activeScale.x * x,
                                activeScale.y * Mathf.Sin(theta*starPoints) ) );
    }
  }

  /// <summary>
  /// x = sin θ and y = cos θ, so θ = 0 places a child at the top (0, sy) and rising θ moves it
  /// toward +x, which is clockwise. Unequal scales give an ellipse.
  /// </summary>
  private void updatePathCircle() {
    if (useNonUniformPath) {
      updatePathCircleNonUniform();
      return;
    }

    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      moveChild(i, new Vector2( activeScale.x * Mathf.Sin(theta), activeScale.y * Mathf.Cos(theta) ) );
    }
  }

  /// <summary>
  /// The phase is remapped through nonUniformPathSpeed per revolution, as in the sine path, before
  /// the same ellipse formula is applied.
  /// </summary>
  private void updatePathCircleNonUniform() {
    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      theta = 2f*Mathf.PI* Anim.getPct(theta % (2f*Mathf.PI), 2f*Mathf.PI,
                               Anim.Modes.CustomCurve, nonUniformPathSpeed);
      moveChild(i, new Vector2( activeScale.x * Mathf.Sin(theta), activeScale.y * Mathf.Cos(theta) ) );
    }
  }

  /// <summary>
  /// start and end are not corners. Each holds the from and to values of one axis over the current
  /// quarter, with start for x and end for y. Quarter 0 runs the bottom edge right to left, 1 the
  /// left edge upward, 2 the top edge left to right and 3 the right edge downward.
  /// </summary>
  private void updatePathSquare() {
    if (useNonUniformPath) {
      updatePathSquareNonUniform();
      return;
    }

    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      // C# % keeps the sign of a negative local time, so 1 is added to bring t back into [0, 1).
      if (t < 0f) { t += 1f; }

      float adjT = t;

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      float lp = adjT * 4f;
      // lk is the quarter index 0..3 and ltt the fraction through it. For example, t = 0.3 gives
      // lk = 1 and ltt = 0.2, so x = -sx and y = Lerp(-1, 1, 0.2)·sy = -0.6·sy.
      int   lk = Mathf.FloorToInt(t * 4f);
      float ltt = lp - lk;

      switch(lk) {
      case 0: start = new Vector2(1f, -1f); break;
      case 1: start = new Vector2(-1f, -1f); break;
      case 2: start = new Vector2(-1f, 1f); break;
      case 3:
      default:
        start = new Vector2(1f, 1f); break;
      }

      float fp = adjT * 4f;
      int   fk = Mathf.FloorToInt(t * 4f);
      float ftt = fp - fk;

      switch(fk) {
      case 0: end = new Vector2(-1f, -1f); break;
      case 1: end = new Vector2(-1f, 1f); break;
      case 2: end = new Vector2(1f, 1f); break;
      case 3:
      default:
        end = new Vector2(1f, -1f); break;
      }

      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, ltt),
        activeScale.y * Mathf.Lerp(end.x, end.y, ftt)
      ));
    }
  }

  /// <summary>
  /// The curve remaps t before the quarter is chosen. If it returns exactly 1, the quarter index is
  /// 4, which falls to the default case with fraction 1 and lands at (sx, -sy), the start of
  /// quarter 0.
  /// </summary>
  private void updatePathSquareNonUniform() {
    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      if (t < 0f) { t += 1f; }

      t = Tether.Anim.getPct(t % 1f, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      float adjT = t;

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      float lp = adjT * 4f;
      int   lk = Mathf.FloorToInt(t * 4f);
      float ltt = lp - lk;

      switch(lk) {
      case 0: start = new Vector2(1f, -1f); break;
      case 1: start = new Vector2(-1f, -1f); break;
      case 2: start = new Vector2(-1f, 1f); break;
      case 3:
      default:
        start = new Vector2(1f, 1f); break;
      }

      float fp = adjT * 4f;
      int   fk = Mathf.FloorToInt(t * 4f);
      float ftt = fp - fk;

      switch(fk) {
      case 0: end = new Vector2(-1f, -1f); break;
      case 1: end = new Vector2(-1f, 1f); break;
      case 2: end = new Vector2(1f, 1f); break;
      case 3:
      default:
        end = new Vector2(1f, -1f); break;
      }

      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, ltt),
        activeScale.y * Mathf.Lerp(end.x, end.y, ftt)
      ));
    }
  }

  /// <summary>
  /// Three runs make up the path. First comes a bottom run from left to right, then a climb up the
  /// right side, then a top run from right to left. Each run's share of t matches its length out of
  /// 4·sx + 2·sy. For example, with sx = sy = 1, thresh1 = 1/3 and thresh3 = 2/3. Both scale
  /// components must not be zero, or the thresholds divide by zero.
  /// </summary>
  private void updatePathHalfSquare() {
    if (useNonUniformPath) {
      updatePathHalfSquareNonUniform();
      return;
    }

    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    float easeFrac = 0.9f;
    float easeMix = 0.5f;

    float totalPathLength = activeScale.x*4f + activeScale.y*2f;

    float thresh1, thresh2, thresh3;

    thresh1 = 2f * activeScale.x / totalPathLength;
    thresh2 = 2f * activeScale.y / totalPathLength;
    thresh3 = thresh1 + thresh2;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      if (t < 0f) { t += 1f; }

      // x uses adjT, half linear and half EaseInOut, while y and the fade use raw t. Horizontal
      // motion is therefore eased, but the thresholds that pick the y run compare against
      // unmodified time.
      float adjT = Mathf.Lerp(Anim.getPct(t, 1f, Anim.Modes.Linear),
                              Anim.getPct(t, 1f, Anim.Modes.EaseInOut),
                              easeMix);

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      // local x, y parameters based on segment measurements
      float lp = 0f;
      if (adjT < thresh1) {
        lp = adjT / thresh1;
        start = new Vector2(-1f, 1f);
      } else if (adjT < thresh3) {
        lp = (adjT - thresh1)/thresh2;
        start = new Vector2(1f, 1f);
      } else {
        lp = (adjT - thresh3)/thresh1;
        start = new Vector2(1f, -1f);
      }

      // local x, y parameters based on segment measurements
      float fp = 0f;
      if (t < thresh1) {
        fp = Anim.getPct(t, thresh1, Anim.Modes.Linear);
        // easeFrac gives the horizontal runs a slight slope from ±1 to ±0.9, and the vertical
        // climb covers -0.9..0.9.
        end = new Vector2(-1f, -easeFrac);
      } else if (t < thresh3) {
        fp = (t - thresh1)/thresh2;
        end = new Vector2(-easeFrac, easeFrac);
      } else {
        fp = Anim.getPct(t - thresh3, thresh1, Anim.Modes.Linear);
        end = new Vector2(easeFrac, 1f);
      }

      // fade the node when moving horizontally
      float fade = 1f;
      // Children fade in along the bottom run and fade out along the top run. At t = 1 they reach
      // alpha 0 at (-sx, sy) and wrap unseen to (-sx, -sy).
      if (t < thresh1) {
        fade = fp;
      } else if (t < thresh3) {
        fade = 1f;
      } else {
        fade = 1f- fp;
      }
      fadeChild(i, fade);

      // move the child to the desired location
      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, lp),
        activeScale.y * Mathf.Lerp(end.x, end.y, fp)
      ));
    }
  }

  /// <summary>
  /// Same three runs and fade as updatePathHalfSquare, but t is first remapped through
  /// nonUniformPathSpeed. The remapped t then drives the thresholds, easing and fade.
  /// </summary>
  private void updatePathHalfSquareNonUniform() {
    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    float easeFrac = 0.9f;
    float easeMix = 0.5f;

    float totalPathLength = activeScale.x*4f + activeScale.y*2f;

    float thresh1, thresh2, thresh3;

    thresh1 = 2f * activeScale.x / totalPathLength;
    thresh2 = 2f * activeScale.y / totalPathLength;
    thresh3 = thresh1 + thresh2;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      if (t < 0f) { t += 1f; }

      t = Anim.getPct(t, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      float adjT = Mathf.Lerp(Anim.getPct(t, 1f, Anim.Modes.Linear),
                              Anim.getPct(t, 1f, Anim.Modes.EaseInOut),
                              easeMix);

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      // local x, y parameters based on segment measurements
      float lp = 0f;
      if (adjT < thresh1) {
        lp = adjT / thresh1;
        start = new Vector2(-1f, 1f);
      } else if (adjT < thresh3) {
        lp = (adjT - thresh1)/thresh2;
        start = new Vector2(1f, 1f);
      } else {
        lp = (adjT - thresh3)/thresh1;
        start = new Vector2(1f, -1f);
      }

      // local x, y parameters based on segment measurements
      float fp = 0f;
      if (t < thresh1) {
        fp = Anim.getPct(t, thresh1, Anim.Modes.Linear);
        end = new Vector2(-1f, -easeFrac);
      } else if (t < thresh3) {
        fp = (t - thresh1)/thresh2;
        end = new Vector2(-easeFrac, easeFrac);
      } else {
        fp = Anim.getPct(t - thresh3, thresh1, Anim.Modes.Linear);
        end = new Vector2(easeFrac, 1f);
      }

      // fade the node when moving horizontally
      float fade = 1f;
      if (t < thresh1) {
        fade = fp;
      } else if (t < thresh3) {
        fade = 1f;
      } else {
        fade = 1f- fp;
      }
      fadeChild(i, fade);

      // move the child to the desired location
      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, lp),
        activeScale.y * Mathf.Lerp(end.x, end.y, fp)
      ));
    }
  }

  /// <summary>
  /// Like HalfSquare, but the x runs cover only half the width: -1→0 along the bottom, 0 up the
  /// middle and 0→1 along the top. This makes an S shape. With sx = sy = 1, the total is 4, thresh1
  /// = 0.25 and thresh3 = 0.75.
  /// </summary>
  private void updatePathHalfSquareSCurve() {
    if (useNonUniformPath) {
      updatePathHalfSquareSCurveNonUniform();
      return;
    }

    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    float easeFrac = 0.9f;
    float easeMix = 0.5f;

    float totalPathLength = activeScale.x*2f + activeScale.y*2f;

    float thresh1, thresh2, thresh3;

    thresh1 = activeScale.x / totalPathLength;
    thresh2 = 2f * activeScale.y / totalPathLength;
    thresh3 = thresh1 + thresh2;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      if (t < 0f) { t += 1f; }

      float adjT = Mathf.Lerp(Anim.getPct(t, 1f, Anim.Modes.Linear),
                              Anim.getPct(t, 1f, Anim.Modes.EaseInOut),
                              easeMix);

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      // local x, y parameters based on segment measurements
      float lp = 0f;
      if (adjT < thresh1) {
        lp = adjT / thresh1;
        start = new Vector2(-1f, 0f);
      } else if (adjT < thresh3) {
        lp = (adjT - thresh1)/thresh2;
        start = new Vector2(0f, 0f);
      } else {
        lp = (adjT - thresh3)/thresh1;
        start = new Vector2(0f, 1f);
      }

      // local x, y parameters based on segment measurements
      float fp = 0f;
      if (t < thresh1) {
        fp = Anim.getPct(t, thresh1, Anim.Modes.Linear);
        end = new Vector2(-1f, -easeFrac);
      } else if (t < thresh3) {
        fp = (t - thresh1)/thresh2;
        end = new Vector2(-easeFrac, easeFrac);
      } else {
        fp = Anim.getPct(t - thresh3, thresh1, Anim.Modes.Linear);
        end = new Vector2(easeFrac, 1f);
      }

      // fade the node when moving horizontally
      float fade = 1f;
      if (t < thresh1) {
        fade = fp;
      } else if (t < thresh3) {
        fade = 1f;
      } else {
        fade = 1f- fp;
      }
      fadeChild(i, fade);

      // move the child to the desired location
      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, lp),
        activeScale.y * Mathf.Lerp(end.x, end.y, fp)
      ));
    }
  }

  /// <summary>
  /// The S-curve with t remapped through nonUniformPathSpeed before the eased x, the thresholds, y
  /// and the fade are computed.
  /// </summary>
  private void updatePathHalfSquareSCurveNonUniform() {
    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    float easeFrac = 0.9f;
    float easeMix = 0.5f;

    float totalPathLength = activeScale.x*2f + activeScale.y*2f;

    float thresh1, thresh2, thresh3;

    thresh1 = activeScale.x / totalPathLength;
    thresh2 = 2f * activeScale.y / totalPathLength;
    thresh3 = thresh1 + thresh2;

    for (int i=0; i<children.Length; ++i, f+= inc) {
      float t = (f + curLocalTime)%1f;
      if (t < 0f) { t += 1f; }
      t = Anim.getPct(t, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      float adjT = Mathf.Lerp(Anim.getPct(t, 1f, Anim.Modes.Linear),
                              Anim.getPct(t, 1f, Anim.Modes.EaseInOut),
                              easeMix);

      // compute start and end corners (will linearly add)
      Vector2 start = Vector2.zero;
      Vector2 end = Vector2.zero;

      // local x, y parameters based on segment measurements
      float lp = 0f;
      if (adjT < thresh1) {
        lp = adjT / thresh1;
        start = new Vector2(-1f, 0f);
      } else if (adjT < thresh3) {
        lp = (adjT - thresh1)/thresh2;
        start = new Vector2(0f, 0f);
      } else {
        lp = (adjT - thresh3)/thresh1;
        start = new Vector2(0f, 1f);
      }

      // local x, y parameters based on segment measurements
      float fp = 0f;
      if (t < thresh1) {
        fp = Anim.getPct(t, thresh1, Anim.Modes.Linear);
        end = new Vector2(-1f, -easeFrac);
      } else if (t < thresh3) {
        fp = (t - thresh1)/thresh2;
        end = new Vector2(-easeFrac, easeFrac);
      } else {
        fp = Anim.getPct(t - thresh3, thresh1, Anim.Modes.Linear);
        end = new Vector2(easeFrac, 1f);
      }

      // fade the node when moving horizontally
      float fade = 1f;
      if (t < thresh1) {
        fade = fp;
      } else if (t < thresh3) {
        fade = 1f;
      } else {
        fade = 1f- fp;
      }
      fadeChild(i, fade);

      // move the child to the desired location
      moveChild(i, new Vector2(
        activeScale.x * Mathf.Lerp(start.x, start.y, lp),
        activeScale.y * Mathf.Lerp(end.x, end.y, fp)
      ));
    }
  }

  /// <summary>
  /// The radius swings between sx and sy as sin(starPoints·θ) goes from 0 to 1. Because the lerp is
  /// unclamped, sin = -1 gives 2·sx − sy. For example, sx = 1, sy = 2 and starPoints 4 give a
  /// radius of 0..2 with four outward points. The direction matches the circle path.
  /// </summary>
  private void updatePathStar() {
    if (useNonUniformPath) {
      updatePathStarNonUniform();
      return;
    }

    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      float m = theta;

      float mix = Mathf.LerpUnclamped(activeScale.x, activeScale.y, Mathf.Sin(starPoints*theta));

      moveChild(i, new Vector2(Mathf.Sin(theta), Mathf.Cos(m))*mix);
    }
  }

  /// <summary>
  /// The phase is remapped per revolution through nonUniformPathSpeed before the star radius and
  /// direction are computed.
  /// </summary>
  private void updatePathStarNonUniform() {
    // distribute items evenly along circular path as local and parent space
    float inc = 1f / children.Length;
    float off = 0f;

    // update clock angle offset
    float clockAngle = 2f*Mathf.PI * curLocalTime;

    for (int i=0; i<children.Length; ++i, off+= inc) {
      float theta = 2f*Mathf.PI*off + clockAngle;
      theta = 2f*Mathf.PI* Anim.getPct(theta % (2f*Mathf.PI), 2f*Mathf.PI,
                                       Anim.Modes.CustomCurve, nonUniformPathSpeed);

      float m = theta;

      float mix = Mathf.LerpUnclamped(activeScale.x, activeScale.y, Mathf.Sin(starPoints*theta));

      moveChild(i, new Vector2(Mathf.Sin(theta), Mathf.Cos(m))*mix);
    }
  }

  private void updatePathAccordian() {
    // distribute items evenly along square path as local and parent space
    float inc = 1f / children.Length;
    float f = 0f;

    // this is the fixed length we want the chain to be
    float fixedLength = activeScale.x * 2f;

    // this is the fixed distance between nodes along the x axis
    float stepX = fixedLength / children.Length;

    // rotation angle of each segment; zero when the segment
    // can't stretch across the step
    float extX;

    // if we can't stretch, then we don't need to rotate the children
    // just set the bonus to zero
    if (segmentSize < stepX) {
      extX = 0f;
    } else {
      // use arccosine to figure out how many degrees the bonus needs to
      // offset.
      extX = Mathf.Acos(stepX / segmentSize) * Mathf.Rad2Deg;
    }

    // All children sit at height sy and scroll along x from -sx to sx with curLocalTime. Each
    // child's angle stays the same over time, and its sign alternates with child index to form a
    // zigzag.
    for (int i=0; i<children.Length; ++i, f+= inc) {
      // f goes from [0 1), multiplied by total length gives
      // a parametric value for the x position (along the path)
      float t = (f + curLocalTime)%1f;

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x * lerp, activeScale.y));
      // Called after moveChild, so for children without a rigidbody it replaces any autoFacing
      // angle that moveChild set.
      rotateChild(i, extX);

      extX = -extX;
    }
  }


  /// <summary>
  /// A horizontal line at height sy. x follows the base class's adjustedTime of each child's phase,
  /// and values outside 0..1 go past the ends because the lerp is unclamped.
  /// </summary>
  private void updatePathLine() {
    if (useNonUniformPath) {
      updatePathLineNonUniform();
      return;
    }

    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x * lerp, activeScale.y));
    }
  }

  private void updatePathLineNonUniform() {
    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);
      // The curve is applied after adjustedTime, so it reshapes where along the line each child
      // sits.
      t = Anim.getPct(t, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x * lerp, activeScale.y));
    }
  }


  /// <summary>
  /// A vertical line at x = sx, with y running from -sy to sy.
  /// </summary>
  private void updatePathVerticalLine() {
    if (useNonUniformPath) {
      updatePathVerticalLineNonUniform();
      return;
    }

    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x, activeScale.y*lerp));
    }
  }

  /// <summary>
  /// Same vertical line, with the adjusted phase remapped through nonUniformPathSpeed.
  /// </summary>
  private void updatePathVerticalLineNonUniform() {
    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);
      t = Anim.getPct(t, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x, activeScale.y*lerp));
    }
  }


  private void updatePathVerticalLineFade() {
    if (useNonUniformPath) {
      updatePathVerticalLineFadeNonUniform();
      return;
    }

    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x, activeScale.y*lerp));

      // For example, fadeFraction 0.1 with t = 0.05 gives alpha 0.5, and t = 0.95 gives 1 −
      // 0.05/0.1 = 0.5. If fadeFraction is over 0.5, the two zones overlap and the fade-in branch
      // wins. A value of zero leaves every child opaque.
      float endStart = (1f - fadeFraction);
      float fade = 1f;
      if (t < fadeFraction) {
        fade = Mathf.Clamp01(t/fadeFraction);
      } else if (t > endStart) {
        fade = Mathf.Clamp01(1 - (t - endStart)/fadeFraction);
      }

      fadeChild(i, fade);
    }
  }

  private void updatePathVerticalLineFadeNonUniform() {
    float inc = 1f / children.Length;
    float off = 0f;
    for (int i=0; i<children.Length; ++i, off += inc) {
      float t = adjustedTime(off + curLocalTime, false);
      // The fade below is measured from the remapped t, so it follows the child's position on the
      // line rather than elapsed time.
      t = Anim.getPct(t, 1f, Anim.Modes.CustomCurve, nonUniformPathSpeed);

      // this gives us -1..1
      float lerp = Mathf.LerpUnclamped(-1f, 1f, t);

      moveChild(i, new Vector2(activeScale.x, activeScale.y*lerp));

      float endStart = (1f - fadeFraction);
      float fade = 1f;
      if (t < fadeFraction) {
        fade = Mathf.Clamp01(t/fadeFraction);
      } else if (t > endStart) {
        fade = Mathf.Clamp01(1 - (t - endStart)/fadeFraction);
      }

      fadeChild(i, fade);
    }
  }

  /// <summary>
  /// Children with a Rigidbody2D have their angle, in degrees, set on the body, and the others have
  /// their local Z euler angle set.
  /// </summary>
  private void rotateChild(int i, float ang) {
    if (childRBs[i] != null) {
      childRBs[i].rotation = ang;
    } else {
      children[i].localEulerAngles = new Vector3(0f, 0f, ang);
    }
  }

  /// <summary>
  /// Movement counts as good only when the step from the current local position is over zero and
  /// under one local unit. A big jump, such as a star tip or a path wrap, skips facing and clears
  /// the trails. A child that does not move also has its trails cleared every step.
  /// </summary>
  private void moveChild(int i, Vector2 localPos) {
    // only specify autofacing if the deltaMove isn't crazy
    // we don't want crazy rotations for weird things (like stars)
    Vector2 deltaMove = localPos - new Vector2(children[i].localPosition.x, children[i].localPosition.y);
    bool good = (deltaMove.magnitude < 1f) && (deltaMove.magnitude > 0f);

    if (autoFacing && good) {
      // The angle is in degrees from local +x to the direction of motion, so a child moving
      // straight up faces 90°.
      float ang = Vector2.SignedAngle(Vector2.right, deltaMove);

      children[i].localEulerAngles = new Vector3(0f, 0f, ang);
    }

    // don't draw connecting lines between the node when it jumps like this
    if (!good) {
      foreach(var trail in childTrails[i]) {
        trail.Clear();
      }
    }

    // if this node has a rigid body
    if (childRBs[i] != null) {
      // MovePosition expects world space, so the local target is converted through the parent,
      // which is this object because the children came from transform.GetChild.
      childRBs[i].MovePosition(children[i].parent.TransformPoint(localPos));
    } else {
      children[i].localPosition = new Vector3(localPos.x, localPos.y, 0f);
    }
  }

  /// <summary>
  /// A ColorObstacle takes priority and otherwise the SpriteRenderer's alpha is set. A child with
  /// neither is not faded.
  /// </summary>
  private void fadeChild(int i, float alphaPct) {
    if (obstacleChildren[i] != null) {
      obstacleChildren[i].setAlpha(alphaPct);
    } else if (spriteChildren[i] != null) {
      spriteChildren[i].color = Colors.alpha(spriteChildren[i].color, alphaPct);
    }
  }
}
