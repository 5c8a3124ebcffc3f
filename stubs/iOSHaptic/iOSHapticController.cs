// Stand-in for the iOS haptic plug-in (a device): no device here, so no instance; the impacts do nothing.
using UnityEngine;

public class iOSHapticController : MonoBehaviour
{
	public static iOSHapticController instance;
	public void TriggerImpactLight() { }
	public void TriggerImpactMedium() { }
	public void TriggerImpactHeavy() { }
}
