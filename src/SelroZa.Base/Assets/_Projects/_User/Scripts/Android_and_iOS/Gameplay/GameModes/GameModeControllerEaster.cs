/*
 * Runs a side-scrolling platformer game mode, in both endless and level play, where a tap starts
 * the ball walking and later taps make it jump, up to a set count, while triggers flip gravity,
 * boost speed or toggle air jumps. The lifecycle runs in order: init registers the singleton and
 * the block delegates, the setup methods choose the layout and gap schedule and wire up the
 * scene's start and end items, activate warms pools and may show the tutorial, and beginGame
 * places the ball and the camera. Taps pass through tapStart into jump, which counts jumps in
 * currNumJumps. ManagedUpdate clears that count on each landing and lowers the camera's jump-axis
 * bound to follow the ball. Block hits from physics callbacks are queued in killBlocks and broken
 * in ManagedLateUpdate. continueGame revives the ball at the hit item's spawn point, with gravity
 * chosen from that item's flags and scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using Tether;
using static Tether.Anim;


/// <summary>
/// Mode controller that acts as delegate for walking, interactable blocks, boosts and mode
/// triggers, and joins the managed update loop only while enabled.
/// </summary>
public class GameModeControllerEaster : GameModeController, 
    IManagedUpdate, 
    IManagedLateUpdate, 
    IBallWalkingDelegate, 
    IInteractableBlockGameDelegate, 
    IBoostGameDelegate
{

    // Static

    public static GameModeControllerEaster instance;


	// Editor GUI

    [Header("Audio")]
    public ModeAudioModelPlatformer audioModel;

    /// <summary>
    /// Start item cast to its left-pivot type in setupStartItem, or null when the first start item
    /// is another type; reset reactivates it and endlessLevelReset recolors it.
    /// </summary>
    LevelItemStartLeftPivot startItemEaster;

    /// <summary>
    /// Copied by setupCameraBuffer into the layout delegate's obstacleCameraBuffer and the level
    /// manager's inRangeBuffer.
    /// </summary>
    public float cameraObstacleBuffer = 0f;
    // needed by camera "lastJumpAxisPos" override. value matches camera zoom
    // out when fallings
    float lastPlatformHeight = 0;


    /// <summary>
    /// When set, viewTutorial creates the tutorial whatever the checkpoint, level or endless state.
    /// </summary>
    [Header("Tutorial")]
    public bool forceTutorial;
    /// <summary>
    /// Holds the instantiated tutorial; while it is not null, updateModeTitles hides the start
    /// title.
    /// </summary>
    public GameObject tutorialParent;
    public GameObject modeTutorialPrefab;

    /// <summary>
    /// Gravity direction handed to the ball on the next resting tap or flip trigger; toggled by
    /// flips and by continueGame on y-flipped items, chosen by setSpawnGravity, and cleared by
    /// reset.
    /// </summary>
    bool gravityReverse = false;

    /// <summary>
    /// Set in activate when the display level is 0; it is one of the conditions that let
    /// viewTutorial show the tutorial.
    /// </summary>
    bool firstLevel = false;

    /// <summary>
    /// Jumps used since the last landing, compared against maxNumberOfJumps in jump and cleared on
    /// landing and on continue.
    /// </summary>
    int currNumJumps = 0;

    /// <summary>
    /// True from reset until the first resting tap, which then both starts walking and jumps at
    /// once.
    /// </summary>
    bool firstSpawn;

    /// <summary>
    /// Grounded state from the previous ManagedUpdate, so a landing is detected only on the change
    /// from air to ground.
    /// </summary>
    bool lastGroundedCheck;

    /// <summary>
    /// Blocks whose hit count says they should break, queued during physics callbacks and broken
    /// and cleared in ManagedLateUpdate.
    /// </summary>
    List<LevelItemPlatformerBlock> killBlocks;

    [Header("Visual FX")]
    public GameObject blockBreakPrefab;


	[Header("Run Endless Tuning")]
    public EndlessObstacleScheduleEntry[] endlessGapsSchedule;

    /// <summary>
    /// While true, shouldKillTriggerDeath reports that kill triggers must not kill; reset sets it
    /// back to false.
    /// </summary>
    bool ignoreKillTriggers = false;

    /// <summary>
    /// Reused overlap buffer; with eight slots, OverlapCircleNonAlloc returns at most eight
    /// colliders per query.
    /// </summary>
    Collider2D[] hitCastResults = null;

    /// <summary>
    /// First horizontal end item found under the obstacle parent; it positions the end title.
    /// </summary>
    LevelItemEndHorizontal endItemHorizontal;

    /// <summary>
    /// Scroll direction given to the camera in assignCamera.
    /// </summary>
    Vector2 cameraDir = Vector2.right;

    [Header("Camera Settings")]
    public float cameraFieldWidth = 6f;
    public Vector2 cameraOffsets = new Vector2(0f, 0f);
    public Vector2 cameraMargins = new Vector2(0f, 0f);

    [Header("Platformer Camera Settings")]
    [Tooltip("Smaller values = faster camera. X is highest value; y is lowest")]
    public Vector2 smoothTimeOnJumpAxisRange = new Vector2(1f, 0.01f);
    [Tooltip("Camera motion bounding box. First value is when motion will start, second value is when motion will accelerate to highest value.")]
    public Vector2 boundingBoxMinMax = new Vector2(1f, 3f);
    [Tooltip("0 will be treated as 'no limit'")]
    public Vector2 cameraMinMaxMoveAxisPos = new Vector2(0f, 0f);
    [Tooltip("0 will be treated as 'no limit'")]
    public Vector2 cameraMinMaxJumpAxisPos = new Vector2(0f, 0f);
    /// <summary>
    /// Distance below the last landing height used as the camera's lower jump-axis bound; landing
    /// at y = 4 with 6 gives a lower bound of -2.
    /// </summary>
    public float maxNaturalFallHeight = 6f;
    /// <summary>
    /// Inspector value of cameraMinMaxJumpAxisPos taken in init and restored on reset.
    /// </summary>
    Vector2 cameraMinMaxJumpAxisPosBase = default(Vector2);

    [Header("Jump Settings")]
    public int maxNumberOfJumps = 2;
    public bool recolorBlockBreak = true;
    /// <summary>
    /// Passed to the gap composition delegate as its spawn percentage chance.
    /// </summary>
    public float chanceToSpawnGaps = 1f;


	//--------------------------------------------------
	// IGameController passthroughs
	//--------------------------------------------------
	#region IGameController passthroughs

    protected override void init()
    {
        // Assigned before base.init runs, so the static instance is already set during base
        // initialization.
        instance = this;
        base.init();

        // Created here, so the late-update queue exists before any block can report a hit.
        killBlocks = new List<LevelItemPlatformerBlock>(4);
        // Makes this controller the delegate of every platformer block present now; blocks spawned
        // later are wired in endlessItemSpawned.
        LevelItemPlatformerBlock.setAllDelegates(this);

        // remember the default camera range so it can be restored on reset
        cameraMinMaxJumpAxisPosBase = cameraMinMaxJumpAxisPos;
    }

    public override void setupLayoutDelegate()
    {
        // Multipath horizontal stacking layout; the camera buffer is pushed into it straight away.
        layoutDelegate = new LevelLayoutDelegateStackHorizontalMultipath();
        setupCameraBuffer();
    }

    /// <summary>
    /// Pushes cameraObstacleBuffer into the layout delegate and then into whichever level manager
    /// exists, checking the play-mode model before the editor organizer.
    /// </summary>
    void setupCameraBuffer()
    {
        // override the default value set in Models
        if (layoutDelegate is LevelLayoutDelegateStackHorizontalMultipath)
        {
            LevelLayoutDelegateStackHorizontalMultipath layout = layoutDelegate as LevelLayoutDelegateStackHorizontalMultipath;
            layout.obstacleCameraBuffer = cameraObstacleBuffer;
        }

        if (LevelLayoutModel.Instance != null)
        {
            // defaults set via "Models" objects in corresponding scene
            LevelLayoutModel.Instance.inRangeBuffer = cameraObstacleBuffer;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            LevelEditorOrganizer.Instance.inRangeBuffer = cameraObstacleBuffer;
        }
    }

	/// <summary>
	/// Activation order matters: pools are warmed and the overlap buffer exists before play, and
	/// firstLevel is set before viewTutorial reads it.
	/// </summary>
	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);

		warmupPrefabs();

		// Allocated only once and kept across later activations.
		if (hitCastResults == null) 
		{
			hitCastResults = new Collider2D[8];
		}

        // determine if this is first level
        if (AppModel.ActiveDisplayLevel == 0)
        {
            firstLevel = true;
        }

        viewTutorial();
	}

    /// <summary>
    /// Gap composition with its spawn chance and the endless gap schedule from the inspector.
    /// </summary>
    public override void setupCompositionDelegate()
    {
        LevelCompositionDelegateCustomGaps compDel = new LevelCompositionDelegateCustomGaps();
        compDel.setPercentageChanceToSpawn(chanceToSpawnGaps);
        compDel.setSchedule(endlessGapsSchedule);
        compositionDelegate = compDel;
    }

    /// <summary>
    /// trackBall(true) teleports the ball to its start first, so the camera snap and tracking begin
    /// from that spot, shifted by cameraOffsets.
    /// </summary>
    public override void beginGame()
    {
        trackBall(true);

        gameCamera.snapToPosition(getBallStartPosition()
            + (Vector3)cameraOffsets);
        gameCamera.trackObject(activeBall.gameObject);
        // Applies the platformer camera settings after tracking has been set.
        assignCamera(gameCamera);

        gameActive = true;
        gameStarted = true;

        // Itsa EAster Egg!
        activeBall.startSimulation();
    }

    /// <summary>
    /// Pools four block-break particle objects in addition to the base prefabs.
    /// </summary>
    protected override void warmupPrefabs()
    {
        base.warmupPrefabs();

        prefabPool.warmup(blockBreakPrefab, 4);
    }

    /// <summary>
    /// Returns false with no ball. A resting ball starts walking in the current gravity and jumps
    /// only on the first tap after a reset; a resting ball otherwise returns false; any other state
    /// treats the tap as a jump.
    /// </summary>
    public override bool tapStart(Vector2 inputPos)
    {
        if (activeBall == null)
        {
            return false;
        }

        if (activeBall.getState() == ColorBall.BallState.Resting)
        {
            activeBall.setWalkingGravityFlip(gravityReverse, false);

            // begin walk
            activeBall.startWalking(true, this);

            // Marked grounded so the first ManagedUpdate after walking starts does not count as a
            // landing.
            lastGroundedCheck = true;

            if (firstSpawn)
            {
                firstSpawn = false;

                // spawned in the air currently; immediately make a jump
                return jump(inputPos);
            }
        }
        else
        {
            return jump(inputPos);
        }

        return false;
    }

    /// <summary>
    /// Grants an air jump while below the limit; with a limit of 2, taps from counts 0 and 1 raise
    /// it to 1 and 2 with air jump on, and a third tap turns air jump off. The count rises even if
    /// base.tapStart rejects the tap, and the sound plays only when it accepts it.
    /// </summary>
    bool jump(Vector2 inputPos)
    {
        if (currNumJumps < maxNumberOfJumps)
        {
            ++currNumJumps;
            activeBall.setWalkingAirJump(true);
        }
        else
        {
            activeBall.setWalkingAirJump(false);
        }

        if (base.tapStart(inputPos))
        {
            audioModel.Play(audioModel.tapBall);
            return true;
        }

        return false;
    }

	/// <summary>
	/// Restores the per-run state after base.reset: start item visible, camera range, kill-trigger
	/// flag, normal gravity, jump count, first-spawn flag, and every active block re-delegated and
	/// reset.
	/// </summary>
	public override void reset()
	{
		base.reset();

        // restore start item
        if (startItemEaster != null)
        {
            startItemEaster.gameObject.Activate();
        }

        // reset camera
        cameraMinMaxJumpAxisPos = cameraMinMaxJumpAxisPosBase;

        ignoreKillTriggers = false;

        gravityReverse = false;

        currNumJumps = 0;

        // Makes the next resting tap also jump, as the ball spawns in the air.
        firstSpawn = true;

        foreach (LevelItemPlatformerBlock block in LevelItemPlatformerBlock.ActiveBlocks)
        {
            block.setupDelegate(this);
            block.reset();
        }
	}

    /// <summary>
    /// After the base endless reset, the start item recolors itself if it exists.
    /// </summary>
    public override void endlessLevelReset()
    {
        base.endlessLevelReset();

        if (startItemEaster != null)
        {
            startItemEaster.colorCorrection();
        }
    }

    /// <summary>
    /// Kill triggers kill unless ignoreKillTriggers is set; the ball and the object are not
    /// checked.
    /// </summary>
    public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
    {
        return !ignoreKillTriggers;
    }


    //--------------------------------------------------
    // Mode-specific game mode triggers
    //--------------------------------------------------

    void clearNearestSwitcher(LevelItem fromItem)
    {
        // get position of ball or support object that sits in front

        Vector3 pos = activeBall.getPosition();
        Vector2 pos2 = new Vector2(pos.x, pos.y);

        // level min and max distance to look ahead for next switcher
        float lookDistance = 1.0f;
        // Looks within a 1-unit circle around the ball on the obstacle layers; any color-switch
        // collectible found there is despawned and barred from respawning.
        int mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
        int hits = Physics2D.OverlapCircleNonAlloc(pos2, lookDistance,
                hitCastResults, mask);
        if (hits > 0)
        {
            for (int i = 0; i < hits; ++i)
            {
                Collider2D col = hitCastResults[i];
                CollectibleTrigger trigger =
                    col.GetComponent<CollectibleTrigger>();
                if (trigger != null)
                {
                    Collectible parentCol = trigger.parent;
                    // remove nearby switchers and keep them from respawning
                    if (parentCol.type == Collectible.Type.ColorSwitch)
                    {
                        parentCol.despawnItem();
                        parentCol.autoSpawn = false;
                    }
                }
            }
        }

        // A left-pivot item is also asked to disable switchers within the ball's size plus 0.5
        // units of the ball.
        if (fromItem != null)
        {
            float ballSizeBuffer = 0.5f;
            if (fromItem is LevelItemLeftPivot)
            {
                LevelItemLeftPivot item = fromItem as LevelItemLeftPivot;
                // use size of the ball to determine how far infront of the ball
                // the switchers should be desabled
                item.disableSwitcherNear(activeBall.getPosition(),
                    activeBall.getSize() + ballSizeBuffer);
            }
        }
    }

    /// <summary>
    /// Steps forward through the play-mode or editor level manager and returns the first left-pivot
    /// or end item after fromItem, or null when the chain runs out or no manager exists.
    /// </summary>
    LevelItem findNextItem(LevelItem fromItem)
    {
        LevelItem foundItem = null;

        ILevelItemManager layout = null;
        if (LevelLayoutModel.Instance != null)
        {
            // play mode
            layout = LevelLayoutModel.Instance;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            // editor mode
            layout = LevelEditorOrganizer.Instance;
        }

        if (layout != null)
        {
            LevelItem nextItem = fromItem;
            // The loop ends either when a match is found or when getNextItem returns null.
            do
            {
                nextItem = layout.getNextItem(nextItem);
                if (nextItem == null)
                {
                    break;
                }

                if (nextItem is LevelItemLeftPivot || 
                    nextItem is LevelItemEnd)
                {
                    foundItem = nextItem;
                }
            } while (foundItem == null);

            if (foundItem != null)
            {
                return foundItem;
            }
        }

        return null;
    }

    // NOTE: scene objects like starting block are wired up here
    public override void setupStartItem(GameObject obstacleParent)
    {
        // Every mode trigger, forced bounce, boost trigger and block is given this controller as
        // delegate before the start and end items are looked up.
        TriggerModeEvent.setAllDelegates(this);
        TriggerForcedBounce.setAllDelegates(this);
        TriggerBoostPower.setAllDelegates(this);
        LevelItemPlatformerBlock.setAllDelegates(this);

        // Cleared first so that an obstacle parent with no start item leaves both null.
        startItem = null;
        endItem = null;

        // find the first active start item
        LevelItemStart[] startItems = 
            obstacleParent.GetComponentsInChildren<LevelItemStart>();
        if (startItems != null)
        {
            // Takes only the first start item found; its endlessForceSwitch becomes the start
            // color.
            foreach (LevelItemStart obj in startItems)
            {
                startItem = obj;
                startColor = obj.endlessForceSwitch;
                break;
            }
        }

        // The left-pivot start item is kept separately for reset and endless recoloring.
        if (startItem is LevelItemStartLeftPivot)
        {
            startItemEaster = startItem as LevelItemStartLeftPivot;
        }
        else
        {
            startItemEaster = null;
        }

        LevelItemEndHorizontal[] endItems =
            obstacleParent.GetComponentsInChildren<LevelItemEndHorizontal>();
		if (endItems != null)
		{
            foreach (LevelItemEndHorizontal obj in endItems)
			{
                endItemHorizontal = obj;
				break;
			}
		}
    }

    /// <summary>
    /// Endless play hides existing titles and creates one titled by an empty string at the start
    /// item; level play creates start and end titles according to showTitleStart and showTitleEnd,
    /// hiding old ones when a title is off.
    /// </summary>
    public override void updateModeTitles()
    {
        // endless just displays "endless" as title
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            if (modeTitleStart != null)
            {
                modeTitleStart.gameObject.Deactivate();
            }
            if (modeTitleEnd != null)
            {
                modeTitleEnd.gameObject.Deactivate();
            }

            // use prefab to instantiate
            if (endlessTitlePrefab != null)
            {
                // instantiate
                GameObject titleObj = GameObject.Instantiate(endlessTitlePrefab) as
                    GameObject;
                modeTitleStart = titleObj.GetComponent<ModeTitleView>();
                // Empty name and level 0 are passed for the endless title.
                modeTitleStart.show("", 0);

                // position
                if (startItem != null)
                {
                    startItem.hideTitle();
                    modeTitleStart.transform.position = startItem.getTitlePosition();
                }
            }
        }
        else if (levelTitlePrefab != null)
        {
            // instantiate and position at starting block
            if (showTitleStart)
            {
                GameObject titleObj = GameObject.Instantiate(levelTitlePrefab) as
                    GameObject;
                modeTitleStart = titleObj.GetComponent<ModeTitleView>();
                modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode),
                        AppModel.ActiveDisplayLevel);

                // position
                if (startItem != null)
                {
                    startItem.hideTitle();
                    modeTitleStart.transform.position = startItem.getTitlePosition();
                }

                // hide title while the tutorial is shown
                if (tutorialParent != null)
                {
                    // Created and placed, but kept hidden while a tutorial object exists.
                    modeTitleStart.gameObject.Deactivate();
                }
            }
            else if (modeTitleStart != null)
            {
                modeTitleStart.gameObject.Deactivate();
            }

            // instantiate and position at end block
            if (showTitleEnd)
            {
                GameObject titleObj = GameObject.Instantiate(levelTitlePrefab) as
                    GameObject;
                modeTitleEnd = titleObj.GetComponent<ModeTitleView>();
                modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode),
                    AppModel.ActiveDisplayLevel);

                // position
                if (endItemHorizontal != null)
                {
                    // Without a horizontal end item, the end title stays where it was
                    // instantiated.
                    modeTitleEnd.transform.position = endItemHorizontal.getTitlePosition();
                }
            }
            else if (modeTitleEnd != null)
            {
                modeTitleEnd.gameObject.Deactivate();
            }
        }
    }


	//--------------------------------------------------
	// ColorGameController passthroughs
	//--------------------------------------------------
	#region ColorGameController passthroughs

    public override void assignCamera(ColorSwitchCamera cam)
    {
        // After the base assignment, boundary clamping is turned off and the camera is switched to
        // platformer tracking with this mode's width, margins, offsets, direction, smoothing and
        // axis ranges.
        base.assignCamera(cam);

        // always have the camera follow the ball
        gameCamera.enableBoundary(false);
        gameCamera.setExtraBoundaryMargins(cameraMargins);
        gameCamera.setCustomWidth(cameraFieldWidth);
        gameCamera.platformerOffsets = new Vector3(cameraOffsets.x, cameraOffsets.y, 0);
        gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Platformer);
        gameCamera.setMoveDirection(cameraDir);
        gameCamera.setSmoothTimeOnJumpAxisRange(smoothTimeOnJumpAxisRange);
        gameCamera.setBoundingBoxRange(boundingBoxMinMax);
        gameCamera.setCameraMoveAxisRange(cameraMinMaxMoveAxisPos);
        // Sets the full jump-axis range; ManagedUpdate later replaces only its lower bound on each
        // landing.
        gameCamera.setCameraJumpAxisRange(cameraMinMaxJumpAxisPos);
    }

    // create tutorial overlay if it's the first playthrough
    void viewTutorial()
    {
        // Shown when forced, or outside endless play when this mode has no checkpoint or this is
        // the first level; in endless play it appears only when forced.
        if (modeTutorialPrefab != null)
        {
            // force, or haven't (-1) or have (0) checkpointed this game mode,
            // and it's the first level
            if (forceTutorial ||
                ((!SettingsModel.checkCheckpoint(AppModel.Mode.Easter, true)
                    || firstLevel) &&
                    !GameModeModel.isEndless(AppModel.ActiveMode)))
            {
                tutorialParent =
                    GameObject.Instantiate(modeTutorialPrefab) as GameObject;
            }
        }
    }

    /// <summary>
    /// Spawns the ball or reactivates the existing one, stops auto-tapping and, for the first ball,
    /// clears the last collected item and sets the safe color and start position. The ball is
    /// always left resting, so the next tap starts walking.
    /// </summary>
    public override void trackBall(bool firstBall)
    {
        if (activeBall == null)
        {
            activeBall = spawnNewBall();
        }
        else
        {
            activeBall.Activate();
        }

        stopAutoTap();

        if (firstBall)
        {
            lastCollectedItem = null;
            lastSafePos = activeBall.mTransform.position;
            lastSafeColor = getStartColorNoLookAhead();
            activeBall.setColor(lastSafeColor);
            activeBall.teleport(getBallStartPosition());
        }

        activeBall.setResting();
        activeBall.enableModeTrail(true);
    }



	/// <summary>
	/// Gives every mode trigger, forced bounce, boost trigger and block inside the new item this
	/// controller as delegate and resets them, then fixes the item's vertical orientation.
	/// </summary>
	public override void endlessItemSpawned(LevelItem newItem)
	{
		// wire switch items up to game controller

        TriggerModeEvent[] triggers = newItem.GetComponentsInChildren<TriggerModeEvent>();
        for (int i = 0, iend = triggers.Length; i < iend; ++i)
        {
            triggers[i].setGameDelegate(this);
            triggers[i].reset();
        }

        TriggerForcedBounce[] bounces = newItem.GetComponentsInChildren<TriggerForcedBounce>();
        for (int i = 0, iend = bounces.Length; i < iend; ++i)
        {
            bounces[i].setGameDelegate(this);
        }

        TriggerBoostPower[] boosts = 
            newItem.GetComponentsInChildren<TriggerBoostPower>();
        for (int i = 0, iend = boosts.Length; i < iend; ++i)
        {
            boosts[i].setGameDelegate(this);
            boosts[i].resetBoost();
        }


        LevelItemPlatformerBlock[] blocks = newItem.GetComponentsInChildren<LevelItemPlatformerBlock>();
        for (int i = 0, iend = blocks.Length; i < iend; ++i)
        {
            blocks[i].setupDelegate(this);
            blocks[i].reset();
        }


        // check if newly spawned item extends bottom or top, if it needs to be
        // flipped appropriately

        if (newItem is LevelItemEaster)
        {
            // When the new template's exitHeight is below the previous template's, it copies that
            // template's scale, with y negated if the previous exits at the bottom; a previous
            // scale of (1, -1, 1) with bottomExit gives (1, 1, 1).
            LevelItemEaster templateItem = newItem as LevelItemEaster;
            LevelItem prevItem = findPreviousItem(templateItem);
            if (prevItem is LevelItemEaster)
            {
                LevelItemEaster lastTemplate = prevItem as LevelItemEaster;

                if (templateItem.exitHeight < lastTemplate.exitHeight)
                {
                    // new template has smaller height, simply copy the previous
                    // template's visibility culler opposite transform
                    if (!lastTemplate.bottomExit)
                    {
                        templateItem.transform.localScale = lastTemplate.transform.localScale;
                    }
                    else
                    {
                        Vector3 scale = lastTemplate.transform.localScale;
                        scale.y = -scale.y;
                        templateItem.transform.localScale = scale;
                    }
                }
            }
        }
	}


    /// <summary>
    /// Mirror of findNextItem: steps backward and returns the first left-pivot or left-pivot start
    /// item, or null.
    /// </summary>
    LevelItem findPreviousItem(LevelItem fromItem)
    {
        LevelItem foundItem = null;

        ILevelItemManager layout = null;
        if (LevelLayoutModel.Instance != null)
        {
            // play mode
            layout = LevelLayoutModel.Instance;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            // editor mode
            layout = LevelEditorOrganizer.Instance;
        }

        if (layout != null)
        {
            LevelItem lastItem = fromItem;
            do 
            {
                // go to the previous item
                lastItem = layout.getPrevItem(lastItem);
                if (lastItem == null)
                {
                    break;
                }

                if (lastItem is LevelItemLeftPivot ||
                    lastItem is LevelItemStartLeftPivot)
                {
                    foundItem = lastItem;
                }
            } while (foundItem == null);

            if (foundItem != null)
            {
                return foundItem;
            }
        }

        return null;
    }

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
        // Stars set the progress marker, preferring the parent item, unless collected by a paddle;
        // color switches always set it and also record the ball's current color as the revive
        // color.
        switch (item.type)
        {
            case Collectible.Type.Star:
                if (item.itemParent != null && item.collectMode != Collectible.CollectMode.Paddle)
                {
                    lastCollectedItem = item.itemParent;
                }
                else if (item.collectMode != Collectible.CollectMode.Paddle)
                {
                    lastCollectedItem = item;
                }
                break;
            case Collectible.Type.ColorSwitch:

                if (item.itemParent != null)
                {
                    lastCollectedItem = item.itemParent;
                }
                else
                {
                    lastCollectedItem = item;
                }
                // the switched color becomes the safe color
                lastSafeColor = activeBall.colorType;
                break;
        }
    }

    /// <summary>
    /// Endless play needs the minimum score and a percentage of the top score; a top of 200 with a
    /// target of 50 needs at least 100. Level play needs the minimum score and progress, from the
    /// last collected item or else the obstacle, of at least target/100; a target of 40 needs 0.4.
    /// </summary>
    public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
    {
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
            if (game.score >= endlessContinueMinScore 
                && game.score >= topScore*endlessContinueScoreTarget*0.01f)
            {
                return true;
            }
        }
        else
        {
            float score;
            // compare against game "score" or "distance traveled"
            if (lastCollectedItem != null)
            {
                score = LevelLayoutModel.Instance.calculateItemProgress(
                    lastCollectedItem);
            }
            else
            {
                score = LevelLayoutModel.Instance.calculateItemProgress(
                    fromObstacle);
            }


            if (game.score >= levelContinueMinScore
                && score >= (levelContinueScoreTarget*0.01f))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Delegates to the layout model using the last recorded safe position.
    /// </summary>
    public override Vector3 getSafeLocation(LevelItem hitObstacle)
    {
        return LevelLayoutModel.Instance.getSafeLocation(
            lastSafePos, hitObstacle);
    }

    /// <summary>
    /// Resets all level items, re-adds the ball if it was dropped, revives it at the hit item's
    /// spawn point or a fallback location, and restarts it resting, walking forward, with its jump
    /// count cleared and air jump on.
    /// </summary>
    public override void continueGame(LevelItem hitObstacle)
    {
		LevelItem.resetAllOnContinue();

        // revive ball where it was knocked off in the last bit of the level
        if (!activeBalls.Contains(activeBall))
        {
            activeBalls.Add(activeBall);
        }

        LevelItemEaster item = hitObstacle as LevelItemEaster;
        Vector3 safeLocation = new Vector3();
        Vector3 scale = new Vector3();
        // Items such as floating gems may not be LevelItemEaster themselves, so the parent is
        // checked instead.
        if (item == null && hitObstacle.transform.parent != null)
        {
            // for floating gems try and find it another way
            item = hitObstacle.transform.parent.GetComponent<LevelItemEaster>();
        }
        if (item != null)
        {
            if (item.spawnPoint != null)
            {
                safeLocation = item.spawnPoint.transform.position;
            }

            // Gravity is chosen first; a y-flipped item then inverts that choice.
            setSpawnGravity(item.canSpawnStandardGravity, item.canSpawnReverseGravity);

            // check the scale
            scale = item.mTransform.localScale;

            // if there was a reversed gravity flip switch
            if (scale.y < 0)
            {
                // The ball is left resting, so tapStart hands this gravity to it on the next tap.
                gravityReverse = !gravityReverse;
            }
        }

        // fallback; revive above threshold item
        if (safeLocation == default(Vector3))
        {
            safeLocation = LevelLayoutModel.Instance.getSafeLocation(
                lastSafePos, hitObstacle);
        }

        // restart
        activeBall.setColor(lastSafeColor);
        activeBall.teleport(safeLocation);

        // enable camera tracking
        gameCamera.trackObject(activeBall.gameObject);
        gameCamera.snapToPosition(activeBall.mTransform.position);
        activeBall.setResting();
        activeBall.enableModeTrail(true);
        activeBall.setWalkingDirection(true);

        // Jump count cleared and air jump allowed, just as after a landing.
        currNumJumps = 0;
        toggleAirJump(true);
    }

    /// <summary>
    /// Both allowed gives a 50% random pick; only normal gives normal; in every other case, even
    /// when neither is allowed, gravity is reversed.
    /// </summary>
    void setSpawnGravity(bool canSpawnNormalGrav, bool canSpawnReverseGrav)
    {
        if (canSpawnNormalGrav && canSpawnReverseGrav)
        {
            // randomly select gravity
            // equal chance to chose going up or down
            bool randomFlip = UnityEngine.Random.Range(0f, 1f) >= 0.5f;
            gravityReverse = randomFlip;
        }
        else if (canSpawnNormalGrav)
        {
            gravityReverse = false;
        }
        // backup is "true" / reversed.... just in case..
        else
        {
            gravityReverse = true;
        }
    }

	#endregion ColorGameController passthroughs
	#endregion IGameController passthroughs

	//--------------------------------------------------
	// Unity passthroughs
	//--------------------------------------------------

	private void OnEnable()
	{
		// Registers for managed updates only while enabled; OnDisable removes both.
		ManagedUpdateController.registerUpdate(this);
        ManagedUpdateController.registerLateUpdate(this);
	}

	private void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
        ManagedUpdateController.unregisterLateUpdate(this);
	}

	/// <summary>
	/// On the frame the ball goes from air to ground, the jump count is cleared and the landing
	/// height saved; landing at y = 3 with maxNaturalFallHeight 6 sets the camera jump range to
	/// (-3, cameraMinMaxJumpAxisPos.y).
	/// </summary>
	public void ManagedUpdate()
	{
        if (activeBall != null)
        {
            if (activeBall.getWalkingOnGround() && !lastGroundedCheck)
            {
                currNumJumps = 0;
                lastGroundedCheck = true;

                lastPlatformHeight =
                    activeBall.transform.position.y;
                // adjust jumpAxispos so camera stays steady and focused on a lower location
                gameCamera.setCameraJumpAxisRange(new Vector2(lastPlatformHeight - maxNaturalFallHeight,
                            cameraMinMaxJumpAxisPos.y));
            }
            else if (!activeBall.getWalkingOnGround())
            {
                // Leaving the ground re-arms the landing check.
                lastGroundedCheck = false;
            }
        }
	}

    // execute blocking kill in LateUpdate so that physics callback can finish
    // first
    public void ManagedLateUpdate()
    {
        // Breaks blocks queued during physics callbacks, skipping any no longer in ActiveBlocks
        // after a reset, then clears the queue.
        if (killBlocks.Count > 0)
        {
            for (int i = 0, iend = killBlocks.Count; i < iend; ++i)
            {
                if (!LevelItemPlatformerBlock.ActiveBlocks.Contains(killBlocks[i]))
                {
                    // game reset; ignore results
                    continue;
                }

                blockBroke(killBlocks[i]);
            }

            killBlocks.Clear();
        }
    }

    // IBallWalkingDelegate

    public void ballDidJump(ColorBall ball)
    {
        // A jump reported by the ball sets the count to one instead of adding to it.
        currNumJumps = 1;
    }
    // IBallWalkingDelegate


    #region IBoostGameDelegate implementations

    public void ballEnteredBoost(ColorBall ball, GameObject obj)
    {
        // Entering a boost turns off the ball's walking speed.
        ball.disableWalkSpeed();
    }

    #endregion IBoostGameDelegate implementations


    #region IGameModeQuestTriggers implementations

    /// <summary>
    /// Ball gravity is turned off for the given time.
    /// </summary>
    void disableGravity(float time)
    {
        activeBall.disableGravity(time);
    }

    /// <summary>
    /// Ignored once the game is done; event names match case-insensitively, and unknown names do
    /// nothing beyond the base handling.
    /// </summary>
    public override void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger)
    {
        if (gameDone)
        {
            return;
        }

        base.ballEnteredModeTrigger(ball, trigger);

        switch (trigger.eventName.ToLowerInvariant())
        {
            case "easter-speed-boost":
                addSpeedBoost(trigger.eventValue);
                break;
            case "easter-air-jump":
                toggleAirJump(true);
                break;
            case "easter-gravity-flip":
                // Pulls the ball up to 0.5 units toward the trigger's center before flipping
                // gravity.
                ball.transform.position = Vector3.MoveTowards(
                    ball.transform.position,
                    trigger.transform.position,
                    0.5f);
                applyGravityFlip();
                break;
            case "easter-disable-gravity":
                // The duration is read from the x of the trigger's vector.
                disableGravity(trigger.eventVector.x);
                break;
        }
    }

    /// <summary>
    /// Leaving an air-jump trigger removes the air jump it granted.
    /// </summary>
    public override void ballExitedModeTrigger(ColorBall ball, TriggerModeEvent trigger)
    {
        if (gameDone)
        {
            return;
        }

        base.ballExitedModeTrigger(ball, trigger);

        switch (trigger.eventName.ToLowerInvariant())
        {
            case "easter-air-jump":
                toggleAirJump(false);
                break;
        }
    }

    #endregion IGameModeQuestTriggers implementations

    #region IInteractableBlocksGameDelegate implementations

    /// <summary>
    /// Only the first contact counts. Its rounded normal y must equal 1, which with Mathf.Round's
    /// round-half-to-even needs y above 0.5; other hits change nothing.
    /// </summary>
    public void ballHitBlock(ColorBall ball, LevelItemPlatformerBlock item, Collision2D collision)
    {
        // check the angle of the colliion; check if it was a top or bottom hit
        // only top hit's kill vertical block
        ContactPoint2D contact = collision.contacts[0];
		if (Mathf.Round(contact.normal.y) == 1) 
		{
            // A true result means the block should break; it is queued once, only while still
            // active, and broken in ManagedLateUpdate.
            if (item.addHit(false, 1))
            {
                // add block to list of blocks to kill so it's handled in
                // LateUpdate
                if (!killBlocks.Contains(item) && LevelItemPlatformerBlock.ActiveBlocks.Contains(item))
                {
                    audioModel.Play(audioModel.ballBounceBlock);
                    killBlocks.Add(item);
                }
            }
            else
            {
                // Passed with the crack sound, so the block-break theme does not play.
                float solo = 0.0f;
                // don't play block break theme
                audioModel.Play(audioModel.blockCrack, solo);
            }

            if (item.collectOnHit != null)
            {
                // A linked collectible is auto-collected after the block's delay on every
                // qualifying hit, whether or not the block breaks.
                StartCoroutine(collectOnDelay(item.collectOnHit, item.collectDelay));
            }
		}
    }

    /// <summary>
    /// Waits the delay in scaled time, then auto-collects.
    /// </summary>
    IEnumerator collectOnDelay(Collectible collect, float delay)
    {
        yield return new WaitForSeconds(delay);

        // autoCollect when player has the given power for this skill
        collect.autoCollect();
    }

    /// <summary>
    /// Plays the break sound and kills the block, then places a pooled particle at the block's
    /// position, tinted with the block's color when recolorBlockBreak is on.
    /// </summary>
    public void blockBroke(LevelItemPlatformerBlock item)
    {
        // block is about to be killed; play sound + particles from block
        // position

        audioModel.Play(audioModel.blockBreak);
        item.forceKill();

        if (blockBreakPrefab != null)
        {
            GameObject particleObj = prefabPool.getInstance(blockBreakPrefab);
            particleObj.transform.position = item.getBlockPosition();

            if (recolorBlockBreak)
            {
                particleObj.RecolorParticles(ColorModel.getColor(
                            item.getColorType(), false));
            }
        }
    }
    #endregion IInteractableBlocksGameDelegate implementations

    /// <summary>
    /// Does nothing without a ball; otherwise toggles gravity and applies it to the ball right
    /// away.
    /// </summary>
    void applyGravityFlip()
    {
        if (activeBall == null)
        {
            return;
        }

        gravityReverse = !gravityReverse;
        activeBall.setWalkingGravityFlip(gravityReverse, false);
    }

    void addSpeedBoost(float boost)
    {
		float time = 0.5f; // more gradual speed increase
        // Eases out over half a second with no custom curve.
        Modes mode = Modes.EaseOut;
        AnimationCurve curve = null;
        activeBall.setWalkSpeedBoost(boost, time, mode, curve);
    }

    /// <summary>
    /// Does nothing without a ball.
    /// </summary>
    void toggleAirJump(bool toActive)
    {
        if (activeBall == null)
        {
            return;
        }
        activeBall.setWalkingAirJump(toActive);
    }

    #region Auto tap

    /// <summary>
    /// Loops while autoTapActive: at y ≤ 0 it taps every 0.1 s; higher up it waits 0.65 s, then
    /// taps only if y ≤ 2. A ball at y = 1.5 taps about every 0.65 s, and one at y = 3 does not
    /// tap.
    /// </summary>
    public override IEnumerator autoTapRepeat(ColorBall ball)
    {
        // default
        float fastRepeatTime = 0.1f;
        WaitForSeconds tapFastWait = new WaitForSeconds(fastRepeatTime);

        float slowRepeatTime = 0.65f;
        WaitForSeconds tapSlowWait = new WaitForSeconds(slowRepeatTime);

        autoTapActive = true;
        while (autoTapActive)
        {
            // HARDCODED: hop from anywhere below 0 vertical position on the map
            if (ball.mTransform.position.y <= 0f)
            {
                ball.addForce();
                yield return tapFastWait;
            }
            else
            {
                yield return tapSlowWait;

                if (ball.mTransform.position.y <= 2.0f)
                {
                    ball.addForce();
                }
            }
        }
        yield break;
    }
    #endregion Auto tap

    /// <summary>
    /// Uses the standard collectible spawning unchanged.
    /// </summary>
    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        itemSpawningStandard(game, item);
    }
}
