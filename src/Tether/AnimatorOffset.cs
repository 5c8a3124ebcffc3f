/*
 * Once an attached Animator's layer-0 normalized time passes zero, replays it at a point lerped
 * within offsetRange by RandomModel.Value().
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tether {
  public class AnimatorOffset : MonoBehaviour {
    private Animator anim;
    public Vector2 offsetRange = new Vector2(0, 1);
    void Start() {
      anim = GetComponent<Animator>();
      if (anim != null) {
        StartCoroutine(offsetAfterStarted());
      } 
    }
    IEnumerator offsetAfterStarted() {
      // Polls every frame until layer 0 has started advancing.
      yield return new WaitUntil(() => { return isAnimPlaying(); });

      float offset = Mathf.Lerp(offsetRange.x, offsetRange.y, RandomModel.Value());
      anim.Play(0, -1, offset);
    }
    bool isAnimPlaying() {
      return anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0;
    }
  }
}
