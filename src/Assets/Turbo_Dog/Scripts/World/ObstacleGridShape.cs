/*
 * Base for shapes drawn into an ObstacleGrid: Awake calls the virtual init, subclasses supply
 * updateShape and render, and each render brackets its drawing between prepareCursorColor, which
 * sets the grid's write flags and colour, and clearCursorColor.
 */
using UnityEngine;

public class ObstacleGridShape : MonoBehaviour
{
    protected Transform mTransform;

    [Header("Where to Render")]
    public ObstacleGrid grid;

    [Tooltip("Optional - override basic color by applying these color planes to the grid")]
    public ObstacleGridColorPlane colorPlanes;

    [Header("Color to Render")]
    public ColorModel.Preset colorType = ColorModel.Preset.Blue;
    [Header("Will it be masked by other things?")]
    public bool readFromMask = false;
    [Header("Will it be used to mask other things?")]
    public bool writeToMask = false;
    [Header("Will it be rendered visibly?")]
    public bool writeToColor = true;
    [Header("Will it cause ball collisions?")]
    public bool collidable = true;
    [Header("Render order")]
    public int sortingOrder = 0;

    private void Awake()
    {
        init();
    }

    public virtual void init()
    {
        mTransform = transform;
    }

    public virtual void setGrid(ObstacleGrid newGrid)
    {
        grid = newGrid;
    }

    public virtual void updateShape()
    {
    }

    public virtual void render()
    {
    }

    /// <summary>
    /// Either the single preset or the colour planes are applied, not both; assigned planes take
    /// precedence over colorType.
    /// </summary>
    public virtual void prepareCursorColor()
    {
        grid.setWriteParams(writeToMask, readFromMask, writeToColor, collidable);

        if (colorPlanes == null)
        {
            grid.setCursorColor(colorType);
        }
        else
        {
            colorPlanes.applyToGrid(grid);
        }
    }

    /// <summary>
    /// Only colour planes are cleared; a plain cursor colour is left as set.
    /// </summary>
    public virtual void clearCursorColor()
    {
        if (colorPlanes != null)
        {
            grid.clearColorPlanes();
        }
    }
}
