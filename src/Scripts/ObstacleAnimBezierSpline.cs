/*
 * Moves each direct child along a BezierSpline, with the base class's local time as the first
 * child's position and the rest spaced behind it by a fixed fraction. Children and their sprites,
 * particle systems, 2D rigidbodies and trails are cached once in init, so children added later are
 * not moved. Each manual update advances time and, while in range, places every child through
 * moveChild. applyAnimMode picks a path that reflects and eases each child's position before
 * placing it.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimBezierSpline : ObstacleAnimBase {

  [Header("Splines")]
  public BezierSpline spline;
  public bool fillPath = true;
  public bool moveUniform = true;
  public float childSpacer = 0.1f;
  [Tooltip("Start child particle systems on reset")]
  public bool manageChildParticles = false;
  [Tooltip("Start child particle systems on loop")]
  public bool playParticlesOnLoop = false;

  [Tooltip("Set this to have the children turn to follow the path")]
  public bool autoFacing = false;

  public bool applyAnimMode = false;

  /// <summary>
  /// Indexed like children; an entry is null when that child lacks the component.
  /// </summary>
  Rigidbody2D[] childRBs;
  Transform[] children;

  SpriteRenderer[] spriteChildren;
  ParticleSystem[] particleChildren;
  TrailRenderer[][] childTrails;

  public override string typeName() {
    return "spline";
  }

  protected override void init() {
    base.init();
    var count = transform.childCount;
    children = new Transform[count];
    spriteChildren = new SpriteRenderer[count];
    particleChildren = new ParticleSystem[count];
    childRBs = new Rigidbody2D[count];
    childTrails = new TrailRenderer[count][];

    for (int i=0;i<count;i++) {
      children[i] = transform.GetChild(i);
      spriteChildren[i] = children[i].GetComponent<SpriteRenderer>();
      particleChildren[i] = children[i].GetComponent<ParticleSystem>();
      childRBs[i] = children[i].GetComponent<Rigidbody2D>();
      childTrails[i] = children[i].GetComponentsInChildren<TrailRenderer>(true);
    }
  }

  /// <summary>
  /// Unlike the base enable handler, this one only restarts the clocks: it neither calls reset nor
  /// adds to ActiveObstacleAnims.
  /// </summary>
  void OnEnable() {
    startTime = TimeModel.Instance.fixedTimeSinceLoad(timeChannel);
    cycleLocalTime = 0f;
    
    curLocalTime = startingOffset;
  }

  public override void reset() {
    base.reset();
    // Out of range, updatePath does not place the children, so they are placed once here at
    // startingOffset. The null check covers a reset that runs before init.
    if (!inRange && enabled && children!=null) {
      // start streaming the spline out immediately when we reset
      updatePathSpline();
    }

    if (manageChildParticles) {
      resetParticles();
    }
  }

  void resetParticles() {
    if (particleChildren!=null) {
      foreach (var p in particleChildren) {
        if (p!=null) {
          p.Play();
        }
      }
    }
  }

  protected override void onCycleFinished() {
    if (playParticlesOnLoop) {
      resetParticles();
    }
  }

  /// <summary>
  /// Replaces the base update: updatePath advances time itself and places the children instead of
  /// calling applyUpdate.
  /// </summary>
  public override void performManualUpdate() {
    updatePath();
  }

  public void updatePath() {
    if (!enabled || children==null) {
      return;
    }
    advanceLocalTime();
    if (inRange) {
      updatePathSpline();
    }
  }

  void updatePathSplineWithAnimMode() {
    var len = children.Length;
    if (len<=0) {
      return;
    }

    float spacer;
    float spacerTime = 0f;
    // fillPath spreads the children over one pass, so 4 children are 0.25 apart. Otherwise
    // childSpacer is turned from length into a fraction: 0.5 on a spline of length 10 gives 0.05.
    if (!fillPath) {
      var splineLen = spline.getLength();
      if (splineLen>0f) {
        spacer = childSpacer/splineLen;
      } else {
        spacer = 1f / children.Length;
      }
    } else {
      spacer = 1f / children.Length;
    }

    for (var i=0;i<len;i++) {
      var locPos = spacerTime + curLocalTime;

      // Each child reflects on its own, so 1.2 maps to 0.8.
      if (animReflected) {
        var localCycle = Mathf.FloorToInt(locPos);
        if ((localCycle&1)==1) {
          locPos = 1f-(locPos%1f);
        } else {
          locPos %= 1f;
        }
      } else {
        locPos %= 1f;
      }

      // % keeps a negative sign, so -0.2 becomes 0.8.
      if (locPos<0f) {
        locPos += 1f;
      }

      // override with animMode
      locPos = Anim.getPct(locPos,1f,animMode,animationCurve);

      Vector3 locVec = spline.GetPoint(locPos,moveUniform,true);
      moveChild(i,new Vector2(locVec.x,locVec.y));
      spacerTime += spacer;
    }
  }

  void updatePathSpline() {
    var len = children.Length;
    if (len<=0) {
      return;
    }

    if (applyAnimMode) {
      updatePathSplineWithAnimMode();
      return;
    }
 
    float spacer;
    float spacerTime = 0f;
    float locPos = curLocalTime;
    if (!fillPath) {
      var splineLen = spline.getLength();
      if (splineLen>0f) {
        spacer = childSpacer/splineLen;
      } else {
        spacer = 1f / children.Length;
      }
    } else {
      spacer = 1f / children.Length;
    }

    for (var i=0;i<len;i++) {
      // Looping passes the raw sum, which can exceed 1. Non-looping clamps each child to [0,
      // 0.9999], so children bunch up at the end.
      var myPos = looping ? spacerTime + locPos : Mathf.Clamp(spacerTime + locPos,0f,0.9999f);
      Vector3 locVec = spline.GetPoint(myPos,moveUniform,true);
      moveChild(i,new Vector2(locVec.x,locVec.y));
      spacerTime += spacer;
    }
  }

  /// <summary>
  /// A squared move of 0, or of 1 or more, counts as a jump and clears that child's trails. Between
  /// those, autoFacing turns the child a quarter of the way toward the direction of motion; from 0
  /// toward 90 degrees that gives 22.5.
  /// </summary>
  void moveChild(int i,Vector2 localPos) {
    var delta = (localPos-new Vector2(children[i].localPosition.x,children[i].localPosition.y));
    var sqrMag = delta.sqrMagnitude;
    bool smallDelta = (sqrMag<1f && sqrMag>0f);
    if (!smallDelta) {
      foreach (var tr in childTrails[i]) {
        tr.Clear();
      }
    } else if (autoFacing) {

      float angle = Vector2.SignedAngle(Vector2.right,delta);

      var oldAngle = children[i].localEulerAngles.z;

      float straightenFactor = 0.25f;

      var otherAngle = Mathf.LerpAngle(oldAngle,angle,straightenFactor);

      children[i].localEulerAngles = new Vector3(0f,0f,otherAngle);
    } 

    // MovePosition takes a world position, so the local point goes through the parent's transform.
    if (childRBs[i]!=null) {
      childRBs[i].MovePosition((Vector2)children[i].parent.TransformPoint(localPos));
    } else {
      children[i].localPosition = new Vector3(localPos.x,localPos.y,0f);
    }
  }
}
