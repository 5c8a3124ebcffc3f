/*
 * Rasterises a possibly rotated rectangle into grid rows. updateShape turns the four local corners
 * into grid space and builds four edges, each stored top end first, then sorts them so the first
 * two meet at the highest corner. render scans rows downward from there, spanning between two
 * active edges and swapping in the remaining edges as each active one ends. When edges[0] is
 * axis-aligned the rectangle goes through renderFlat instead, which fills one span per row between
 * two opposite corners.
 */
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class ObstacleGridShapeRect : ObstacleGridShape
{
    public Vector2 offset;
    public Vector2 size;
    private Vector2 cachedSize;
    private Vector2 cachedOffset;

    private Vector2[] corners;
    private Vector3[] worldCorners;

    /// <summary>
    /// One side of the rectangle, stored with start as its upper end so getX can interpolate by
    /// falling height.
    /// </summary>
    public class Edge
    {
        public Vector3 start;
        public Vector3 end;
        private Vector2 slope;

        private float dx;

        public void setup(Vector3 newStart, Vector3 newEnd)
        {
            // Higher y becomes start; on a horizontal edge the smaller x does, so the result never
            // depends on which corner was passed first.
            if (newStart.y > newEnd.y)
            {
                start = newStart;
                end = newEnd;
            }
            else if (newStart.y < newEnd.y)
            {
                start = newEnd;
                end = newStart;
            }
            else if (newStart.x <= newEnd.x)
            {
                start = newStart;
                end = newEnd;
            }
            else
            {
                start = newEnd;
                end = newStart;
            }

            slope = end - start;

            // dx is the x change per unit of y; a horizontal edge gets 0 instead of a division by
            // zero.
            if (Mathf.Approximately(slope.y, 0f))
            {
                dx = 0f;
            }
            else
            {
                dx = slope.x / slope.y;
            }
        }

        public bool isFlat()
        {
            return (Mathf.Approximately(start.x, end.x) ||
                    Mathf.Approximately(start.y, end.y));
        }

        /// <summary>
        /// Heights at or above start clamp to start.x, below end to end.x. E.g. start (0,2), end
        /// (1,0): slope (1,-2), dx -0.5, so getX(1) = 0 + (-0.5)(-1) = 0.5.
        /// </summary>
        public float getX(float atY)
        {
            float deltaY = atY - start.y;
            if (deltaY >= 0)
            {
                return start.x;
            }

            if (deltaY <= slope.y)
            {
                return end.x;
            }

            return start.x + dx * deltaY;
        }
    }

    private int[] edgeOrder;
    private List<Edge> edges;

    public override void init()
    {
        base.init();

        edges = new List<Edge>(4);
        for (int s = 0; s < 4; s++)
        {
            edges.Add(new Edge());
        }

        corners = new Vector2[4];
        worldCorners = new Vector3[4];

        // Forced so the corners are filled even when size and offset match the zero-initialised
        // caches.
        updateCorners(true);
    }

    private void updateCorners(bool forced)
    {
        if (!forced)
        {
            Vector2 sizeDiff = cachedSize - size;
            if (Mathf.Approximately((cachedOffset - offset).sqrMagnitude, 0f) &&
                Mathf.Approximately(sizeDiff.sqrMagnitude, 0f))
            {
                return;
            }
        }

        cachedSize = size;
        cachedOffset = offset;

        // Order is bottom-left, bottom-right, top-left, top-right; computeEdges pairs corners by
        // these indices.
        corners[0] = offset + 0.5f * new Vector2(-size.x, -size.y);
        corners[1] = offset + 0.5f * new Vector2(size.x, -size.y);
        corners[2] = offset + 0.5f * new Vector2(-size.x, size.y);
        corners[3] = offset + 0.5f * new Vector2(size.x, size.y);
    }

    public override void updateShape()
    {
        updateCorners(false);

        Matrix4x4 localToGrid = transform.localToWorldMatrix;

        int s;
        for (s = 0; s < 4; s++)
        {
            worldCorners[s] = mTransform.TransformPoint(corners[s]);
            worldCorners[s] = grid.inverseTransformPoint(worldCorners[s]);
        }

        computeEdges();
    }

    private void computeEdges()
    {
        // Bottom, left, right and top sides, in that order before sorting.
        edges[0].setup(worldCorners[0], worldCorners[1]);
        edges[1].setup(worldCorners[0], worldCorners[2]);
        edges[2].setup(worldCorners[1], worldCorners[3]);
        edges[3].setup(worldCorners[2], worldCorners[3]);

        edges.Sort(CompareEdges);
    }

    /// <summary>
    /// Higher start first, then smaller end.x, then higher end.y. For an unrotated rectangle this
    /// gives left side, top, right side, bottom: the three upper edges start at the same height,
    /// and top precedes right because its end is higher.
    /// </summary>
    public static int CompareEdges(Edge lhs, Edge rhs)
    {
        if (lhs.start.y > rhs.start.y)
        {
            return -1;
        }
        if (lhs.start.y < rhs.start.y)
        {
            return 1;
        }
        if (lhs.end.x > rhs.end.x)
        {
            return 1;
        }
        if (lhs.end.x < rhs.end.x)
        {
            return -1;
        }
        if (lhs.end.y > rhs.end.y)
        {
            return -1;
        }
        if (lhs.end.y < rhs.end.y)
        {
            return 1;
        }

        return 0;
    }

    public override void render()
    {
        prepareCursorColor();

        // In the unrotated case traced above, edges[0] is the vertical left side, so renderFlat
        // handles it.
        if (edges[0].isFlat())
        {
            renderFlat();
            clearCursorColor();
            return;
        }

        int leftEdgeIndex = 0;
        int rightEdgeIndex = 1;
        int nextEdgeIndex = 2;

        Vector2Int gridStart = grid.getGridPos(edges[0].start);
        int gridY = gridStart.y;
        Vector2 worldStart = grid.getWorldCoordinate(gridStart);
        bool pastPeak = false;

        // At most the grid's height in rows; each pass draws one row and moves one cell down.
        for (int s = 0; s < grid.height; s++)
        {
            float h1 = worldStart.y;
            float h2 = worldStart.y + grid.worldSize;

            renderEdges(edges[leftEdgeIndex], edges[rightEdgeIndex], h1, h2, gridY - s);

            // Once the scan is marked finished, one final row is drawn above before stopping.
            if (pastPeak)
            {
                break;
            }

            worldStart.y -= grid.worldSize;
            // When the scan drops below an active edge's lower end, the next unused edge (index 2,
            // then 3) replaces it; with none left the scan is marked finished.
            if (worldStart.y < edges[leftEdgeIndex].end.y)
            {
                if (nextEdgeIndex < 4)
                {
                    leftEdgeIndex = nextEdgeIndex++;
                }
                else
                {
                    pastPeak = true;
                }
            }

            if (worldStart.y < edges[rightEdgeIndex].end.y)
            {
                if (nextEdgeIndex < 4)
                {
                    rightEdgeIndex = nextEdgeIndex++;
                }
                else
                {
                    pastPeak = true;
                }
            }

            if (worldStart.y < edges[leftEdgeIndex].end.y &&
                worldStart.y < edges[rightEdgeIndex].end.y)
            {
                pastPeak = true;
            }

            // Keeps the lower index on the left; renderEdges takes min and max, so only which two
            // edges are paired matters.
            if (leftEdgeIndex > rightEdgeIndex)
            {
                int tIndex = leftEdgeIndex;
                leftEdgeIndex = rightEdgeIndex;
                rightEdgeIndex = tIndex;
            }

            // Stops without drawing another row once the scan is also below the left edge's end.
            if (pastPeak && h1 < edges[leftEdgeIndex].end.y)
            {
                break;
            }
        }

        clearCursorColor();
    }

    private bool checkEdgeCover(float h1, float h2, int gridY, bool checkGreater)
    {
        int h1Grid = Mathf.RoundToInt(h1 / grid.worldSize);
        int h2Grid = Mathf.RoundToInt(h2 / grid.worldSize);

        if (checkGreater)
        {
            if (h1Grid >= gridY || h2Grid >= gridY)
            {
                return true;
            }
        }

        if (!checkGreater)
        {
            // less
            if (h1Grid <= gridY || h2Grid <= gridY)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Taking the extremes of both edges at the row's two heights makes the span cover wherever a
    /// slanted edge crosses the row.
    /// </summary>
    private void renderEdges(Edge e1, Edge e2, float h1, float h2, int yIndex)
    {
        float e1x1 = e1.getX(h1);
        float e1x2 = e1.getX(h2);
        float e2x1 = e2.getX(h1);
        float e2x2 = e2.getX(h2);

        float minX = Mathf.Min(e1x1, Mathf.Min(e1x2, Mathf.Min(e2x1, e2x2)));
        float maxX = Mathf.Max(e1x1, Mathf.Max(e1x2, Mathf.Max(e2x1, e2x2)));

        grid.setGridSpan(minX, maxX, yIndex);
    }

    /// <summary>
    /// With the sort order traced above, edges[1].start is the top-left corner and edges[2]
    /// supplies the right x and bottom y, so every row between the two corner cells gets the full
    /// width.
    /// </summary>
    private void renderFlat()
    {
        Vector2 corner1 = new Vector2(edges[1].start.x, edges[1].start.y);
        Vector2 corner2 = new Vector2(edges[2].start.x, edges[2].end.y);

        Vector2Int cont1 = grid.getGridPos(corner1);
        Vector2Int cont2 = grid.getGridPos(corner2);

        int hSteps = cont1.y - cont2.y;
        float minX = Mathf.Min(corner1.x, corner2.x);
        float maxX = Mathf.Max(corner1.x, corner2.x);

        // render horizontal slab
        for (int s = 0; s <= hSteps; s++)
        {
            grid.setGridSpan(minX, maxX, cont2.y + s);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Matrix4x4 existingMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Colors.alpha(ColorModel.getColor(colorType), 0.5f);
        Gizmos.DrawCube(offset, new Vector3(size.x, size.y, 0f));
        Gizmos.matrix = existingMatrix;
    }

    private void OnDrawGizmos()
    {
        Matrix4x4 existingMatrix = Gizmos.matrix;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = ColorModel.getColor(colorType);
        Gizmos.DrawWireCube(offset, new Vector3(size.x, size.y, 0f));
        Gizmos.matrix = existingMatrix;
    }
}
