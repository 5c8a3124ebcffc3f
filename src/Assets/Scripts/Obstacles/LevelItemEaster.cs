/*
 * A left-pivot item that, on reset and when it comes into range, copies its own y scale onto each
 * child collectible.
 */
using Tether;
using UnityEngine;

public class LevelItemEaster : LevelItemLeftPivot
{
    [Header("Easter Game Mode Settings")]
    public float exitHeight;
    public bool canSpawnReverseGravity;
    public GameObject spawnPoint;
    public bool bottomExit = false;
    public bool canSpawnStandardGravity = true;

    public override void reset()
    {
        base.reset();
        correctCollectibleScale();
    }

    public override void setInRange()
    {
        base.setInRange();
        correctCollectibleScale();
    }

    public void correctCollectibleScale()
    {
        Collectible [] cols = returnCollectibles();
        // Each collectible keeps its x and z scale; only the y scale is replaced with this item's
        // y scale.
        if (cols.Length > 0) {
            foreach (Collectible col in cols)
            {
                Vector3 temp = col.transform.localScale;
                temp.y = transform.localScale.y;
                col.gameObject.transform.localScale = temp;
            }
        }
    }


}
