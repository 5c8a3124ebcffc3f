/*
 * Fills a circle, or a ring when stroke is set, into the grid row by row. updateShape stores the
 * centre in grid-local space. render walks rows from the centre up to the top and then down,
 * setting one span per row (two for a ring) whose half-width comes from lookup tables of chord
 * widths. cacheSizes builds those tables from the scaled radius and the grid's cell size; setGrid
 * builds them, and render rebuilds them when either changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class ObstacleGridShapeCircle : ObstacleGridShape
{
    public float radius = 1f;
    public float stroke = 0f;

    private Vector3 localPos;

    private int cachedSteps = 0;
    private float cachedRadius;
    private float cachedStroke;
    private float cachedHeight;
    private List<float> cachedWidth;
    private List<float> cachedWidthStepped;
    private List<float> cachedStrokeStepped;

    public override void setGrid(ObstacleGrid newGrid)
    {
        base.setGrid(newGrid);

        cacheSizes();
    }

    private void cacheSizes()
    {
        if (mTransform == null)
        {
            mTransform = transform;
        }

        // Only the x scale is used, so non-uniform scaling does not stretch the circle.
        cachedRadius = radius * mTransform.lossyScale.x;
        cachedStroke = stroke * mTransform.lossyScale.x;
        cachedHeight = grid.worldSize;
        // E.g. radius 1 at scale 1 with 0.25 cells gives 4 steps, so 4 coarse and 40 fine entries.
        cachedSteps = Mathf.CeilToInt(cachedRadius / cachedHeight);

        if (cachedWidth == null)
        {
            cachedWidth = new List<float>(cachedSteps);
            cachedWidthStepped = new List<float>(cachedSteps * 10);
            cachedStrokeStepped = new List<float>(cachedSteps * 10);
            for (int s = 0; s < cachedSteps; s++)
            {
                cachedWidth.Add(0f);
                for (int n = 0; n < 10; n++)
                {
                    cachedWidthStepped.Add(0f);
                    cachedStrokeStepped.Add(0f);
                }
            }
        }
        else
        {
            cachedWidth.Clear();
            cachedWidthStepped.Clear();
            cachedStrokeStepped.Clear();
            for (int s = 0; s < cachedSteps; s++)
            {
                cachedWidth.Add(0f);
                for (int n = 0; n < 10; n++)
                {
                    cachedWidthStepped.Add(0f);
                    cachedStrokeStepped.Add(0f);
                }
            }
        }

        float innerR = cachedRadius - cachedStroke;

        float percent = 0f;
        float halfStep = 1f / cachedSteps;
        float subStep = halfStep * 0.1f;

        // Fine entry i holds the half-chord at relative height i/(10*steps), since sin(acos(y)) is
        // a unit circle's half-width at height y; the stroke table uses the same heights scaled by
        // the inner radius.
        for (int s = 0; s < cachedSteps; s++)
        {
            float theta = Mathf.Acos(percent);
            cachedWidth[s] = Mathf.Sin(theta) * cachedRadius;

            int subIndex = s * 10;
            float subPercent = percent;
            for (int n = 0; n < 10; n++)
            {
                float subTheta = Mathf.Acos(subPercent);
                cachedWidthStepped[subIndex + n] = Mathf.Sin(subTheta) * cachedRadius;
                cachedStrokeStepped[subIndex + n] = Mathf.Sin(subTheta) * innerR;
                subPercent += subStep;
            }

            percent += halfStep;
        }
    }

    /// <summary>
    /// Maps |yOffset| to the nearest fine entry; e.g. radius 1, 40 entries and yOffset 0.5 give
    /// index round(0.5*39) = 20, holding sin(acos(0.5)) ≈ 0.866. Offsets beyond the radius give
    /// zero width.
    /// </summary>
    private float getWidth(float yOffset)
    {
        float relativeY = Mathf.Abs(yOffset) / cachedRadius;
        if (relativeY > 1f)
        {
            return 0f;
        }

        int subStep = Mathf.RoundToInt(relativeY * (cachedWidthStepped.Count - 1));
        return cachedWidthStepped[subStep];
    }

    /// <summary>
    /// Same lookup for the inner circle, so the offset is divided by the inner radius before
    /// indexing the stroke table.
    /// </summary>
    private float getStrokeWidth(float yOffset)
    {
        float relativeY = Mathf.Abs(yOffset) / (cachedRadius - cachedStroke);
        if (relativeY > 1f)
        {
            return 0f;
        }

        int subStep = Mathf.RoundToInt(relativeY * (cachedStrokeStepped.Count - 1));
        return cachedStrokeStepped[subStep];
    }

    public override void updateShape()
    {
        localPos = grid.inverseTransformPoint(mTransform.position);
    }

    public override void render()
    {
        prepareCursorColor();

        float radiusX = radius * mTransform.lossyScale.x;
        float strokeX = stroke * mTransform.lossyScale.x;

        // A circle no wider than one cell becomes a single point and never touches the tables.
        if (radiusX <= grid.worldSize)
        {
            grid.setGridPoint(localPos);

            clearCursorColor();

            return;
        }

        // Tables are rebuilt only when the cell size, scaled radius or scaled stroke differs from
        // what they were built for.
        if (!Mathf.Approximately(grid.worldSize, cachedHeight) ||
            !Mathf.Approximately(radiusX, cachedRadius) ||
            !Mathf.Approximately(strokeX, cachedStroke))
        {
            cacheSizes();
        }

        float innerRadius = cachedRadius - cachedStroke;

        Vector2 pos = localPos;
        Vector2 pos1 = pos;
        pos1.y += radiusX;
        Vector2 pos2 = pos;
        pos2.y -= radiusX;

        // Rows are found from the cells holding the centre and the top and bottom points of the
        // circle.
        Vector2Int gridPos = grid.getGridPos(pos);
        Vector2Int gridPos1 = grid.getGridPos(pos1);
        Vector2Int gridPos2 = grid.getGridPos(pos2);

        Vector2 worldStart = grid.getWorldCoordinate(gridPos);
        int positiveCount = (gridPos1.y - gridPos.y) + 1;
        // Offset of the centre cell's world coordinate from the true centre; each row's height
        // relative to the centre adds one cell to it per row.
        float startPosY = worldStart.y - localPos.y;
        float mStepsDone = 0f;

        for (int p = 0; p < positiveCount; p++)
        {
            float cy = mStepsDone + startPosY;
            float w = getWidth(cy);

            // A full span is used when there is no stroke, when the stroke exceeds the radius, or
            // when the row lies above the inner circle; otherwise the inner chord is cut out,
            // leaving a left and a right span.
            if (strokeX <= 0f || strokeX > radiusX || cy > innerRadius)
            {
                grid.setGridSpan(pos.x - w, pos.x + w, gridPos.y + p);
            }
            else
            {
                float w2 = getStrokeWidth(cy);
                grid.setGridSpan(pos.x - w, pos.x - w2, gridPos.y + p);
                grid.setGridSpan(pos.x + w2, pos.x + w, gridPos.y + p);
            }

            mStepsDone += grid.worldSize;
        }

        positiveCount = (gridPos.y - gridPos2.y) + 1;
        mStepsDone = 0f;

        // Starts at 1 so the centre row, already set by the upward loop, is not set again.
        for (int n = 1; n < positiveCount; n++)
        {
            float cy = Mathf.Abs(mStepsDone + startPosY);
            float w = getWidth(cy);

            if (strokeX <= 0f || strokeX > radiusX || cy > innerRadius)
            {
                grid.setGridSpan(pos.x - w, pos.x + w, gridPos.y - n);
            }
            else
            {
                float w2 = getStrokeWidth(cy);
                grid.setGridSpan(pos.x - w, pos.x - w2, gridPos.y - n);
                grid.setGridSpan(pos.x + w2, pos.x + w, gridPos.y - n);
            }

            mStepsDone -= grid.worldSize;
        }

        clearCursorColor();
    }

    private void OnDrawGizmosSelected()
    {
        Color c = ColorModel.getColor(colorType);
        Gizmos.color = Colors.alpha(c, 0.5f);
        float worldRadius = radius * transform.lossyScale.x;
        Gizmos.DrawSphere(transform.position, worldRadius);
    }

    private void OnDrawGizmos()
    {
        Color c = ColorModel.getColor(colorType);
        Gizmos.color = c;

        float worldRadius = radius * transform.lossyScale.x;
        Gizmos.DrawWireSphere(transform.position, worldRadius);
    }
}
