/*
 * Runs the firefly game mode: the tap, continue and switch handling of the escape mode, plus two
 * jobs on each managed fixed update. Registration with ManagedUpdateController follows OnEnable
 * and OnDisable. Foreground and background strips are stacked vertically and restacked, cycling by
 * index, as the camera's visible bounds near the top of the current strip. A star pickup sets a
 * flag that the next fixed update turns into a larger scale range on every sprite light's scale
 * animation, and that range fades back to base values otherwise. On continue the ball is
 * teleported to a safe spot derived from the last safe color switch recorded in itemCollected.
 */
using UnityEngine;
using Tether;

/// <summary>
/// One strip of scenery: size is its height when strips are stacked, and manageXPos lets its
/// children be pushed toward the screen edges.
/// </summary>
[System.Serializable]
public class BackgroundItem
{
    private BackgroundItem()
    {
    }

    public GameObject gameObject;
    public bool manageXPos;
    public float size;
}

// Main controlling class for the firefly gameplay
public class GameModeControllerFirefly : GameModeController, IManagedFixedUpdate
{
    [Header("Audio")]
    public ModeAudioModelClassic audioModel;

    [Header("Firefly Overlay Prefabs")]
    public ObstacleTargetFollow backgroundOverlay;

    [Header("Foreground/Background Prefabs")]
    public BackgroundItem[] foregroundItems;
    public BackgroundItem[] activeBackgrounds;
    /// <summary>
    /// activeFG and activeBG index the strip at the bottom of each stack; the Pos fields hold that
    /// strip's top y, which triggers the next restack.
    /// </summary>
    private int activeFG;
    private float activeFGPos;
    private int activeBG;
    private float activeBGPos;

    private Collider2D[] hitCastResults;

    private bool isPaused;
    /// <summary>
    /// Set in itemCollected and consumed by adjustFireflyIntensity on the next fixed update.
    /// </summary>
    private bool starPickedUpThisFrame;

    public float starScaleIncrease = 0.03f;
    public float scaleFadeSpeed = 0.005f;
    /// <summary>
    /// x feeds animMin and y feeds animMax; currScaleValues stays between baseScaleValues and
    /// maxScaleValues component by component.
    /// </summary>
    public Vector2 baseScaleValues = new Vector2(1f, 2f);
    public Vector2 maxScaleValues = new Vector2(2f, 3f);
    private Vector2 currScaleValues = new Vector2(1f, 2f);

    /// <summary>
    /// Distance above visibleBounds.x at which a stack is advanced.
    /// </summary>
    public float foregroundBuffer = 5f;
    public float backgroundBuffer = 5f;

    /// <summary>
    /// The tap sound plays only when the base controller accepts the tap.
    /// </summary>
    public override bool tapStart(Vector2 inputPos)
    {
        if (base.tapStart(inputPos))
        {
            // Play sound
            audioModel.Play(audioModel.tapBall);
            return true;
        }

        return false;
    }

