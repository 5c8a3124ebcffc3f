/*
 * Stamps the grid cell under the object's centre, or with doubleStuffed four points half a cell
 * away along two axes, covering about a 2×2 block of cells.
 */
using UnityEngine;

public class ObstacleGridShapeDot : ObstacleGridShape
{
    private Vector3 localPos;

    public bool doubleStuffed;
    public bool useWorldSpace;

    public override void updateShape()
    {
        localPos = grid.inverseTransformPoint(mTransform.position);
    }

    public override void render()
    {
        prepareCursorColor();

        if (doubleStuffed)
        {
            float halfSize = grid.worldSize * 0.5f;

            // With useWorldSpace the offsets follow the grid's own x and y axes; otherwise this
            // object's right and up, brought into grid space and normalised so only their
            // direction counts.
            Vector3 sideOnRight;
            Vector3 sideOnUp;
            if (useWorldSpace)
            {
                sideOnRight = halfSize * Vector3.right;
                sideOnUp = halfSize * Vector3.up;
            }
            else
            {
                sideOnRight = halfSize * grid.inverseTransformVector(mTransform.right).normalized;
                sideOnUp = halfSize * grid.inverseTransformVector(mTransform.up).normalized;
            }

            grid.setGridPoint(localPos + sideOnRight + sideOnUp);
            grid.setGridPoint(localPos - sideOnRight + sideOnUp);
            grid.setGridPoint(localPos + sideOnRight - sideOnUp);
            grid.setGridPoint(localPos - sideOnRight - sideOnUp);
        }
        else
        {
            grid.setGridPoint(localPos);
        }

        clearCursorColor();
    }

    private void OnDrawGizmos()
    {
        Color c = ColorModel.getColor(colorType);
        Gizmos.color = c;

        // 0.2 is used when no grid is assigned; doubling matches the wider doubleStuffed coverage.
        float worldRadius = 0.2f;
        if (grid != null)
        {
            worldRadius = grid.worldSize * 0.5f;
        }

        if (doubleStuffed)
        {
            worldRadius *= 2f;
        }

        Gizmos.DrawWireSphere(transform.position, worldRadius);
    }
}
