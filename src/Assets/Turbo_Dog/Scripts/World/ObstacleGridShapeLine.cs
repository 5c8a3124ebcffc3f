/*
 * Plots a straight run of grid points between two local points after carrying them through world
 * space into grid space; render relies on updateShape having stored the converted ends.
 */
using UnityEngine;

public class ObstacleGridShapeLine : ObstacleGridShape
{
    public Vector2 start;
    public Vector2 end;

    private Vector3[] worldCorners;

    public override void init()
    {
        base.init();

        worldCorners = new Vector3[2];
        worldCorners[0] = start;
        worldCorners[1] = end;
    }

    public override void updateShape()
    {
        Matrix4x4 localToGrid = transform.localToWorldMatrix;

        worldCorners[0] = mTransform.TransformPoint(start);
        worldCorners[1] = mTransform.TransformPoint(end);

        worldCorners[0] = grid.inverseTransformPoint(worldCorners[0]);
        worldCorners[1] = grid.inverseTransformPoint(worldCorners[1]);
    }

    public override void render()
    {
        prepareCursorColor();

        Vector2 pointStart = worldCorners[0];

        Vector3 diff = worldCorners[1] - worldCorners[0];
        Vector2 deltaSize = new Vector2(diff.x, diff.y);
        // Step count is the length in cells, rounded; e.g. length 1 with 0.25 cells gives 4 points
        // at 0, 0.25, 0.5 and 0.75 of the way. A line shorter than half a cell rounds to 0 steps
        // and plots nothing.
        Vector2 delta = deltaSize / grid.worldSize;

        int steps = Mathf.RoundToInt(delta.magnitude);
        deltaSize /= steps;

        for (int s = 0; s < steps; s++)
        {
            grid.setGridPoint(pointStart);
            pointStart += deltaSize;
        }

        clearCursorColor();
    }

    private void OnDrawGizmos()
    {
        Color c = ColorModel.getColor(colorType);
        Gizmos.color = c;

        Vector3 worldStart = transform.TransformPoint(start);
        Vector3 worldEnd = transform.TransformPoint(end);

        Gizmos.DrawLine(worldStart, worldEnd);
    }
}
