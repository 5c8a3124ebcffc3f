/*
 * Keeps a width-by-height grid of cells and draws it as one colored quad per cell on this object's
 * mesh. Each cell holds a mask bit, a display color preset and a collision color preset. Awake
 * collects the child ObstacleGridShape components, sorts them by sortingOrder and hands each this
 * grid. In each managed late update, while in range, the grid may first reset every cell to None.
 * Each active shape then updates and renders by writing cells through setGridPoint or setGridSpan,
 * and the display presets are copied into the mesh vertex colors. Writes follow state the caller
 * sets beforehand: cursorColor, up to two color planes and the write flags.
 */
using UnityEngine;
using Tether;

public class ObstacleGrid : MonoBehaviour, Tether.IRangeControl, IManagedLateUpdate
{
    /// <summary>
    /// Edge length of one cell in local units. Every conversion between cell indices and local
    /// positions multiplies or divides by it.
    /// </summary>
    public float worldSize = 1;

    public int width = 10;
    public int height = 10;
    /// <summary>
    /// Moves each quad's corners outward by this many cell units per axis, before scaling by
    /// worldSize. Negative values shrink the quads.
    /// </summary>
    public Vector2 vertexSpacing = Vector2.zero;
    public string sortingLayer = string.Empty;

    Transform mTransform;
    MeshFilter meshFilter;
    Mesh mMesh;
    MeshRenderer meshRenderer;
    /// <summary>
    /// Cell index of the local origin. It is added to floored local coordinates to turn them into
    /// column and row indices.
    /// </summary>
    Vector2Int halfOffset;
    /// <summary>
    /// Number of quads the cached vertex arrays were built for.
    /// </summary>
    int numQuads = 100;
    public int sortingOrder;

    Vector3[] verts;
    Vector3[] norms;
    Vector2[] uvs;
    Color[] colors;
    int[] tris;

    /// <summary>
    /// All three grids are row-major arrays of width*height, indexed by col + row*width. maskGrid
    /// marks cells last written with a non-None preset. colorGrid drives rendering. collisionGrid
    /// is what getCollisionColor reports.
    /// </summary>
    bool[] maskGrid;
    ColorModel.Preset[] colorGrid;
    ColorModel.Preset[] collisionGrid;
    /// <summary>
    /// Maps a preset's integer value to a vertex color: index 0 is fillColor and 1..8 come from
    /// ColorModel. It is rebuilt on every renderGrid.
    /// </summary>
    Color[] activeColors;

    public Color fillColor;
    [Header("Only set this if you want custom colors that don't align with the game colors")]
    public Color[] colorOverrides;
    ObstacleGridShape[] shapes;
    public bool clearGridEachFrame = true;
    bool inRange = true;

    ColorModel.Preset cursorColor;

    /// <summary>
    /// 0 writes cursorColor. 1 or 2 lets the side of each plane choose the preset, where the "a"
    /// preset means a signed distance of at least 0.
    /// </summary>
    int colorPlaneCount = 0;
    Plane colorPlane1;
    Plane colorPlane2;
    ColorModel.Preset colorPlaneColor1a;
    ColorModel.Preset colorPlaneColor1b;
    ColorModel.Preset colorPlaneColor2a;
    ColorModel.Preset colorPlaneColor2b;
    /// <summary>
    /// When readFromMask is set, only cells whose mask bit is true can change, and the mask itself
    /// is left untouched. The other three flags choose which layers a write touches.
    /// </summary>
    bool readFromMask = false;
    bool writeToMask = true;
    bool writeToColor = true;
    bool writeToCollide = true;

    /// <summary>
    /// Chooses how the local x ends of a span become column indices, and so which end columns get
    /// filled.
    /// </summary>
    public enum RoundStyle
    {
        Round,
        Floor,
        CeilFloor,
    }

    protected RoundStyle roundStyle = RoundStyle.Floor;
    
    void Awake()
    {
        mTransform = transform;

        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.sortingOrder = sortingOrder;
            if (sortingLayer != string.Empty)
            {
                meshRenderer.sortingLayerName = sortingLayer;
            }
        }

