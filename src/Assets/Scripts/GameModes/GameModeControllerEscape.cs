/*
 * Runs the escape game mode by tuning the camera, hooking trigger events to this controller and
 * turning taps into ball moves. Trigger events are wired once in setupStartItem and again for each
 * endless item as it spawns. beginGame finds the first real level item and keeps the camera
 * framing it until the ball drops below it. After a continue, color switches above the ball
 * respawn and any overlapping the ball are removed, using the collider buffer that activate
 * creates, so activate has to run before a continue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

// Main controlling class for the escape gameplay
public class GameModeControllerEscape : GameModeController
{
    [Header("Audio")]
    public ModeAudioModelClassic audioModel;

    /// <summary>
    /// Reused buffer for OverlapCircleNonAlloc, sized at 8, so any overlaps beyond the eighth are
    /// not seen by clearNearestSwitcher.
    /// </summary>
    private Collider2D[] hitCastResults;

    // EDITABLE ATTRIBUTES
    [Header("Camera Settings")]
    public float cameraMoveThreshold = 0.5f;
    /// <summary>
    /// These and cameraMoveThreshold are read in assignCamera, so edits take effect on the next
    /// camera assignment.
    /// </summary>
    public float cameraMoveSmoothTime = 0.1f;
    public float cameraAngSmoothTime = 0.5f;
    public Vector2 cameraAngleRange = new Vector2(-10f, 10f);

    [Header("Obstacle Alignment")]
    public float rotateOutsideObstacle = 107.5f;
    public float rotateInsideObstacle = 215f;
    public float cycleTime = 3.5f;

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);

        // The null check keeps one buffer across repeated activations.
        if (hitCastResults == null) {
            hitCastResults = new Collider2D[8];
        }
    }

    public override void setupLayoutDelegate()
    {
        layoutDelegate = new LevelLayoutDelegateEscape();
    }

    public override void setupStartItem(GameObject obstacleParent)
    {
        base.setupStartItem(obstacleParent);
        // Points every existing trigger event at this controller; items spawned later are wired in
        // endlessItemSpawned.
        TriggerModeEvent.setAllDelegates(this);

        if (endItem != null)
        {
            endItem.titleOffset = new Vector3(0f, -4f, 0f);
        }
    }

    public override void endlessItemSpawned(LevelItem newItem)
    {
        // GetComponentsInChildren also returns components on the item's own object and, by
        // default, skips inactive children.
        TriggerModeEvent[] events = newItem.GetComponentsInChildren<TriggerModeEvent>();
        for (int i = 0; i < events.Length; ++i)
        {
            events[i].setGameDelegate(this);
        }
    }

    public override void beginGame()
    {
        base.beginGame();
        LevelItem firstItem = findFirstItem();
        StartCoroutine(trackItemTilPassed(firstItem));
    }

    /// <summary>
    /// Uses LevelLayoutModel when present, else LevelEditorOrganizer, and walks getNextItem from
    /// null past start and end markers; for Start, A, B it returns A, and it returns null with no
    /// manager or no real item.
    /// </summary>
    LevelItem findFirstItem()
    {
        ILevelItemManager manager = null;
        if (LevelLayoutModel.Instance != null)
        {
            manager = LevelLayoutModel.Instance;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            manager = LevelEditorOrganizer.Instance;
        }

        LevelItem nextItem = null;
        LevelItem foundItem = null;

        if (manager != null)
        {
            while (foundItem == null)
            {
                nextItem = manager.getNextItem(nextItem);

                if (nextItem == null) {
                    break;
                }

                if (nextItem is LevelItemEnd || nextItem is LevelItemStart) {
                    continue;
                }

                foundItem = nextItem;
            }
        }

        return foundItem;
    }

    /// <summary>
    /// Snaps the camera, then on every frame re-adds the item as the sole secondary target until
    /// the ball passes it; a null item ends the coroutine at once.
    /// </summary>
    IEnumerator trackItemTilPassed(LevelItem targetItem)
    {
        if (targetItem != null)
        {
            gameCamera.snapToPosition(targetItem.transform.position, activeBall.transform.position);

            // Strict comparison: with the item at y 2, a ball at y 5 keeps tracking and a ball at
            // y 2 stops it.
            while (activeBall.transform.position.y > targetItem.transform.position.y)
            {
                gameCamera.clearSecondaryTargets();
                gameCamera.addSecondaryTarget(targetItem.transform);

                yield return new WaitForEndOfFrame();
            }

            gameCamera.clearSecondaryTargets();
        }
    }

    public override void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);

        // autoTapBall removes this boundary again.
        gameCamera.enableBoundary(true);
        gameCamera.moveThreshold = cameraMoveThreshold;
        gameCamera.smoothTime = cameraMoveSmoothTime;
        gameCamera.smoothTimeAng = cameraAngSmoothTime;
        gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Absolute);
    }

    /// <summary>
    /// Returns true only when a tap starts ballistic motion or a force is applied; air jumps return
    /// false.
    /// </summary>
    public override bool tapStart(Vector2 inputPos)
    {
        // Need Active Ball
        if (activeBall == null)
        {
            return false;
        }

        // Any Tap Starts Simulation
        activeBall.startSimulation();

        // Any Tap Clears Boost
        activeBall.clearBoost();

        // If we're stopped (nothing has started us moving yet), tapping anywhere begins ballistic motion
        if (activeBall.getState() == ColorBall.BallState.Resting)
        {
            // A resting ball goes straight to ballistic motion without an applied force.
            activeBall.setEscapeBallistic();
            
            // Play sound
            audioModel.Play(audioModel.tapBall);
            return true;
        }
        else if (activeBall.getState() != ColorBall.BallState.EscapeBallistic)
        {
            // tapState is set before addForce, even if addForce then fails.
            activeBall.tapState = ColorBall.BallState.EscapeBallistic;

            // If addForce fails, no effect, sound or safe-position update happens and the method
            // falls through to false.
            if (activeBall != null && activeBall.addForce())
            {
                spawnTapFX(activeBall);

                // The safe position moves only when isNewPositionFurther accepts the new one.
                if (isNewPositionFurther(lastSafePos, activeBall.mTransform.position))
                {
                    lastSafePos = activeBall.mTransform.position;
                }

                // Play sound
                audioModel.Play(audioModel.tapBall);
                return true;
            }
        }
        else // Escape Ballistic Onwards
        {
            // Air jump
            activeBall.setAirJump(() => {
                // Play sound
                audioModel.Play(audioModel.tapBall);
            });
        }
        
        // Reached for the air jump as well, whose sound plays through the callback.
        return false;
    }

    public override void continueGame(LevelItem hitObstacle)
    {
        // Base continue runs first; switchers are then restored around the ball before simulation
        // restarts.
        base.continueGame(hitObstacle);

        // Respawn switches above the ball and clear the nearest one
        enableItemSwitchers();
        activeBall.startSimulation();
    }

    /// <summary>
    /// Respawns only ColorSwitch collectibles whose collect point is strictly above the ball; ones
    /// at or below are left as they are.
    /// </summary>
    void enableItemSwitchers()
    {
        Vector3 currPos = activeBall.getPosition();
        foreach (Collectible item in Collectible.ActiveSpawners)
        {
            if (item.type == Collectible.Type.ColorSwitch)
            {
                if (item.getCollectPosition().y > currPos.y)
                {
                    // Respawn Switches above character
                    item.spawnItem();
                }
            }
        }

        // Clears switcher near last collected item
        clearNearestSwitcher(lastCollectedItem);
    }

    /// <summary>
    /// Casts a circle of the ball's size at the ball on obstacle layers and despawns each
    /// ColorSwitch it hits, clearing autoSpawn.
    /// </summary>
    void clearNearestSwitcher(LevelItem fromItem)
    {
        // Clear nearby switches
        Vector3 ballPos = activeBall.getPosition();
        Vector2 rayPos = new Vector2(ballPos.x, ballPos.y);
        float castSize = activeBall.getSize(); // Distance to be added
        int castLayerMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
        int castHits = Physics2D.OverlapCircleNonAlloc(rayPos, castSize, hitCastResults, castLayerMask);

        if (castHits > 0)
        {
            for (int i = 0; i < castHits; ++i)
            {
                Collider2D hit = hitCastResults[i];
                CollectibleTrigger hitSwitch = hit.GetComponent<CollectibleTrigger>();

                if (hitSwitch != null)
                {
                    Collectible switcher = hitSwitch.parent;
                    if (switcher.type == Collectible.Type.ColorSwitch) {
                        switcher.despawnItem();
                        switcher.autoSpawn = false;
                    }
                }
            }
        }

        // Black-and-white items clear a wider radius: a ball size of 0.6 gives 1.1.
        if (fromItem != null && fromItem is LevelItemBlackWhite)
        {
            // Clear a little more (so they don't immediately respawn)
            float moreToClear = 0.5f;
            ((LevelItemBlackWhite)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize() + moreToClear);
        }
    }

    /// <summary>
    /// Detaches camera tracking and drops the boundary set in assignCamera.
    /// </summary>
    public override void autoTapBall()
    {
        // No camera tracking
        gameCamera.trackObject(null);

        // Remove camera boundaries
        gameCamera.disableBoundary();
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        // Do When spawning based on game logic
        itemSpawningStandard(game, item);
    }
}