    public override void reset()
    {
        base.reset();
        setupBackgrounds();

        if (backgroundOverlay != null)
        {
            backgroundOverlay.reset();
        }
    }

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);

        warmupPrefabs();
        // Backgrounds are laid out after base activation and prefab warmup.
        setupBackgrounds();

        if (hitCastResults == null) {
            hitCastResults = new Collider2D[8];
        }
    }

    public override void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);
        // Lights are enabled and the overlay is set to chase the camera object.
        cam.enableSpriteLighting(true);

        if (backgroundOverlay != null)
        {
            ObstacleTargetFollow bgFollow = backgroundOverlay.GetComponent<ObstacleTargetFollow>();
            if (bgFollow != null)
            {
                bgFollow.targetObject = cam.gameObject;
                bgFollow.setChasing(true);
            }
        }
    }

    public override void pause()
    {
        base.pause();
        isPaused = true;
    }

    public override void unpause()
    {
        base.unpause();
        isPaused = false;
    }

    public override void beginGame()
    {
        base.beginGame();
        enableItemSwitchers();
        // Runs after enableItemSwitchers so the first item's switcher stays hidden rather than
        // being respawned.
        hideFirstSwitcher();
    }

    void hideFirstSwitcher()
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

        if (manager != null)
        {
            // The first item is the one after startItem, found through the same manager fallback
            // as elsewhere.
            LevelItem firstItem = manager.getNextItem(startItem);
            if (firstItem != null)
            {
                firstItem.hideSwitcher();
            }
        }
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        // Do When spawning based on game logic
        itemSpawningStandard(game, item);
    }

    /// <summary>
    /// Does not call the base continue; it resets items, restores the ball, teleports it to the
    /// safe spot in the saved color, re-centers the camera, then restores switchers and the
    /// overlay.
    /// </summary>
    public override void continueGame(LevelItem hitObstacle)
    {
        // Get wormhole destination
        LevelItem.resetAllOnContinue();

        // Re-adding only when absent keeps the ball from being listed twice.
        if (!activeBalls.Contains(activeBall))
        {
            activeBalls.Add(activeBall);
        }

        Vector3 teleportSpot = LevelLayoutModel.Instance.getSafeLocation(lastSafePos, lastCollectedItem);
        activeBall.setColor(lastSafeColor);
        activeBall.teleport(teleportSpot);

        gameCamera.trackObject(activeBall.gameObject);
        gameCamera.snapToPosition(activeBall.mTransform.position);

        // Respawn switches above the ball
        enableItemSwitchers();

        // Clears switcher near last collected item
        clearNearestSwitcher(lastCollectedItem);

        if (backgroundOverlay != null)
        {
            backgroundOverlay.reset();
        }
    }

    /// <summary>
    /// Does not call the base method; stars only raise the flag, and safe color switches record the
    /// checkpoint used by continueGame.
    /// </summary>
    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        switch (item.type)
        {
            case Collectible.Type.Star:
                audioModel.Play(audioModel.collectStar);
                starPickedUpThisFrame = true;
                break;
            case Collectible.Type.ColorSwitch:
                // Grab Once Everytime Switch is collected
                if (item.isSafe)
                {
                    lastCollectedItem = item;
                    lastSafeColor = activeBall.colorType;
                    lastSafePos = item.gameObject.transform.position;
                }
                break;
        }
    }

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
    }

    void clearNearestSwitcher(LevelItem fromItem)
    {
        if (fromItem != null)
        {
            fromItem.hideSwitcher();
        }
    }

    /// <summary>
    /// Always false, so any caller comparing positions never sees the new one as further.
    /// </summary>
    public override bool isNewPositionFurther(Vector3 oldPos, Vector3 newPos)
    {
        return false;
    }

    // MANAGED UPDATE METHODS
    void OnEnable()
    {
        ManagedUpdateController.registerFixedUpdate(this);
    }

    void OnDisable()
    {
        ManagedUpdateController.unregisterFixedUpdate(this);
    }

    /// <summary>
    /// Scenery moves before light intensity is adjusted on each fixed step.
    /// </summary>
    public void ManagedFixedUpdate()
    {
        updateBackgroundsAndForegrounds();
        adjustFireflyIntensity();
    }

    /// <summary>
    /// Each call adds starScaleIncrease to both bounds, so (1, 2) becomes (1.03, 2.03), clamped at
    /// (2, 3), and applies uniform scale vectors to every sprite light that has an
    /// ObstacleAnimScale.
    /// </summary>
    void increaseFireflyIntensity()
    {
        currScaleValues.x += starScaleIncrease;
        currScaleValues.y += starScaleIncrease;

        if (currScaleValues.x >= maxScaleValues.x)
        {
            currScaleValues.x = maxScaleValues.x;
        }

        if (currScaleValues.y >= maxScaleValues.y)
        {
            currScaleValues.y = maxScaleValues.y;
        }

        Vector3 animMinVec = new Vector3(currScaleValues.x, currScaleValues.x, currScaleValues.x);
        Vector3 animMaxVec = new Vector3(currScaleValues.y, currScaleValues.y, currScaleValues.y);
        foreach (SpriteLightSource spriteLight in SpriteLightSource.spriteLightSources)
        {
            ObstacleAnimScale scaleEffect = spriteLight.gameObject.GetComponent<ObstacleAnimScale>();
            if (scaleEffect != null)
            {
                scaleEffect.animMin = animMinVec;
                scaleEffect.animMax = animMaxVec;
            }
        }
    }

    /// <summary>
    /// Each call subtracts scaleFadeSpeed and clamps at base; going from (2, 3) to (1, 2) at 0.005
    /// takes 200 fixed updates.
    /// </summary>
    void reduceFireflyIntensity()
    {
        currScaleValues.x -= scaleFadeSpeed;
        currScaleValues.y -= scaleFadeSpeed;

        if (currScaleValues.x <= baseScaleValues.x)
        {
            currScaleValues.x = baseScaleValues.x;
        }

        if (currScaleValues.y <= baseScaleValues.y)
        {
            currScaleValues.y = baseScaleValues.y;
        }

        Vector3 animMinVec = new Vector3(currScaleValues.x, currScaleValues.x, currScaleValues.x);
        Vector3 animMaxVec = new Vector3(currScaleValues.y, currScaleValues.y, currScaleValues.y);
        foreach (SpriteLightSource spriteLight in SpriteLightSource.spriteLightSources)
        {
            ObstacleAnimScale scaleEffect = spriteLight.gameObject.GetComponent<ObstacleAnimScale>();
            if (scaleEffect != null)
            {
                scaleEffect.animMin = animMinVec;
                scaleEffect.animMax = animMaxVec;
            }
        }
    }

    /// <summary>
    /// Stars collected between two fixed updates give a single increase, and no fade happens on
    /// that step.
    /// </summary>
    void adjustFireflyIntensity()
    {
        if (starPickedUpThisFrame)
        {
            increaseFireflyIntensity();
            starPickedUpThisFrame = false;
        }
        else
        {
            reduceFireflyIntensity();
        }
    }

    // BACKGROUND AND FOREGROUNDS
    void setupBackgrounds()
    {
        // Position the Foreground items at the start so they conenct together
        for (int i = 0; i < foregroundItems.Length; ++i)
        {
            // Children of each manageXPos foreground are moved toward the edges before stacking.
            RepositionForegroundTrees(foregroundItems[i]);
        }

        // Background stacking restarts at index 0 from y 0; foreground index and position are not
        // reset here.
        activeBG = 0;
        placeBackgrounds(activeBG, 0f);
    }

    /// <summary>
    /// With activeBGPos 10, visibleBounds.x 6 and a buffer of 5, 10 &lt;= 11, so the index advances
    /// and the stack is rebuilt from 10.
    /// </summary>
    void updateBackgroundsAndForegrounds()
    {
        Vector2 visibleBounds = gameCamera.getVisibleBounds();
        if (activeBGPos <= visibleBounds.x + backgroundBuffer)
        {
            // The modulo wraps the index back to 0 after the last strip.
            activeBG = (activeBG + 1) % activeBackgrounds.Length;
            placeBackgrounds(activeBG, activeBGPos);
        }

        if (activeFGPos <= visibleBounds.x + foregroundBuffer)
        {
            activeFG = (activeFG + 1) % foregroundItems.Length;
            placeForegrounds(activeFG, activeFGPos);
        }
    }

    /// <summary>
    /// Stacks every strip upward from startPos, starting at startIndex; sizes [10, 12, 8] with
    /// start 1 at 20 put strip 1 at 20, strip 2 at 32, strip 0 at 40, and activeBGPos becomes 32.
    /// </summary>
    void placeBackgrounds(int startIndex, float startPos)
    {
        float placePos = startPos;

        // First index is the new backgrounds
        int numActiveBG = activeBackgrounds.Length;
        for (int i = 0; i < numActiveBG; ++i)
        {
            int bgIndex = (startIndex + i) % numActiveBG;
            // Multiplying Vector3.up sets x and z to zero, so strips are placed only vertically.
            activeBackgrounds[bgIndex].gameObject.transform.position = (Vector3.up * placePos);
            placePos += activeBackgrounds[bgIndex].size;
        }

        // New position is where this element starts
        activeBGPos = activeBackgrounds[startIndex].gameObject.transform.position.y + activeBackgrounds[startIndex].size;
    }

    /// <summary>
    /// Foreground counterpart of placeBackgrounds, feeding activeFGPos.
    /// </summary>
    void placeForegrounds(int startIndex, float startPos)
    {
        float placePos = startPos;

        // First index is the opposite one
        int numActiveFG = foregroundItems.Length;
        for (int i = 0; i < numActiveFG; ++i)
        {
            int bgIndex = (startIndex + i) % numActiveFG;
            foregroundItems[bgIndex].gameObject.transform.position = (Vector3.up * placePos);
            placePos += foregroundItems[bgIndex].size;
        }

        // New position is where this element starts
        activeFGPos = foregroundItems[startIndex].gameObject.transform.position.y + foregroundItems[startIndex].size;
    }

    /// <summary>
    /// Moves each child of a manageXPos item to viewport x 0.1 if it is left of center, else 0.9,
    /// keeping y and z; a viewport x of 0.3 becomes 0.1 and 0.7 becomes 0.9.
    /// </summary>
    void RepositionForegroundTrees(BackgroundItem activeBGItem)
    {
        // Only reposition if going to be presentable (might affect draw call perf anyway)
        if (activeBGItem.manageXPos && activeBGItem.gameObject.transform.childCount > 0)
        {
            // Take position{Transform}. Find the position relative to the trees at the edge of the screen to find
            for (int i = 0; i < activeBGItem.gameObject.transform.childCount; ++i)
            {
                Transform childFG = activeBGItem.gameObject.transform.GetChild(i);
                if (childFG)
                {                    
                    Vector3 currPosition = childFG.transform.position;
                    Vector3 viewportPos = gameCamera.getCamera().WorldToViewportPoint(currPosition);
                    Debug.LogFormat("{0} at viewport coords: {1}, {2}, {3}", childFG.name, viewportPos.x, viewportPos.y, viewportPos.z);

                    // The first child already at or beyond 0.1 or 0.9 ends the loop, leaving later
                    // children where they are.
                    if (viewportPos.x <= 0.1f || viewportPos.x >= 0.9f)
                    {
                        break;
                    }

                    // Overwrite X Position of anything on the left or right so they're closer to the edge of the screen
                    bool isLeft = viewportPos.x < 0.5f;

                    // 0.1f can be anything, I just didn't want exact edges
                    viewportPos.x = isLeft ? 0.1f : 0.9f;
                    // viewportPos keeps its z depth, so the world point lands at the child's
                    // distance from the camera.
                    currPosition.x = gameCamera.getCamera().ViewportToWorldPoint(viewportPos).x;
                    childFG.transform.position = currPosition;
                }
            }
        }
    }
}
