/*
 * Static coroutine helpers that tween transforms, colors, canvas-group alpha and audio volume over
 * time. Every tween goes through interp, which calls a begin callback once and optionally waits
 * out a delay. Each frame after that, it turns elapsed time into a fraction with getPct and passes
 * it to an update callback, then fires onDone at the end. getPct clamps time to 0..1 and reshapes
 * it with one of the Modes curves: Bezier easings, quadratic, elastic springs, sines, a bounce or
 * a custom AnimationCurve. Some of those curves leave 0..1, so callers interpolate unclamped. The
 * SlideDir helpers map directions to opposites and unit vectors.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Tether {
  public class Anim {

    /// <summary>
    /// Curve shapes understood by getPct. None and Linear have no case there and fall through to
    /// its default, giving the plain clamped fraction. The spring modes overshoot past 1. Sine,
    /// SineDecay and BounceReturn end at 0, so a tween using them finishes back at its start value.
    /// </summary>
    public enum Modes {
      None = 0,
      EaseIn = 1,
      EaseOut = 2,
      EaseInOut = 3,
      Exp = 4,
      Sqrt = 5,
      Linear = 6,
      Spring = 7,
      SpringLoose = 8,
      SpringTight = 9,
      Clamp = 10,
      Sine = 11,
      ExpSCurve = 12,
      BounceReturn = 13,
      CustomCurve = 14,
      SineDecay = 15,
    };

    /// <summary>
    /// Directions for the slide helpers. Top and Bottom act like Up and Down in toVector and flip.
    /// The slide methods only offset for Left, Right, Up and Down, so any other value gives a fade
    /// with no movement.
    /// </summary>
    public enum SlideDir {
      None = -1,
      Left = 0,
      Right,
      Up,
      Down,
      Top,
      Bottom,
      Center
    }

		/// <summary>
		/// Fallback duration, used only by the color overloads when they receive an animTime of
		/// zero or less; other tweens treat such a time as finishing on their first update.
		/// </summary>
		static float defaultAnimTime = 0.3f;
    //==================================
    // HELPERS
    //==================================
    public static SlideDir flip(SlideDir dir) {
      // Returns the opposite direction; Center, None and any other value come back unchanged.
      switch (dir) {
      case SlideDir.Left: return SlideDir.Right;
      case SlideDir.Right: return SlideDir.Left;
      case SlideDir.Up: return SlideDir.Down;
      case SlideDir.Down: return SlideDir.Up;
      case SlideDir.Top: return SlideDir.Bottom;
      case SlideDir.Bottom: return SlideDir.Top;
      default: return dir;
      }
    }

    /// <summary>
    /// Top shares Up's vector and Bottom shares Down's; Center and None give Vector3.zero.
    /// </summary>
    public static Vector3 toVector(SlideDir dir) {
			switch (dir) {
			case SlideDir.Left: return Vector3.left;
			case SlideDir.Right: return Vector3.right;
			case SlideDir.Up: return Vector3.up;
			case SlideDir.Down: return Vector3.down;
			case SlideDir.Top: return Vector3.up;
			case SlideDir.Bottom: return Vector3.down;
				default: return Vector3.zero;
			}
    }
    //==================================
    // ADJUST
    //==================================
    private static float computeCubicBezier(float pct, float cp0, float cp1, float cp2, float cp3) {
      // One-dimensional cubic Bezier in Bernstein form, using pct directly as the curve parameter
      // rather than solving for x. EaseIn's control values 0, 0, 0.2, 1 at pct 0.5 give
      // 3*0.2*0.5*0.25 + 0.125 = 0.2. EaseOut's 0, 0.8, 1, 1 give 0.8, and EaseInOut's 0, 0, 1, 1
      // give 0.5.
      float inv = 1.0f - pct;
      float inv2 = inv * inv;
      float inv3 = inv * inv * inv;

      float sqr = pct * pct;
      float cube = pct * pct * pct;

      return cp0 * inv3 + 3.0f * cp1 * inv2 * pct + 3.0f * cp2 * inv * sqr + cp3 * cube;
    }
    /// <summary>
    /// Same Bernstein weights applied to Vector3 control points.
    /// </summary>
    private static Vector3 computeCubicBezier(float pct, Vector3 cp0, Vector3 cp1, Vector3 cp2, Vector3 cp3) {
      float inv = 1.0f - pct;
      float inv2 = inv * inv;
      float inv3 = inv * inv * inv;

      float sqr = pct * pct;
      float cube = pct * pct * pct;

      return cp0 * inv3 + 3.0f * cp1 * inv2 * pct + 3.0f * cp2 * inv * sqr + cp3 * cube;
    }

    // falloff 8 is slow, 15 is fast
    private static float computeElastic(float pct, float falloff = 10, int oscillations = 3, float preExponent = 1) {
      // Damped sine that starts at 0 and settles exactly at 1. The period is
      // 1/(oscillations+0.75), and the quarter-period offset makes the sine start at -1, so t = 0
      // gives 1*(-1)+1 = 0. At t = 1 the sine argument is (2*oscillations+1)*PI, so the sine is 0
      // and the result is 1 whatever the falloff. For example, oscillations 2 gives a period of
      // about 0.364. Between the ends the value overshoots above 1.
      float t;
      // Skips Mathf.Pow when the exponent is 1. A preExponent above 1 makes t lag pct, shifting
      // the oscillations later.
      if (Mathf.Abs(preExponent - 1.0f) > Mathf.Epsilon) {
        t = Mathf.Pow(pct, preExponent);
      } else {
        t = pct;
      }
      float period = 1.0f / (oscillations + 0.75f);
      float offsetPct = period / 4f;
      // The decay halves every 1/falloff of t, so falloff 10 leaves about 0.001 of the swing at t
      // = 1.
      float decay = Mathf.Pow(2, -falloff * t);
      float sin = Mathf.Sin((t - offsetPct) * 2 * Mathf.PI / period);
      return (decay * sin) + 1;
    }

    /// <summary>
    /// Piecewise quadratic ease-in-out: 2*pct^2 up to the midpoint, mirrored after it, with both
    /// halves meeting at 0.5. For example, 0.25 gives 0.125 and 0.75 gives 1 - 2*0.0625 = 0.875.
    /// </summary>
    private static float computeExpSCurve(float pct) {
      if (pct <= 0.5f) {
        return pct * pct * 2.0f;
      } else {
        float invPct = 1.0f - pct;
        return 1.0f - invPct * invPct * 2.0f;
      }
    }

    /// <summary>
    /// Piecewise bounce with thresholds expected in increasing order. It returns 0 before
    /// stallTime, an elastic rise up to slamTime, and 1 held until stickTime. After that it falls
    /// in a straight line from 1 to 0 at pct 1. With getPct's 0.45, 0.575 and 0.70, pct 0.85 gives
    /// (1-0.85)/(1-0.7) = 0.5.
    /// </summary>
    private static float computeBounceReturn(float pct, float stallTime, float slamTime, float stickTime) {
      float max = 1f;
      if (pct < stallTime) {
        return 0.0f;
      } else if (pct < slamTime) {
        // compute elastic from 0..1, initiating at stallTime, cresting at slamTime
        float mappedPct = (pct - stallTime) / (slamTime - stallTime);
        // One oscillation with a 1.25 pre-exponent; the elastic is 0 at mappedPct 0, so the rise
        // joins the stall without a jump.
        pct = computeElastic(mappedPct, 10, 1, 1.25f);
        // Overshoot above 1 is mirrored below it (1.2 becomes 0.8), so the bounce never exceeds
        // the held value.
        if (pct > 1.0f) {
          pct = 1.0f - (pct - 1.0f);
        }
        return pct;
      } else if (pct < stickTime) {
        return 1.0f;
      } else {
        // negative slope from max..0, expiring after stickTime
        return (max - pct) / (max - stickTime);
      }
    }

    /// <summary>
    /// Ping-pong version of getPct: even multiples of maxTime play forward and odd ones play
    /// backward. With maxTime 1, time 2.5 has offset 0.5 and count 2, giving getPct(0.5). Time 1.25
    /// has offset 0.25 and count 1, giving getPct(0.75). If maxTime is zero or less, either branch
    /// reaches getPct with it, and getPct ignores time and uses a fraction of 1.
    /// </summary>
    public static float getPctReflected(float time, float maxTime, Modes mode) {
      float offset = time % maxTime;
      int timesOffset = Mathf.FloorToInt(time / maxTime);
      if ((timesOffset & 1) == 1) {
        // times offset is odd => use maxTime - value
        return getPct(maxTime - offset, maxTime, mode);
      } else {
        return getPct(offset, maxTime, mode);
      }
    }

    /// <summary>
    /// Time is clamped to 0..maxTime first, and a maxTime of zero or less counts as finished
    /// (fraction 1) before the mode is applied. The mode may push the result outside 0..1, which is
    /// why the tweens use unclamped lerps.
    /// </summary>
    public static float getPct(float time, float maxTime, Modes mode, AnimationCurve animationCurve = null) {
		    float pct = maxTime <= 0 ? 1.0f : Mathf.Clamp01(time / maxTime);
		    switch (mode) {
		    case Modes.EaseIn:
		    	pct = computeCubicBezier(pct, 0,0,.2f,1);
		        break;
		    case Modes.EaseOut:
		        pct = computeCubicBezier(pct, 0,.8f,1f,1);
		        break;
		    case Modes.EaseInOut:
		        pct = computeCubicBezier(pct, 0,0,1f,1);
		        break;
		    case Modes.Exp:
		        pct *= pct;
		        break;
		    case Modes.Sqrt:
		        pct = Mathf.Sqrt(pct);
		        break;
        case Modes.ExpSCurve:
            pct = computeExpSCurve(pct);
            break;
        case Modes.BounceReturn:
            pct = computeBounceReturn(pct, 0.45f, 0.575f, 0.70f);
            break;
        case Modes.Sine:
            // One full sine cycle over the duration: 1 at a quarter, -1 at three quarters and back
            // to 0 at the end.
            pct = Mathf.Sin(pct * 2.0f * Mathf.PI);
            break;
        case Modes.SineDecay:
            // Three sine cycles whose amplitude shrinks linearly to 0 by the end.
            pct = Mathf.Sin(3 * pct * 2 * Mathf.PI) * (1 - pct);
            break;
        case Modes.Spring:
            // Two oscillations with no pre-exponent. The Loose and Tight variants differ only in
            // decay rate (8 and 15) and share a 1.25 pre-exponent.
            pct = computeElastic(pct, 12, 2);
            break;
        case Modes.SpringLoose:
            pct = computeElastic(pct, 8, 2, 1.25f);
            break;
        case Modes.SpringTight:
            pct = computeElastic(pct, 15, 2, 1.25f);
            break;
        case Modes.Clamp:
            // Stays 0 until time reaches maxTime, so the tween jumps to its end on its final
            // update.
            if (pct >= 1.0f - Mathf.Epsilon) {
                pct = 1.0f;
            } else {
                pct = 0.0f;
            }
            break;
        case Modes.CustomCurve:
            // Scales the fraction to the time of the curve's last key, so pct 0.5 with a last key
            // at 2 evaluates at 1. interp passes no curve, so tweens built on it get the linear
            // fraction for this mode.
            if (animationCurve != null) {
                float mappedPct = pct * animationCurve[animationCurve.length - 1].time;

                pct = animationCurve.Evaluate(mappedPct);
            }
            break;
		    default:
		        break;
		    }
		    return pct;
    }
    //==================================
    // GENERIC INTERPOLATION
    //==================================
    public static IEnumerator interp(float animTime, float animDelay, Modes mode, Action<float> update, Action<float> begin = null, Action onDone = null) {
      // Nothing here runs, begin included, until the enumerator is started, for example by
      // StartCoroutine. begin then receives the time-0 fraction before any delay, so targets snap
      // to their start state during the wait.
      if (begin != null) {
      	float pct = getPct(0, animTime, mode);
        begin(pct);
      }
      float timeOverrun = 0;
      // WaitForSeconds resumes on a frame boundary, so some time past animDelay usually elapses.
      // That overrun becomes the starting time to keep the tween on schedule: a 0.5 delay resumed
      // after 0.52 starts at 0.02.
      if (animDelay > 0) {
          float timeStart = Time.timeSinceLevelLoad;
          yield return new WaitForSeconds(animDelay);
          float timeEnd = Time.timeSinceLevelLoad;
          timeOverrun = timeEnd - timeStart - animDelay;
      }
      float time = timeOverrun;
      // A do-while, so at least one update happens even when animTime is zero or less. Time
      // advances before each update, so the last update sees time at or past animTime and lands on
      // the mode's end value. onDone runs on the following frame, after the final yield.
      do {
          time += Time.deltaTime;
          update(getPct(time, animTime, mode));
          yield return null;
      } while (time < animTime);

      if (onDone != null) {
        onDone();
      }
    }

    public static IEnumerator move(Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
      // Unclamped so spring overshoot carries past end. The null checks let the tween keep running
      // harmlessly after the transform is destroyed, since destroyed Unity objects compare equal
      // to null.
      return interp(animTime, animDelay, mode, pct => {
        if (xform != null) {
          xform.position = Vector3.LerpUnclamped(start, end, pct);
        }
      }, begin: pct => {
        if (xform != null) {
          xform.position = start;
        }
      },
      onDone: onDone);
    }

		public static IEnumerator localMove(Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
			// Same as move but in parent-relative coordinates.
			return interp(animTime, animDelay, mode, pct => {
				if (xform != null) {
					xform.localPosition = Vector3.LerpUnclamped(start, end, pct);
				}
			}, begin: pct => {
				if (xform != null) {
					xform.localPosition = start;
				}
			},
			onDone: onDone);
		}

		public static IEnumerator rotate(Transform xform, Vector3 start, Vector3 end, float animTime, float animDelay, Modes mode, Action onDone = null) {
			// Each Euler component is lerped independently, so going from 350 to 10 degrees sweeps
			// back through 180 rather than the short way. begin does nothing, so the rotation is
			// untouched until the first update.
			return interp(animTime, animDelay, mode, pct => {
				xform.eulerAngles = Vector3.LerpUnclamped(start, end, pct);
			}, begin: pct => {
				// Nothing
			},
			onDone: onDone);
		}

		public static IEnumerator spin(Transform xform, float start, float end, float animTime, float animDelay, Modes mode, Action onDone = null) {
			// Only the z angle is driven; x and y are re-read and kept each frame. When animTime
			// is positive, begin applies fraction 0, which every mode maps to 0 here.
			return interp(animTime, animDelay, mode, pct => {
				if (xform != null) {
					Vector3 euler = xform.eulerAngles;
					euler.z = start + (pct * (end - start));
					xform.eulerAngles = euler;
				}
			}, begin: pct => {
				if (xform != null) {
					Vector3 euler = xform.eulerAngles;
					euler.z = start + (pct * (end - start));
					xform.eulerAngles = euler;
				}
			},
			onDone: onDone);
		}

		public static IEnumerator scale(Transform xform, float start, float end, float animTime, float animDelay, Modes mode, Action onDone = null) {
			// Uniform scale on x and y, with z forced to 1.
			return interp(animTime, animDelay, mode, pct => {
				if (xform != null) {
					float scale = Mathf.LerpUnclamped(start, end, pct);
					xform.localScale = new Vector3(scale,scale,1);
				}
			}, begin: pct => {
				if (xform != null) {
					xform.localScale = new Vector3(start,start,1);
				}
			},
			onDone: onDone);
		}

    public static IEnumerator color(SpriteRenderer item, Color start, Color end, float animTime = 0, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone = null) {
			// A duration of zero or less is replaced with defaultAnimTime here instead of
			// finishing at once.
			if (animTime <= 0) {
				animTime = Anim.defaultAnimTime;
			}
      return interp(animTime, animDelay, mode, pct => {
        if (item != null) {
	        item.color = Color.LerpUnclamped(start, end, pct);
        }
      }, begin: pct => {
        if (item != null) {
	        item.color = start;
        }
      },
      onDone: onDone);
    }
    public static IEnumerator color(Graphic item, Color start, Color end, float animTime = 0, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone = null) {
			if (animTime <= 0) {
				animTime = Anim.defaultAnimTime;
			}
      return interp(animTime, animDelay, mode, pct => {
        if (item != null) {
	        item.color = Color.LerpUnclamped(start, end, pct);
        }
      }, begin: pct => {
        if (item != null) {
	        item.color = start;
        }
      },
      onDone: onDone);
    }
    /// <summary>
    /// Starts from the graphic's color as read when this method is called, not when the coroutine
    /// starts.
    /// </summary>
    public static IEnumerator color(Graphic item, Color end, float animTime = 0, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone = null) {
      return color(item, item.color, end, animTime, animDelay, mode, onDone);
    }
    public static IEnumerator fadeIn(Graphic item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      // Both colors are built from the current color with Colors.alpha at call time. An explicit
      // animTime of 0 still falls back to defaultAnimTime through color.
      Color start = Colors.alpha(item.color, 0);
      Color end = Colors.alpha(item.color, 1);
      return color(item, start, end, animTime, animDelay, mode, onDone);
    }
    public static IEnumerator fadeIn(SpriteRenderer item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      Color start = Colors.alpha(item.color, 0);
      Color end = Colors.alpha(item.color, 1);
      return color(item, start, end, animTime, animDelay, mode, onDone);
    }
    public static IEnumerator fadeOut(Graphic item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      // Starts from the current color, alpha included, and ends at the same color with alpha 0.
      Color start = item.color;
      Color end = Colors.alpha(item.color, 0);
      return color(item, start, end, animTime, animDelay, mode, onDone);
    }
    public static IEnumerator fadeOut(SpriteRenderer item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      Color start = item.color;
      Color end = Colors.alpha(item.color, 0);
      return color(item, start, end, animTime, animDelay, mode, onDone);
    }
    public static IEnumerator fadeOut(AudioSource src, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseIn, Action onDone=null) {
      // The volume is captured at call time and scaled by 1 - fraction. No begin callback is
      // passed, so the volume is untouched until the first update. With the default EaseIn the
      // volume is still 0.8 at the midpoint.
      float start = src.volume;
      return interp(animTime, animDelay, mode, pct => {
        src.volume = start * (1-pct);
      }, null, onDone);
    }
    public static IEnumerator fadeIn(AudioSource src, float volumeControl, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseIn, Action onDone=null) {
      // The target comes from AudioModel.EffectiveVolume every frame, so it follows any change in
      // that value during the fade; begin silences the source first.
      return interp(animTime, animDelay, mode, pct => {
        src.volume = AudioModel.EffectiveVolume(volumeControl) * pct;
      }, begin: pct => {
        src.volume = 0.0f;
      }, onDone: onDone);
    }
    
    public static IEnumerator fadeIn(GameObject item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      // Uses the first fader that applies: a CanvasGroup, then a Graphic, then a SpriteRenderer.
      // With none of these it returns null instead of an enumerator.
      CanvasGroup grp = item.GetComponent<CanvasGroup>();
      if (grp != null) {
        return interp(animTime, animDelay, mode, pct => {
		      if (grp != null) {
		        // The group's alpha runs from 0 to the fraction regardless of the alpha it had
		        // before.
		        grp.alpha = pct;
		      }
        }, begin: pct => {
          if (grp != null) {
		        grp.alpha = 0;
          }
        }, onDone: onDone);
      }
      Graphic gxh = item.GetComponent<Graphic>();
      if (gxh != null) {
        return fadeIn(gxh, animTime, animDelay, mode, onDone);
      }
      SpriteRenderer sprite = item.GetComponent<SpriteRenderer>();
      if (sprite != null) {
        return fadeIn(sprite, animTime, animDelay, mode, onDone);
      }
      return null;
    }
    public static IEnumerator fadeOut(GameObject item, float animTime = 0.30f, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      // Mirror of the GameObject fadeIn: a CanvasGroup is set to 1 on begin and to 1 - fraction
      // each frame. Otherwise it uses the Graphic or SpriteRenderer overload, or returns null.
      CanvasGroup grp = item.GetComponent<CanvasGroup>();
      if (grp != null) {
        return interp(animTime, animDelay, mode, pct => {
		      if (grp != null) {
		        grp.alpha = 1 - pct;
		      }
        }, begin: pct => {
          if (grp != null) {
		        grp.alpha = 1;
          }
        }, onDone: onDone);
      }
      Graphic gxh = item.GetComponent<Graphic>();
      if (gxh != null) {
        return fadeOut(gxh, animTime, animDelay, mode, onDone);
      }
      SpriteRenderer sprite = item.GetComponent<SpriteRenderer>();
      if (sprite != null) {
        return fadeOut(sprite, animTime, animDelay, mode, onDone);
      }
      return null;
    }
    //==================================
    // Slide
    //==================================
    public static IEnumerator slideIn(Graphic item, SlideDir dir, float animTime, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      // The current local position is the resting place, and the start is 50 local units to the
      // given side, so Down begins at y - 50 and rises into place. Top, Bottom, Center and None
      // leave start equal to end.
      Transform xform = item.transform;
      Vector3 end = xform.localPosition;
      Vector3 start = end;
      switch(dir) {
      case SlideDir.Down: start.y -= 50; break;
      case SlideDir.Up: start.y += 50; break;
      case SlideDir.Left: start.x -= 50; break;
      case SlideDir.Right: start.x += 50; break;
      }

      // Alpha runs 0 to 1 alongside the movement, on the color captured now.
      Color endColor = Colors.alpha(item.color, 1);
      Color startColor = Colors.alpha(item.color, 0);

      return interp(animTime, animDelay, mode, pct => {
        if (item != null) {
          xform.localPosition = Vector3.LerpUnclamped(start, end, pct);
          item.color = Color.LerpUnclamped(startColor, endColor, pct);
        }
      }, begin: pct => {
        xform.localPosition = start;
        item.color = startColor;
      }, onDone: onDone);
    }
    /// <summary>
    /// Same 50-unit offset, with alpha driven through a CanvasGroup looked up once at call time;
    /// without one, only the position moves.
    /// </summary>
    public static IEnumerator slideIn(Transform xform, SlideDir dir, float animTime, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      Vector3 end = xform.localPosition;
      Vector3 start = end;
      switch(dir) {
      case SlideDir.Down: start.y -= 50; break;
      case SlideDir.Up: start.y += 50; break;
      case SlideDir.Left: start.x -= 50; break;
      case SlideDir.Right: start.x += 50; break;
      }

      CanvasGroup grp = xform.gameObject.GetComponent<CanvasGroup>();

      return interp(animTime, animDelay, mode, pct => {
        if (xform != null) {
          xform.localPosition = Vector3.LerpUnclamped(start, end, pct);
        }
        if (grp != null) {
          grp.alpha = pct;
        }
      }, begin: pct => {
        if (xform != null) {
            xform.localPosition = start;
        }
        if (grp != null) {
          grp.alpha = 0;
        }
      }, onDone: onDone);
    }
    /// <summary>
    /// Moves 50 units away from the current local position while alpha goes from 1 to 0.
    /// </summary>
    public static IEnumerator slideOut(Graphic item, SlideDir dir, float animTime, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
		  Transform xform = item.transform;
		  Vector3 end = xform.localPosition;
		  Vector3 start = end;
		  switch(dir) {
		  case SlideDir.Down: end.y -= 50; break;
		  case SlideDir.Up: end.y += 50; break;
		  case SlideDir.Left: end.x -= 50; break;
		  case SlideDir.Right: end.x += 50; break;
		  }

		  Color endColor = Colors.alpha(item.color, 0);
		  Color startColor = Colors.alpha(item.color, 1);

      return interp(animTime, animDelay, mode, pct => {
        if (item != null) {
          xform.localPosition = Vector3.LerpUnclamped(start, end, pct);
          item.color = Color.LerpUnclamped(startColor, endColor, pct);
        }
      }, begin: pct => {
        if (item != null) {
          xform.localPosition = start;
          item.color = startColor;
        }
      }, onDone: () => { 
        // After completion the transform is put back at its original position with its faded color
        // kept. A later slideIn, which treats the current position as its resting place, then
        // starts from the same spot. The caller's onDone runs after this.
        if (item != null) {
          xform.localPosition = start;
        }
        if (onDone != null) {
          onDone();
        } 
      });
    }
    /// <summary>
    /// A CanvasGroup found at call time goes from 1 to 0 while the position moves away.
    /// </summary>
    public static IEnumerator slideOut(Transform xform, SlideDir dir, float animTime, float animDelay = 0, Modes mode = Modes.EaseInOut, Action onDone=null) {
      Vector3 end = xform.localPosition;
      Vector3 start = end;
      switch(dir) {
      case SlideDir.Down: end.y -= 50; break;
      case SlideDir.Up: end.y += 50; break;
      case SlideDir.Left: end.x -= 50; break;
      case SlideDir.Right: end.x += 50; break;
      }

      CanvasGroup grp = xform.gameObject.GetComponent<CanvasGroup>();

      return interp(animTime, animDelay, mode, pct => {
        if (xform != null) {
          xform.localPosition = Vector3.LerpUnclamped(start, end, pct);
        }
        if (grp != null) {
          grp.alpha = 1-pct;
        }
      }, begin: pct => {
        if (xform != null) {
            xform.localPosition = start;
        }
        if (grp != null) {
          grp.alpha = 1;
        }
      }, onDone: () => { 
		    // Restores the original local position after completion, as the Graphic variant does.
		    if (xform != null) {
          xform.localPosition = start;
		    }
        if (onDone != null) {
          onDone();
        } 
      });
    }
    //==================================
    // MISC
    //==================================
    public static IEnumerator delay(float delayTime, Action onDone) {
		  // With a zero or negative delay, onDone runs on the coroutine's first step without
		  // waiting a frame.
		  if (delayTime > 0) {
		    yield return new WaitForSeconds(delayTime);
		  }
      if (onDone != null) {
        onDone();
      }
    }
  }
}