        // MeshFilter.mesh gives this renderer its own mesh instance, so the per-frame vertex color
        // edits do not reach a shared asset.
        mMesh = meshFilter.mesh;
        // Setting -1 makes generateMesh see a vertex count mismatch and allocate its arrays on the
        // first build.
        numQuads = -1;
        if (shapes == null || shapes.Length == 0)
        {
            // The true argument includes inactive children, so shapes enabled later are already
            // registered.
            shapes = GetComponentsInChildren<ObstacleGridShape>(true);
            if (shapes != null)
            {
                // Ascending sortingOrder. Shapes with a higher order render later and overwrite
                // cells written earlier in the same frame.
                System.Array.Sort(shapes, SortShapesbyOrder);

                for (int i = 0; i < shapes.Length; i++)
                {
                    shapes[i].setGrid(this);
                }
            }
        }

        // The integer division happens before rounding, so a width of 9 gives 4 and a width of 10
        // gives 5.
        halfOffset = new Vector2Int(
            Mathf.RoundToInt(width/2),
            Mathf.RoundToInt(height/2)
        );
    }

    static int SortShapesbyOrder(ObstacleGridShape a, ObstacleGridShape b)
    {
        if (a.sortingOrder > b.sortingOrder)
        {
            return 1;
        }
        if (a.sortingOrder < b.sortingOrder)
        {
            return -1;
        }
        return 0;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The cell arrays must exist before any rendering: renderShapes returns early while
        // colorGrid is null. The mesh build allocates the colors array that renderGrid fills.
        generateColorGrid();
        generateMesh();
    }

    /// <summary>
    /// Part of IRangeControl. Hiding the renderer and clearing inRange also stops the per-frame
    /// shape rendering in ManagedLateUpdate.
    /// </summary>
    public void setOutOfRange()
    {
        inRange = false;
        meshRenderer.enabled = false;
    }
    
    public void setInRange()
    {
        inRange = true;
        meshRenderer.enabled = true;
    }

    void OnEnable()
    {
        // Registration is paired with OnDisable, so a disabled grid gets no late updates.
        ManagedUpdateController.registerLateUpdate(this);
    }

    void OnDisable()
    {
        ManagedUpdateController.unregisterLateUpdate(this);
    }

    public void ManagedLateUpdate()
    {
        if (!inRange)
        {
            return;
        }

        // Color planes last only one frame. A shape that wants them must call setColorPlanes
        // during its own render.
        colorPlaneCount = 0;
        renderShapes();
    }

    void renderShapes()
    {
        if (colorGrid == null) { return; }
        
        // When this is false, cells keep last frame's values, so shapes paint cumulatively.
        if (clearGridEachFrame)
        {
            fillColors(ColorModel.Preset.None);
        }

        // Inactive shapes are skipped, but any cells they wrote in earlier frames remain unless
        // the grid is cleared.
        for (int i = 0; i < shapes.Length; i++)
        {
            if (shapes[i].isActiveAndEnabled)
            {
                shapes[i].updateShape();
                shapes[i].render();
            }
        }

        renderGrid();
    }

    void generateColorGrid()
    {
        maskGrid = new bool[width * height];
        colorGrid = new ColorModel.Preset[width * height];
        collisionGrid = new ColorModel.Preset[width * height];

        fillColors(ColorModel.Preset.None);

        // Nine slots cover the preset values 0..8 that renderGrid indexes with.
        activeColors = new Color[9];
    }

    void generateMesh()
    {
        if (mMesh == null)
        {
            meshFilter = GetComponent<MeshFilter>();
            mMesh = meshFilter.mesh;
        }

        int newNumQuads = width * height;
        // If the mesh already has the vertex count for the current numQuads, the rebuild is
        // skipped.
        int totalVerticies = numQuads * 4;
        if (mMesh.vertexCount == totalVerticies)
        {
            return;
        }
        if (verts == null || numQuads != newNumQuads)
        {
            numQuads = newNumQuads;
            verts = new Vector3[numQuads * 4];
            norms = new Vector3[numQuads * 4];
            uvs = new Vector2[numQuads * 4];
            colors = new Color[numQuads * 4];
            tris = new int[numQuads * 6];
        }

        Vector3 normalDir = Vector3.back;

        Vector2 uv00 = new Vector2(0f, 0f);
        Vector2 uv01 = new Vector2(0f, 1f);
        Vector2 uv10 = new Vector2(1f, 0f);
        Vector2 uv11 = new Vector2(1f, 1f);

        int halfHeight = height / 2;
        int halfWidth = width / 2;

        int t = 0;
        int v = 0;
        for (int row = 0; row < height; row++)
        {
            for (int col = 0; col < width; col++)
            {
                // Each corner is offset from the grid's center, so the grid is centered on the
                // transform. For example, with width 10, col 0 and spacing 0, x runs from -5 to -4
                // before scaling by worldSize. The corners are ordered v bottom-left, v+1
                // top-left, v+2 bottom-right, v+3 top-right.
                verts[v] = new Vector3(-vertexSpacing.x + col - halfWidth, -vertexSpacing.y + row - halfHeight, 0) * worldSize;
                verts[v+1] = new Vector3(-vertexSpacing.x + col - halfWidth, vertexSpacing.y + (row+1) - halfHeight, 0) * worldSize;
                verts[v+2] = new Vector3(vertexSpacing.x + (col + 1) - halfWidth, -vertexSpacing.y + row - halfHeight, 0) * worldSize;
                verts[v+3] = new Vector3(vertexSpacing.x + (col + 1) - halfWidth, vertexSpacing.y + (row+1) - halfHeight, 0) * worldSize;

                // Two triangles per cell, (v, v+1, v+2) and (v+1, v+3, v+2), cover the quad.
                tris[t] = v;
                tris[t+1] = v+1;
                tris[t+2] = v+2;
                tris[t+3] = v+1;
                tris[t+4] = v+3;
                tris[t+5] = v+2;

                colors[v] = fillColor;
                colors[v+1] = fillColor;
                colors[v+2] = fillColor;
                colors[v+3] = fillColor;

                norms[v] = normalDir;
                norms[v+1] = normalDir;
                norms[v+2] = normalDir;
                norms[v+3] = normalDir;

                uvs[v] = uv00;
                uvs[v+1] = uv01;
                uvs[v+2] = uv10;
                uvs[v+3] = uv11;

                v += 4;
                t += 6;
            }
        }
        // The mesh is cleared first so that vertex and triangle arrays of a different length can
        // be assigned without mismatching the old data.
        mMesh.Clear();
        mMesh.vertices = verts;
        mMesh.normals = norms;
        mMesh.colors = colors;
        mMesh.triangles = tris;
        mMesh.uv = uvs;
    }

    /// <summary>
    /// Resets every cell's mask bit to false and sets both the color and collision layers to the
    /// same preset.
    /// </summary>
    void fillColors(ColorModel.Preset newColor)
    {
        for (int row = 0; row < height; row++)
        {
            int rowOffset = row * width;
            for (int col = 0; col < width; col++)
            {
                maskGrid[col + rowOffset] = false;
                colorGrid[col + rowOffset] = newColor;
                collisionGrid[col + rowOffset] = newColor;
            }
        }
    }

    /// <summary>
    /// Runs every frame, so ColorModel color changes and inspector edits show up at once.
    /// </summary>
    void updateColors()
    {
        activeColors[0] = fillColor;

        for (int i = 1; i < 9; i++)
        {
            activeColors[i] = ColorModel.getColor((ColorModel.Preset)i, false);
        }

        if (colorOverrides != null)
        {
            int overrideOffset = colorOverrides.Length == 4 ? 1 : 0;
            for (int i = 0; i < colorOverrides.Length; i++)
            {
                activeColors[i + overrideOffset] = colorOverrides[i];
            }
        }
    }

    /// <summary>
    /// Cells are visited in the same row-major order generateMesh used, so each cell's four
    /// vertices are at c..c+3.
    /// </summary>
    void renderGrid()
    {
        updateColors();

        int c = 0;
        for (int row = 0; row < height; row++)
        {
            int rowOffset = row * width;
            for (int col = 0; col < width; col++)
            {
                // The preset's numeric value is used directly as the index into activeColors, so
                // rendered presets must be in 0..8.
                Color pointColor = activeColors[(int)colorGrid[col + rowOffset]];
                colors[c] = pointColor;
                colors[c+1] = pointColor;
                colors[c+2] = pointColor;
                colors[c+3] = pointColor;
                c += 4;
            }
        }

        mMesh.colors = colors;
    }

    /// <summary>
    /// Returns the world position of the cell's lower-left corner, without vertexSpacing. With
    /// width 10 and worldSize 1, cell (5,5) maps to local (0,0).
    /// </summary>
    public Vector3 getWorldPos(Vector2Int gridPos)
    {
       Vector2 localPos =  new Vector2(gridPos.x - halfOffset.x, gridPos.y - halfOffset.y)  * worldSize;
       return mTransform.TransformPoint(localPos);
    }

    /// <summary>
    /// Same mapping as getWorldPos, but the result stays in the grid's local space.
    /// </summary>
    public Vector3 getWorldCoordinate(Vector2Int gridPos)
    {
       return new Vector2(gridPos.x - halfOffset.x, gridPos.y - halfOffset.y)  * worldSize;
    }

    /// <summary>
    /// Inverse of getWorldCoordinate, using floor. With worldSize 1 and halfOffset.x 5, a local x
    /// of -0.5 floors to -1 and gives column 4. The result may lie outside the grid.
    /// </summary>
    public Vector2Int getGridPos(Vector2 localPos)
    {
        return new Vector2Int(
            Mathf.FloorToInt(localPos.x / worldSize) + halfOffset.x,
            Mathf.FloorToInt(localPos.y / worldSize) + halfOffset.y
        );
    }

    /// <summary>
    /// cursorColor, the write flags and the planes all stay in effect until changed. Only the
    /// planes are reset each frame.
    /// </summary>
    public void setCursorColor(ColorModel.Preset newColorType)
    {
        cursorColor = newColorType;
    }

    public void clearColorPlanes()
    {
        colorPlaneCount = 0;
    }

    public void setWriteParams(bool writeMask, bool readMask, bool setColor, bool setCollide)
    {
        readFromMask = readMask;
        writeToMask = writeMask;
        writeToColor = setColor;
        writeToCollide = setCollide;
    }

    /// <summary>
    /// The "a" preset applies where the signed distance to the plane is 0 or more, and the "b"
    /// preset where it is negative.
    /// </summary>
    public void setColorPlanes(Plane plane1, ColorModel.Preset preset1a, ColorModel.Preset preset1b)
    {
        colorPlaneCount = 1;
        colorPlane1 = plane1;
        colorPlaneColor1a = preset1a;
        colorPlaneColor1b = preset1b;
    }

    public void setColorPlanes(Plane plane1, ColorModel.Preset preset1a, ColorModel.Preset preset1b, Plane plane2, ColorModel.Preset preset2a, ColorModel.Preset preset2b)
    {
        colorPlaneCount = 2;
        colorPlane1 = plane1;
        colorPlane2 = plane2;
        colorPlaneColor1a = preset1a;
        colorPlaneColor1b = preset1b;
        colorPlaneColor2a = preset2a;
        colorPlaneColor2b = preset2b;
    }

    /// <summary>
    /// pos is in local units. Cells outside the grid are ignored.
    /// </summary>
    void setGridPointSingleColor(Vector2 pos)
    {
        int col = Mathf.FloorToInt(pos.x / worldSize) + halfOffset.x;
        int row = Mathf.FloorToInt(pos.y / worldSize) + halfOffset.y;

        if (col < 0 || col >= width || row < 0 || row >= height)
        {
            return;
        }

        assignGridColor(col, row, cursorColor);
    }

    /// <summary>
    /// With two planes, the side of plane1 chooses the pair (1a/1b on the non-negative side, 2a/2b
    /// otherwise), and the side of plane2 then chooses a or b within that pair.
    /// </summary>
    public void setGridPoint(int col, int row)
    {
        if (col < 0 || col >= width || row < 0 || row >= height)
        {
            return;
        }
        // Each cell is classified by its lower-left corner's world position, so a plane crossing a
        // cell's interior colors the whole cell by that corner.
        Vector3 pos = getWorldPos(new Vector2Int(col, row));
        if (colorPlaneCount <= 0)
        {
          assignGridColor(col, row, cursorColor);  
          return;
        }
        float d1 = colorPlane1.GetDistanceToPoint(pos);
        if (colorPlaneCount == 1)
        {
            if (d1 >= 0)
            {
                assignGridColor(col, row, colorPlaneColor1a);
            }
            else
            {
                assignGridColor(col, row, colorPlaneColor1b);   
            }
        }
        else
        {
            float d2 = colorPlane2.GetDistanceToPoint(pos);
            if (d1 >= 0)
            {
                if (d2 >= 0)
                {
                    assignGridColor(col, row, colorPlaneColor1a);
                }
                else
                {
                    assignGridColor(col, row, colorPlaneColor1b);
                }
            }
            else
            {
                if (d2 >= 0)
                {
                    assignGridColor(col, row, colorPlaneColor2a);
                }
                else
                {
                    assignGridColor(col, row, colorPlaneColor2b);
                }
            }
        }
    }

    /// <summary>
    /// Takes a position in local units, floors it to a cell, then applies the same plane rules as
    /// the column/row overload.
    /// </summary>
    public void setGridPoint(Vector2 pos)
    {
        // single color writing
        if (colorPlaneCount <= 0)
        {
            setGridPointSingleColor(pos);
            return;
        }

        int col = Mathf.FloorToInt(pos.x / worldSize) + halfOffset.x;
        int row = Mathf.FloorToInt(pos.y / worldSize) + halfOffset.y;

        if (col < 0 || col >= width || row < 0 || row >= height)
        {
            return;
        }

        Vector3 worldPos = getWorldPos(new Vector2Int(col, row));
        
        float d1 = colorPlane1.GetDistanceToPoint(worldPos);
        if (colorPlaneCount == 1)
        {
            if (d1 >= 0)
            {
                assignGridColor(col, row, colorPlaneColor1a);
            }
            else
            {
                assignGridColor(col, row, colorPlaneColor1b);   
            }
        }
        else
        {
            float d2 = colorPlane2.GetDistanceToPoint(worldPos);
            if (d1 >= 0)
            {
                if (d2 >= 0)
                {
                    assignGridColor(col, row, colorPlaneColor1a);
                }
                else
                {
                    assignGridColor(col, row, colorPlaneColor1b);
                }
            }
            else
            {
                if (d2 >= 0)
                {
                    assignGridColor(col, row, colorPlaneColor2a);
                }
                else
                {
                    assignGridColor(col, row, colorPlaneColor2b);
                }
            }
        }
    }

    /// <summary>
    /// Writing None with writeToMask clears the mask bit, so later masked writes skip that cell.
    /// </summary>
    void assignGridColor(int col, int row, ColorModel.Preset color)
    {
        int index = col + row*width;
        if (readFromMask && !maskGrid[index])
        {
            return;
        }
        if (writeToMask)
        {
            maskGrid[index] = (color != ColorModel.Preset.None);
        }
        if (writeToColor)
        {
            colorGrid[index] = color;
        }
        if (writeToCollide)
        {
            collisionGrid[index] = color;
        }
    }

    /// <summary>
    /// y is already a row index, while xMin and xMax are local x values. The Floor style adds 1 to
    /// the range so both end cells are filled. For example, with worldSize 1 and halfOffset.x 5,
    /// the span 0.2..2.7 covers columns 5..7, which is 3 cells. Round and CeilFloor leave out the
    /// posMax column.
    /// </summary>
    void setGridSpanSingleColor(float xMin, float xMax, int y)
    {
        Vector2Int posMin;
        Vector2Int posMax;
        int rangeOffset = 0;
        switch (roundStyle)
        {
            case RoundStyle.Round:
                posMin = new Vector2Int(Mathf.RoundToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.RoundToInt(xMax / worldSize) + halfOffset.x, y);
                rangeOffset = 0;
            break;
            case RoundStyle.CeilFloor:
                posMin = new Vector2Int(Mathf.CeilToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.FloorToInt(xMax / worldSize) + halfOffset.x, y);
            break;
            default:
                posMin = new Vector2Int(Mathf.FloorToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.FloorToInt(xMax / worldSize) + halfOffset.x, y);
                rangeOffset = 1;
            break;
        }

        // A span lying wholly outside the grid is dropped. A span that is only partly outside is
        // clamped to columns 0..width-1.
        if (posMin.y < 0 || posMax.y >= height || posMax.x < 0 || posMin.x >= width)
        {
            return;
        }

        posMin.x = Mathf.Max(0, posMin.x);
        posMax.x = Mathf.Min(posMax.x, width-1);

        int range = rangeOffset + (posMax.x - posMin.x);

        int index = posMin.x + (posMin.y * width);
        // Flag combinations are tested in order and the first match wins. For example, mask plus
        // color without collide takes the color-only branch. With readFromMask, only the listed
        // combinations write anything.
        if (readFromMask)
        {
            if (writeToCollide && writeToColor)
            {
                for (int i = 0; i < range; i++)
                {
                    int c = index + i;
                    if (maskGrid[c])
                    {
                        colorGrid[c] = cursorColor;
                        collisionGrid[c] = cursorColor;
                    }
                }
            }
            else if (writeToColor)
            {
                for (int i = 0; i < range; i++)
                {
                    int c = index + i;
                    if (maskGrid[c])
                    {
                        colorGrid[c] = cursorColor;
                    }
                } 
            }
        }
        else
        {
            if (writeToMask && writeToCollide && writeToColor)
            {
                bool maskVal = (cursorColor != ColorModel.Preset.None);
                for (int i = 0; i < range; i++)
                {
                    int c = index + i;
                    maskGrid[c] = maskVal;
                    colorGrid[c] = cursorColor;
                    collisionGrid[c] = cursorColor;
                }
            }
            else if (writeToCollide && writeToColor)
            {
                for (int i = 0; i < range; i++)
                {
                    int c = index + i;
                    colorGrid[c] = cursorColor;
                    collisionGrid[c] = cursorColor;
                }
            }
            else if (writeToColor)
            {
                for (int i = 0; i < range; i++)
                {
                    colorGrid[index + i] = cursorColor;
                }
            }
            else if (writeToMask)
            {
                bool maskVal = (cursorColor != ColorModel.Preset.None); 
                for (int i = 0; i < range; i++)
                {
                    maskGrid[index + i] = maskVal;
                }
            }
        }
    }
    
    /// <summary>
    /// The span's two end cells are tested against the planes. A span lying entirely on one side of
    /// a plane gets one preset, and a span that crosses a plane is split at the crossing.
    /// </summary>
    public void setGridSpan(float xMin, float xMax, int y)
    {
        // single color writing
        if (colorPlaneCount <= 0)
        {
            setGridSpanSingleColor(xMin, xMax, y);
            return;
        }
        
        Vector2Int posMin;
        Vector2Int posMax;
        switch (roundStyle)
        {
            case RoundStyle.Round:
                posMin = new Vector2Int(Mathf.RoundToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.RoundToInt(xMax / worldSize) + halfOffset.x, y);
            break;
            case RoundStyle.CeilFloor:
                posMin = new Vector2Int(Mathf.CeilToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.FloorToInt(xMax / worldSize) + halfOffset.x, y);
            break;
            default:
                posMin = new Vector2Int(Mathf.FloorToInt(xMin / worldSize) + halfOffset.x, y);
                posMax = new Vector2Int(Mathf.FloorToInt(xMax / worldSize) + halfOffset.x, y);
            break;
        }

        // Same drop-or-clamp rule as the single-color path. Here the clamped end cells themselves
        // are written, because setColoredSpan is inclusive.
        if (posMin.y < 0 || posMax.y >= height || posMax.x < 0 || posMin.x >= width)
        {
            return;
        }
        posMin.x = Mathf.Max(0, posMin.x);
        posMax.x = Mathf.Min(posMax.x, width-1);

        Vector3 worldPosMin = getWorldPos(posMin);
        Vector3 worldPosMax = getWorldPos(posMax);

        if (colorPlaneCount == 1)
        {
            float d1a = colorPlane1.GetDistanceToPoint(worldPosMin);
            float d1b = colorPlane1.GetDistanceToPoint(worldPosMax);
            // Both end distances of 0 or more count as the positive side, so a span lying on the
            // plane gets 1a.
            if (d1a >= 0 && d1b >= 0)
            {
                setColoredSpan(posMin, posMax, colorPlaneColor1a);
            }
            else if (d1a <= 0 && d1b <= 0)
            {
                setColoredSpan(posMin, posMax, colorPlaneColor1b);
            }
            else
            {
                // The crossing is found by linear interpolation of the signed distances. For d1a =
                // 2 and d1b = -6, t = 0.25, so posMin.x 4 and posMax.x 12 give column 6. The
                // crossing column is written twice and the second call wins.
                float t = d1a/(d1a - d1b);
                int col_t = (int)Mathf.Lerp(posMin.x, posMax.x, t);
                Vector2Int crossPoint = new Vector2Int(col_t, y);
                if (d1a >= 0)
                {
                    setColoredSpan(posMin, crossPoint, colorPlaneColor1a);
                    setColoredSpan(crossPoint, posMax, colorPlaneColor1b);
                }
                else
                {
                    setColoredSpan(posMin, crossPoint, colorPlaneColor1b);
                    setColoredSpan(crossPoint, posMax, colorPlaneColor1a);
                }
            }
        }
        else if (colorPlaneCount == 2)
        {
            float d1a = colorPlane1.GetDistanceToPoint(worldPosMin);
            float d1b = colorPlane1.GetDistanceToPoint(worldPosMax);
            float d2a = colorPlane2.GetDistanceToPoint(worldPosMin);
            float d2b = colorPlane2.GetDistanceToPoint(worldPosMax);
            if (d1a >= 0 && d1b >= 0)
            {
                if (d2a >= 0 && d2b >= 0)
                {
                    setColoredSpan(posMin, posMax, colorPlaneColor1a);
                }
                else if (d2a <= 0 && d2b <= 0)
                {
                    setColoredSpan(posMin, posMax, colorPlaneColor1b);
                }
                else
                {
                    float t = d2a/(d2a - d2b);
                    int col_t = (int)Mathf.Lerp(posMin.x, posMax.x, t);
                    Vector2Int crossPoint = new Vector2Int(col_t, y);
                    if (d2a >= 0)
                    {
                        setColoredSpan(posMin, crossPoint, colorPlaneColor1a);
                        setColoredSpan(crossPoint, posMax, colorPlaneColor1b);
                    }
                    else
                    {
                        setColoredSpan(posMin, crossPoint, colorPlaneColor1b);
                        setColoredSpan(crossPoint, posMax, colorPlaneColor1a);
                    }
                }
            }
            else if (d1a <= 0 && d1b <= 0)
            {
                if (d2a >= 0 && d2b >= 0)
                {
                    setColoredSpan(posMin, posMax, colorPlaneColor2a);
                }
                else if (d2a <= 0 && d2b <= 0)
                {
                    setColoredSpan(posMin, posMax, colorPlaneColor2b);
                }
                else
                {
                    float t = d2a/(d2a - d2b);
                    int col_t = (int)Mathf.Lerp(posMin.x, posMax.x, t);
                    Vector2Int crossPoint = new Vector2Int(col_t, y);
                    if (d2a >= 0)
                    {
                        setColoredSpan(posMin, crossPoint, colorPlaneColor2a);
                        setColoredSpan(crossPoint, posMax, colorPlaneColor2b);
                    }
                    else
                    {
                        setColoredSpan(posMin, crossPoint, colorPlaneColor2b);
                        setColoredSpan(crossPoint, posMax, colorPlaneColor2a);
                    }
                }
            }
            else
            {
                // Here plane1 separates the ends and plane2 does not, so the two segments take the
                // "a" or "b" presets given by plane2's side. The presets switch between pair 1 and
                // pair 2 at plane1's crossing.
                float tA = d1a/(d1a - d1b);
                int col_tA = (int)Mathf.Lerp(posMin.x, posMax.x, tA);
                Vector2Int crossPointA = new Vector2Int(col_tA, y);
                if (d2a >= 0 && d2b >= 0)
                {
                    if (d1a >= 0)
                    {
                        setColoredSpan(posMin, crossPointA, colorPlaneColor1a);
                        setColoredSpan(crossPointA, posMax, colorPlaneColor2a);
                    }
                    else
                    {
                        setColoredSpan(posMin, crossPointA, colorPlaneColor2a);
                        setColoredSpan(crossPointA, posMax, colorPlaneColor1a);
                    }
                }
                else if (d2a <= 0 && d2b <= 0)
                {
                    if (d1a >= 0)
                    {
                        setColoredSpan(posMin, crossPointA, colorPlaneColor1b);
                        setColoredSpan(crossPointA, posMax, colorPlaneColor2b);
                    }
                    else
                    {
                        setColoredSpan(posMin, crossPointA, colorPlaneColor2b);
                        setColoredSpan(crossPointA, posMax, colorPlaneColor1b);
                    }
                }
                else
                {
                    // Both planes cross the span. The crossings are ordered so crossPointA is the
                    // left one, which gives three segments: left, middle and right.
                    float tB = d2a/(d2a - d2b);
                    int col_tB = (int)Mathf.Lerp(posMin.x, posMax.x, tB);
                    Vector2Int crossPointB = new Vector2Int(col_tB, y);
                    if (tA > tB)
                    {
                        Vector2Int swap = crossPointA;
                        crossPointA = crossPointB;
                        crossPointB = swap;
                    }
                    ColorModel.Preset presetA, presetB, presetC;
                    // The left segment takes the preset for posMin's sides and the right segment
                    // the preset for the opposite sides. The middle depends on which plane is
                    // crossed first. For example, starting on both positive sides with tA < tB,
                    // plane1 flips first, giving d1 < 0 and d2 >= 0, which is preset 2a.
                    if (d1a >= 0)
                    {
                        if(d2a >= 0)
                        {
                            presetA = colorPlaneColor1a;
                            presetC = colorPlaneColor2b;
                            presetB = (tA > tB) ? colorPlaneColor1b : colorPlaneColor2a;
                        }
                        else
                        {
                            presetA = colorPlaneColor1b;
                            presetC = colorPlaneColor2a;
                            presetB = (tA > tB) ? colorPlaneColor1a : colorPlaneColor2b;
                        }
                    }
                    else
                    {
                        if(d2a >= 0)
                        {
                            presetA = colorPlaneColor2a;
                            presetC = colorPlaneColor1b;
                            presetB = (tA < tB) ? colorPlaneColor1a : colorPlaneColor2b;
                        }
                        else
                        {
                            presetA = colorPlaneColor2b;
                            presetC = colorPlaneColor1a;
                            presetB = (tA < tB) ? colorPlaneColor1b : colorPlaneColor2a;
                        }
                    }

                    setColoredSpan(posMin, crossPointA, presetA);
                    // The middle segment is skipped when both crossings fall in the same column.
                    if(crossPointA.x != crossPointB.x)
                    {
                        setColoredSpan(crossPointA, crossPointB, presetB);  
                    }
                    setColoredSpan(crossPointB, posMax, presetC);
                }
            }
        }
        else
        {
            Debug.LogFormat("ERROR - trying to render sliced sprite with no planes???");
        }
    }

    /// <summary>
    /// Writes columns posMin.x through posMax.x inclusive on row posMin.y, with no bounds check.
    /// Callers have already clamped the columns. The flag branches match setGridSpanSingleColor.
    /// </summary>
    void setColoredSpan(Vector2Int posMin, Vector2Int posMax, ColorModel.Preset newColor)
    {
        int range = (posMax.x - posMin.x);
        int index = posMin.x + (posMin.y * width);

        if (readFromMask)
        {
            if (writeToCollide && writeToColor)
            {
                for (int i = 0; i <= range; i++)
                {
                    int c = index + i;
                    if (maskGrid[c])
                    {
                        colorGrid[index + i] = newColor;
                        collisionGrid[index + i] = newColor;
                    }
                }
            }
            else if (writeToColor)
            {
                for (int i = 0; i <= range; i++)
                {
                    int c = index + i;
                    if (maskGrid[c])
                    {
                        colorGrid[c] = newColor;
                    }
                } 
            }
        }
        else
        {
            if (writeToMask && writeToCollide && writeToColor)
            {
                bool maskVal = (newColor != ColorModel.Preset.None);
                for (int i = 0; i <= range; i++)
                {
                    int c = index + i;
                    maskGrid[c] = maskVal;
                    colorGrid[c] = newColor;
                    collisionGrid[c] = newColor;
                }
            }
            else if (writeToCollide && writeToColor)
            {
                for (int i = 0; i <= range; i++)
                {
                    int c = index + i;
                    colorGrid[c] = newColor;
                    collisionGrid[c] = newColor;
                }
            }
            else if (writeToColor)
            {
                for (int i = 0; i <= range; i++)
                {
                    colorGrid[index + i] = newColor;
                }
            }
            else if (writeToMask)
            {
                bool maskVal = (newColor != ColorModel.Preset.None); 
                for (int i = 0; i <= range; i++)
                {
                    maskGrid[index + i] = maskVal;
                }
            }
        }
    }

    /// <summary>
    /// Cells outside the grid report None, which callers treat as empty.
    /// </summary>
    public ColorModel.Preset getCollisionColor(Vector2Int atPos)
    {
        if (atPos.x < 0 || atPos.x >= width || atPos.y < 0 || atPos.y >= height)
        {
            return ColorModel.Preset.None;
        }
        int index = (atPos.x + (atPos.y * width));
        return collisionGrid[index];
    }

    public Vector3 inverseTransformVector(Vector3 vec)
    {
        return mTransform.InverseTransformVector(vec);
    }
    public Vector3 inverseTransformPoint(Vector3 pt)
    {
        return mTransform.InverseTransformPoint(pt);
    }

    void OnDrawGizmosSelected()
    {
        // Shows the grid's footprint centered on the transform position: a filled box when
        // selected and a wire outline otherwise.
        Gizmos.color = Colors.gray(0.1f, 0.3f);
        Gizmos.DrawCube(transform.position, new Vector2(width * worldSize, height * worldSize));
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Colors.gray(0.1f, 1);
        Gizmos.DrawWireCube(transform.position, new Vector2(width * worldSize, height * worldSize));
    }
}
