using UnityEngine;
using Tether;

// Summer endless: a tunnel section comes after every stretch of a random length (between the x and y of the
// tunnel distance) of the level.
public class LevelCompositionDelegateOcean : LevelCompositionDelegate
{
	private LevelLayoutDelegateOcean layout;
	private GameObject tunnelPrefab;
	private Vector2 tunnelDistance;
	private Vector3 tunnelSafeRange;
	private Vector3 startSafeRange;
	private float nextTunnel;
	private Vector3 lastTunnelPos;

	public void setEndlessTunnelPrefab(GameObject prefab, Vector2 distance, Vector3 tunnelSafe, Vector3 startSafe)
	{
		tunnelPrefab = prefab;
		tunnelDistance = distance;
		tunnelSafeRange = tunnelSafe;
		startSafeRange = startSafe;
	}

	public void init(LevelLayoutDelegate newLayout, bool isEditMode)
	{
		layout = newLayout as LevelLayoutDelegateOcean;
		resetToStart();
	}

	public bool checkEndlessItemFilter(LevelItem item)
	{
		return true;
	}

	public GameObject getEndlessCompositionItem(int spawnedStars, int spawnedItems, int highScore)
	{
		if (tunnelPrefab == null || layout == null || layout.getCurrentPos().magnitude < nextTunnel) {
			return null;
		}
		lastTunnelPos = layout.getCurrentPos();
		nextTunnel = lastTunnelPos.magnitude + RandomModel.Range(tunnelDistance.x, tunnelDistance.y);
		return tunnelPrefab;
	}

	public void resetToStart()
	{
		lastTunnelPos = Vector3.zero;
		nextTunnel = RandomModel.Range(tunnelDistance.x, tunnelDistance.y);
	}

	// the safe ranges kept clear around the start and the last tunnel
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere(Vector3.zero, startSafeRange.x);
		Gizmos.DrawWireSphere(lastTunnelPos, tunnelSafeRange.x);
	}
}
