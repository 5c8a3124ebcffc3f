/*
 * Adds a trigger box the size of the grid footprint and tests ColorBall contacts against the
 * grid's collision layer. On each physics step a ball stays inside, it checks four points at the
 * ball's radius to its left, right, bottom and top. Each point is converted to a grid cell. Any
 * cell holding a non-None color different from the ball's colorType reports a hit to the game
 * controller, so one step can report up to four hits.
 */
using UnityEngine;

public class ObstacleGridCollider: MonoBehaviour, Tether.IRangeControl
{
    public ObstacleGrid grid;
    public BoxCollider2D boxCollider;
    IGameControllerDelegate gameDelegate;
    
    Tether.LevelItem itemParent;
    bool inRange = true;

    void Awake()
    {
        if (grid == null)
        {
            grid = GetComponent<ObstacleGrid>();
        }
        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider2D>();
        }
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider2D>();
        }

        // The zero offset matches the grid, which is centered on its transform.
        boxCollider.offset = Vector2.zero;
        boxCollider.size = new Vector2(grid.width, grid.height) * grid.worldSize;
        boxCollider.isTrigger = true;

        itemParent = GetComponentInParent<Tether.LevelItem>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The controller is looked up in Start rather than Awake, so it only needs to exist by the
        // first frame.
        gameDelegate = GameController.activeGameController; 
    }

    void OnTriggerStay2D(Collider2D other)
    {
        var ball = other.GetComponent<ColorBall>();
        if (ball == null) { return; }

        float r = ball.getSize();
        Vector3 ballPos = ball.getPosition();
        Vector3[] quad = new Vector3[4];
        quad[0] = ballPos;
        quad[1] = ballPos;
        quad[2] = ballPos;
        quad[3] = ballPos;
        quad[0].x -= r; quad[0].y += 0;
        quad[1].x += r; quad[1].y += 0;
        quad[2].x += 0; quad[2].y -= r;
        quad[3].x += 0; quad[3].y += r;
        
        for (int i = 0; i < 4; i++)
        {
            // The points are moved into the grid's local space before getGridPos floors them to
            // cells.
            Vector3 localPos = grid.inverseTransformPoint(quad[i]);
            Vector2 inBounds = localPos;
            Vector2Int gridPos = grid.getGridPos(inBounds);

            ColorModel.Preset gridColor = grid.getCollisionColor(gridPos);
            if (gridColor != ColorModel.Preset.None && gridColor != ball.colorType)
            {
                gameDelegate.hitObstacle(ball, itemParent);
            }
        }
    }

    /// <summary>
    /// Called through IRangeControl. Enabling the box resumes trigger callbacks.
    /// </summary>
    public void setInRange()
    {
        inRange = true;  
        boxCollider.enabled = inRange;
    }

    public void setOutOfRange()
    {
        inRange = true; 
        boxCollider.enabled = inRange;
    }
}
