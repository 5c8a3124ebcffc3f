using UnityEngine;

// One day's reward on the advent calendar's layout.
public class AdventRewardView : MonoBehaviour {
}
