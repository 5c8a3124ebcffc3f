/*
 * Fits the RectTransform it sits on to the device. At tablet aspect ratios it applies the
 * configured anchors. Otherwise it insets the offsets by the screen's safe area, with vertical
 * insets scaled by verticalMarginAmount. Static helpers expose aspect checks and the safe-area
 * size. Instance follows the latest Awake and is cleared on destroy only if it still points here.
 */
using UnityEngine;

public class SmartCanvas : MonoBehaviour {
  public static SmartCanvas Instance;

  public Vector2 tabletAnchorsMin = new Vector2(0f, 0f);
  public Vector2 tabletAnchorsMax = new Vector2(1f, 1f);
  public float verticalMarginAmount = 0.52f;

  RectTransform mTransform;

  void Awake() {
    Instance = this;
    mTransform = GetComponent<RectTransform>();
  }


  void OnDestroy() {
    if (Instance == this) {
      Instance = null;
    }
  }


  void Start() {
    adjustCanvas();
  }


  Vector2 safeOffsetMin() {
    // Example: a safe-area bottom inset of 68 pixels times 0.52 gives a bottom offset of 35.36.
    Vector2 o = new Vector2(Screen.safeArea.x, Screen.safeArea.y * verticalMarginAmount);
    return o;
  }


  Vector2 safeOffsetMax() {
    // this doesn't seem correct but the results look right
    float excessHeight = Screen.safeArea.height + Screen.safeArea.y - Screen.height;
    Vector2 o = new Vector2(Screen.safeArea.width + Screen.safeArea.x - Screen.width, excessHeight * verticalMarginAmount);
    return o;
  }


  void adjustCanvas() {
    if (isTablet()) {
      mTransform.anchorMin = tabletAnchorsMin;
      mTransform.anchorMax = tabletAnchorsMax;
    }
    else {
      mTransform.offsetMin = safeOffsetMin();
      mTransform.offsetMax = safeOffsetMax();
    }
  }


  /// <summary>
  /// Width over height below 0.5; 1080 × 2400 gives 0.45, so it counts as tall.
  /// </summary>
  public static bool isQuiteTall() {
    float ar = (float)Screen.width / Screen.height;
    return ar < 0.5f;
  }


  /// <summary>
  /// 1536 × 2048 gives 0.75, which is at least 0.725, so it counts as a tablet.
  /// </summary>
  public static bool isTablet() {
    float ar = (float)Screen.width / Screen.height;
    return ar >= 0.725f;
  }


  public static float height {
    get {
      return Screen.safeArea.height;
    }
  }

  public static float width {
    get {
      return Screen.safeArea.width;
    }
  }

  public static Vector2 resolution {
    get {
      return new Vector2(SmartCanvas.width, SmartCanvas.height);
    }
  }

  public static float aspect {
    get {
      return SmartCanvas.width / SmartCanvas.height;
    }
  }

  public static bool isLandscape {
    get {
      return Screen.width > Screen.height;
    }
  }
}
