/*
 * Runs the up-down game mode, where a walking ball flips its gravity on each tap and the level is
 * laid out as a horizontal stack of items. Setup goes from setupLayoutDelegate (layout and camera
 * buffer) through activate (prefab warmup, tutorial) and setupStartItem (trigger delegates, start
 * and end items). assignCamera then starts a coroutine that makes the camera follow the ball along
 * a horizontal ray. The gravityReverse flag is shared by taps, mode triggers, auto-tap, reset and
 * continues. Taps, flip triggers and auto-tap push it to the ball through setWalkingGravityFlip,
 * while reset and continueGame only set it for the next tap. Collected stars and switchers record
 * the last safe item and color, which shouldContinue and continueGame use to respawn the ball.
 */
using System;
using System.Collections;
using Tether;
using UnityEngine;

public class GameModeControllerUpDown : GameModeController, IBallWalkingDelegate, IModeEventGameDelegate, IBoostGameDelegate
{
    /// <summary>
    /// Assigned in setupLayoutDelegate, so it holds whichever controller ran that method most
    /// recently.
    /// </summary>
    public static GameModeControllerUpDown instance;

    [Header("Audio")]
    public ModeAudioModelClassic audioModel;


    /// <summary>
    /// Set by setupStartItem only when the start item is a LevelItemStartLeftPivot, and null
    /// otherwise, so reset and endlessLevelReset skip it for other start items.
    /// </summary>
    private LevelItemStartLeftPivot startItemUpDown;
    /// <summary>
    /// Copied to the layout delegate and to the layout model or editor organizer by
    /// setupCameraBuffer, so later changes reach them only when setupLayoutDelegate runs again.
    /// </summary>
    public float obstacleCameraBuffer = 0;

    [Header("Camera Settings")]
    public float cameraFitWidth = 6f;
    /// <summary>
    /// Becomes gameCamera.rayOffsets in updateCamera, with z fixed at 0.
    /// </summary>
    public Vector2 cameraOffsets = new Vector2(0f,0f);
    public Vector2 cameraMargins = new Vector2(0f,0f);
    /// <summary>
    /// Direction of the camera's tracking ray: the camera follows the ball along the x axis from
    /// its starting position.
    /// </summary>
    Vector2 cameraDir = Vector2.right;
    /// <summary>
    /// Starts true and reset restores true, so the first tap of a fresh run applies reversed
    /// gravity without toggling it.
    /// </summary>
    bool gravityReverse = true;

    [Header("Tutorial")]
    public bool forceTutorial = false;
    public GameObject tutorialParent;
    public GameObject modeTutorialPrefab;
    /// <summary>
    /// Set in activate when the displayed level is 0, and then forces the tutorial in viewTutorial.
    /// </summary>
    private bool firstLevel;

    /// <summary>
    /// Read by shouldKillTriggerDeath and cleared by reset.
    /// </summary>
    private bool ignoreKillTriggers = false;
    /// <summary>
    /// Buffer for non-allocating overlap queries, so at most 8 colliders are returned per query.
    /// </summary>
    private Collider2D[] hitCastResults;

    [Header("Secret Level Stars")]
    private int starsChecked = 0;
    /// <summary>
    /// Gates star replacement in itemSpawning: activate clears it and beginGame sets it, so only
    /// stars spawned after the game begins can be swapped.
    /// </summary>
    private bool enableReplacement = false;
    public GameObject replaceSecretLevelStars;
    /// <summary>
    /// Each prefab here gets four pooled instances in warmupPrefabs; the array must not be null,
    /// since its Length is read directly.
    /// </summary>
    public GameObject[] prefabsToWarmup;

    /// <summary>
    /// First LevelItemEndHorizontal found under the obstacle parent; updateModeTitles uses it to
    /// place the end title.
    /// </summary>
    private LevelItemEndHorizontal endItemHorizontal;


    public override void setupLayoutDelegate()
    {
        GameModeControllerUpDown.instance = this;

        // The delegate must be assigned before setupCameraBuffer, because that method only pushes
        // the buffer when the delegate is a LevelLayoutDelegateStackHorizontal.
        this.layoutDelegate = new LevelLayoutDelegateStackHorizontal();
        this.setupCameraBuffer();
    }

    public override void beginGame()
    {
        base.beginGame();
        // Set after base.beginGame, so stars spawned while the game is still being set up keep
        // their normal look.
        this.enableReplacement = true;
    }

    public override void reset()
    {
        base.reset();
        
        // Turns the start item back on for the new attempt, if this level has an up-down start
        // item.
        if (startItemUpDown != null)
        {
            startItemUpDown.gameObject.Activate();
        }

        // Restarting the count means the secret-level star comparison in suppressSecretLevelStar
        // starts again from the first star.
        this.starsChecked = 0;
        this.ignoreKillTriggers = false;

        this.gravityReverse = true;
    }

    private void setupCameraBuffer()
    {
        if (this.layoutDelegate is LevelLayoutDelegateStackHorizontal)
        {
            LevelLayoutDelegateStackHorizontal horizStacker = (LevelLayoutDelegateStackHorizontal)this.layoutDelegate;
            horizStacker.obstacleCameraBuffer = this.obstacleCameraBuffer;
        }

        // The layout model takes priority: when it exists, the editor organizer does not receive
        // the buffer.
        if(LevelLayoutModel.Instance != null)
        {
            LevelLayoutModel.Instance.inRangeBuffer = obstacleCameraBuffer;
        }
        else if(LevelEditorOrganizer.Instance != null)
        {
            LevelEditorOrganizer.Instance.inRangeBuffer = obstacleCameraBuffer;
        }
    }

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);

        this.warmupPrefabs();

        // Cleared here so no replacement happens until beginGame turns it on again.
        this.enableReplacement = false;

        // For killing items when certain ones are collected
        if (this.hitCastResults == null)
        {
            // Allocated only once and reused across later activations.
            this.hitCastResults = new Collider2D[8];
        }
        
        if(AppModel.ActiveDisplayLevel == 0)
        {
            this.firstLevel = true;
        }

        // Runs after firstLevel is set, so level 0 always gets the tutorial when a prefab is
        // assigned.
        this.viewTutorial();
    }

    public override void endlessLevelReset()
    {
        base.endlessLevelReset();

        if (startItemUpDown != null)
        {
            // After an endless reset, the start item refreshes its colors through colorCorrection.
            startItemUpDown.colorCorrection();
        }
    }

    protected override void warmupPrefabs()
    {
        base.warmupPrefabs();

        for (int i = 0; i < this.prefabsToWarmup.Length; i++)
        {
            GameObject prefab = prefabsToWarmup[i];
            this.prefabPool.warmup(prefab, 4);
        }
    }

    /// <summary>
    /// Returns true when the tap was used: starting a resting ball, or flipping gravity while it
    /// walks on the ground. A tap with no ball, or with the ball in the air, returns false.
    /// </summary>
    public override bool tapStart(Vector2 inputPos)
    {
        if (this.activeBall == null)
        {
            return false;
        }

        // The first tap from rest applies the stored flag without toggling it, then starts the
        // walk with this controller as the walking delegate.
        if (activeBall.getState() == ColorBall.BallState.Resting)
        {
            this.activeBall.setWalkingGravityFlip(this.gravityReverse);
            audioModel.Play(audioModel.tapBall);
            this.activeBall.startWalking(true, this);
            this.spawnTapFX(this.activeBall);
            return true;
        }
        
        // Gravity flips only while the ball is on the ground, so taps in mid-air are ignored.
        if(activeBall.getWalkingOnGround())
        {
            this.gravityReverse = !this.gravityReverse;
            this.activeBall.setWalkingGravityFlip(this.gravityReverse);
            audioModel.Play(audioModel.tapBall);
            this.spawnTapFX(this.activeBall);

            // A ground flip also moves the safe respawn point forward, but only when the ball's
            // position is further than the stored one, so it never moves back.
            if (this.isNewPositionFurther(this.lastSafePos, this.activeBall.mTransform.position))
            {
                this.lastSafePos = this.activeBall.mTransform.position;
            }

            return true;
        }

        return false;
    }

    public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
    {
        // Allow the ball to survive "kill triggers" while it is being overridden.
        return !this.ignoreKillTriggers;
    }

    private void clearNearestSwitcher(LevelItem fromItem)
    {
        // Find the nearest switcher and remove it
        Vector3 ballPos3 = this.activeBall.getPosition();
        Vector2 ballPos = new Vector2(ballPos3.x, ballPos3.y);
        float searchRadius = 1f;
        int searchMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
        int colliderCount = Physics2D.OverlapCircleNonAlloc(ballPos, searchRadius, this.hitCastResults, searchMask);
        if (colliderCount > 0)
        {
            for (int i = 0; i < colliderCount; i++)
            {
                Collider2D hitCast = this.hitCastResults[i];
                CollectibleTrigger collTrigger = hitCast.GetComponent<CollectibleTrigger>();
                if (collTrigger != null)
                {
                    Collectible collectible = collTrigger.parent;
                    if(collectible.type == Collectible.Type.ColorSwitch)
                    {
                        collectible.despawnItem();
                        collectible.autoSpawn = false;
                    }
                }
            }
        }

        // Turn off nearby switchers from the item that our ball is currently in
        if (fromItem != null)
        {
            float bufferSize = 0.5f;
            if (fromItem is LevelItemLeftPivot)
            {
                ((LevelItemLeftPivot)fromItem).disableSwitcherNear(this.activeBall.getPosition(), this.activeBall.getSize() + bufferSize);
            }
        }
    }

    private LevelItem findNextItem(LevelItem fromItem)
    {
        LevelItem nextItem = null;

        ILevelItemManager layoutManager = null;
        if(LevelLayoutModel.Instance != null)
        {
            layoutManager = LevelLayoutModel.Instance;
        }
        else if(LevelEditorOrganizer.Instance != null)
        {
            layoutManager = LevelEditorOrganizer.Instance;
        }

        if (layoutManager != null)
        {
            // Snap back to the next pivot point for this mode
            LevelItem tracker = fromItem;
            do
            {
                tracker = layoutManager.getNextItem(tracker);
                if (tracker == null)
                {
                    break;
                }

                if (tracker is LevelItemLeftPivot || tracker is LevelItemEnd)
                {
                    nextItem = tracker;
                }
            } while (nextItem == null);

            if(nextItem != null)
            {
                return nextItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks backward from fromItem through getPrevItem until it finds a LevelItemLeftPivot or
    /// LevelItemStartLeftPivot. It returns null when neither layout manager exists or when the
    /// start of the list is reached first. endlessItemSpawned then checks whether the found item is
    /// a LevelItemUpDown.
    /// </summary>
    private LevelItem findPreviousItem(LevelItem fromItem)
    {
        LevelItem nextItem = null;

        // Same manager choice as setupCameraBuffer: the layout model first, then the editor
        // organizer.
        ILevelItemManager layoutManager = null;
        if (LevelLayoutModel.Instance != null)
        {
            layoutManager = LevelLayoutModel.Instance;
        }
        else if (LevelEditorOrganizer.Instance != null)
        {
            layoutManager = LevelEditorOrganizer.Instance;
        }

        if (layoutManager != null)
        {
            // Snap back to the previous pivot point for this mode
            LevelItem tracker = fromItem;
            do
            {
                tracker = layoutManager.getPrevItem(tracker);
                if (tracker == null)
                {
                    break;
                }

                if (tracker is LevelItemLeftPivot || tracker is LevelItemStartLeftPivot)
                {
                    nextItem = tracker;
                }
            } while (nextItem == null);

            if (nextItem != null)
            {
                return nextItem;
            }
        }

        return null;
    }

    public override void setupStartItem(GameObject obstacleParent)
    {
        // Registers this controller with the three trigger types before the start and end items
        // are gathered.
        TriggerModeEvent.setAllDelegates(this);
        TriggerForcedBounce.setAllDelegates(this);
        TriggerBoostPower.setAllDelegates(this);

        // Cleared first, so a parent with no start item leaves both fields null rather than
        // holding the previous level's items.
        this.startItem = null;
        this.endItem = null;

        LevelItemStart[] iStarts = obstacleParent.GetComponentsInChildren<LevelItemStart>();
        if (iStarts != null)
        {
            // Only the first LevelItemStart found is used; the loop breaks after one.
            foreach (LevelItemStart one in iStarts)
            {
                this.startItem = one;
                // The start item's endlessForceSwitch value becomes the starting color.
                this.startColor = one.endlessForceSwitch;
                break;
            }
        }

        if(this.startItem is LevelItemStartLeftPivot)
        {
            this.startItemUpDown = (LevelItemStartLeftPivot)this.startItem;
        }
        else
        {
            this.startItemUpDown = null;
        }

        LevelItemEndHorizontal[] iEndsHoriz = obstacleParent.GetComponentsInChildren<LevelItemEndHorizontal>();
        if (iEndsHoriz != null)
        {
            // As with the start item, only the first horizontal end item is kept.
            foreach (LevelItemEndHorizontal one in iEndsHoriz)
            {
                this.endItemHorizontal = one;
                break;
            }
        }
    }

    /// <summary>
    /// Binds the mode-event, forced-bounce and boost triggers inside a newly spawned endless item
    /// to this controller. Mode events and boosts are also reset so they can fire again, while
    /// bounces only get the delegate.
    /// </summary>
    public override void endlessItemSpawned(LevelItem newItem)
    {
        TriggerModeEvent[] modeEvents = newItem.GetComponentsInChildren<TriggerModeEvent>();
        for(int i = 0; i < modeEvents.Length; i++)
        {
            modeEvents[i].setGameDelegate(this);
            modeEvents[i].reset();
        }

        TriggerForcedBounce[] bounces = newItem.GetComponentsInChildren<TriggerForcedBounce>();
        for(int i = 0; i < bounces.Length; i++)
        {
            bounces[i].setGameDelegate(this);
        }

        TriggerBoostPower[] boosters = newItem.GetComponentsInChildren<TriggerBoostPower>();
        for (int i = 0; i < boosters.Length; i++)
        {
            boosters[i].setGameDelegate(this);
            boosters[i].resetBoost();
        }

        if(newItem is LevelItemUpDown)
        {
            LevelItemUpDown lItemUpDown = (LevelItemUpDown)newItem;

            // Check the previous up down component to see if it's shaft is larger than ours or not
            // The bigger shaft needs to be up, since our gravity swap event will trigger at the start of
            // our shaft, not the middle of it.
            LevelItem prevItem = findPreviousItem(lItemUpDown);
            if(prevItem is LevelItemUpDown)
            {
                LevelItemUpDown pItemUpDown = (LevelItemUpDown)prevItem;
                // Only a smaller item is re-oriented: with previous height 4 and new height 2, the
                // new item copies the previous scale. If the previous item exits at the bottom,
                // the y scale is negated, so (1, 1, 1) becomes (1, -1, 1). Equal or larger heights
                // keep their own scale.
                if(lItemUpDown.obstacleHeight < pItemUpDown.obstacleHeight)
                {
                    if (pItemUpDown.bottomExit == false)
                    {
                        lItemUpDown.transform.localScale = pItemUpDown.transform.localScale;
                    }
                    else
                    {
                        Vector3 flipped = pItemUpDown.transform.localScale;
                        flipped.y = -flipped.y;
                        lItemUpDown.transform.localScale = flipped;
                    }
                }
            }
        }
    }

    /// <summary>
    /// In endless mode, the level titles are hidden and a fresh endless title is shown with empty
    /// text and 0 at the start item. In level mode, start and end titles are created or hidden
    /// according to showTitleStart and showTitleEnd.
    /// </summary>
    public override void updateModeTitles()
    {
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            // Titles can confuse people in endless mode, so don't allow them
            if(this.modeTitleStart != null)
            {
                this.modeTitleStart.gameObject.Deactivate();
            }
            if(this.modeTitleEnd != null)
            {
                this.modeTitleEnd.gameObject.Deactivate();
            }

            if (this.endlessTitlePrefab != null)
            {
                // Each call instantiates a new title object and replaces the stored reference.
                GameObject startTitle = GameObject.Instantiate<GameObject>(this.endlessTitlePrefab);
                this.modeTitleStart = startTitle.GetComponent<ModeTitleView>();
                this.modeTitleStart.show(string.Empty, 0);

                if (this.startItem != null)
                {
                    this.startItem.hideTitle();
                    this.modeTitleStart.transform.position = this.startItem.getTitlePosition();
                }
            }
        }
        else if (this.levelTitlePrefab != null)
        {
            if (this.showTitleStart == true)
            {
                GameObject startTitle = GameObject.Instantiate<GameObject>(this.levelTitlePrefab);
                this.modeTitleStart = startTitle.GetComponent<ModeTitleView>();
                this.modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);

                if (this.startItem != null)
                {
                    this.startItem.hideTitle();
                    this.modeTitleStart.transform.position = this.startItem.getTitlePosition();
                }
            }
            else if (this.modeTitleStart != null)
            {
                this.modeTitleStart.gameObject.Deactivate();
            }
            
            if (this.showTitleEnd == true)
            {
                GameObject endTitle = GameObject.Instantiate<GameObject>(this.levelTitlePrefab);
                this.modeTitleEnd = endTitle.GetComponent<ModeTitleView>();
                this.modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);

                // Without a horizontal end item, the end title stays where the prefab instance was
                // created.
                if (this.endItemHorizontal != null)
                {
                    this.modeTitleEnd.transform.position = this.endItemHorizontal.getTitlePosition();
                }
            }
            else if (this.modeTitleEnd != null)
            {
                this.modeTitleEnd.gameObject.Deactivate();
            }
        }
    }

    public override void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);

        // Camera needs to wait a frame before it can snap locations.
        StartCoroutine(updateCamera());
    }

    /// <summary>
    /// Turns off the camera boundary, applies the fit width and margins, and tracks along a
    /// horizontal ray. The ray starts at the ball, or at the origin when there is no ball yet.
    /// </summary>
    IEnumerator updateCamera()
    {
        this.gameCamera.enableBoundary(false);
        this.gameCamera.setCustomWidth(this.cameraFitWidth);
        this.gameCamera.setExtraBoundaryMargins(this.cameraMargins);
        gameCamera.updateBoundaries();

        this.gameCamera.rayOffsets = new Vector3(this.cameraOffsets.x, this.cameraOffsets.y, 0f);

        this.gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);
        if(this.activeBall != null)
        {
            this.gameCamera.setTrackingRay(activeBall.getPosition(), cameraDir);
        }
        else
        {
            this.gameCamera.setTrackingRay(Vector3.zero, cameraDir);
        }

        yield return null;

        // Runs one frame after the setup above, once the camera has been able to snap into place.
        this.gameCamera.enableKill();
    }

    private void viewTutorial()
    {
        if(this.modeTutorialPrefab != null)
        {
            // Shows the tutorial when it is forced, when the UpDown checkpoint is not yet set in
            // settings, or on the first level.
            if(this.forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.UpDown) || this.firstLevel)
            {
                this.tutorialParent = Instantiate<GameObject>(this.modeTutorialPrefab);
            }
        }
    }

    /// <summary>
    /// Reuses the existing ball or spawns one, and stops any auto-tap. For the first ball, it
    /// clears the last collected item, records a safe position, and sets the start color and
    /// position. Every call leaves the ball resting with its mode trail on.
    /// </summary>
    public override void trackBall(bool firstBall)
    {
        if (this.activeBall == null)
        {
            this.activeBall = this.spawnNewBall();
        }
        else
        {
            this.activeBall.Activate();
        }

        this.stopAutoTap();

        if (firstBall == true)
        {
            this.lastCollectedItem = null;
            this.lastSafePos = this.activeBall.mTransform.position;
            // Uses the start color without look-ahead; the same value becomes the color restored
            // on continue until a switcher is collected.
            this.lastSafeColor = this.getStartColorNoLookAhead();
            this.activeBall.setColor(this.lastSafeColor);
            this.activeBall.teleport(this.getBallStartPosition());
        }


        this.activeBall.setResting();
        this.activeBall.enableModeTrail(true);
    }

    /// <summary>
    /// A secret-level star with collectCount 2 adds one cookie for the active mode, for example 1
    /// becomes 2. Every call returns true.
    /// </summary>
    public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        if (AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret && item.type == Collectible.Type.Star && item.collectCount == 2)
        {
            int count = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);
            ProgressModel.Instance.setCookieCount(AppModel.ActiveMode, count + 1);
        
        }

        return true;
    }

    /**
     * If star was collected before, replace it with the medal.
     * */
    GameObject replaceThis(Collectible item)
    {
        // Swaps an item only when it has a level flag other than Locked, that flag is already
        // saved for this mode, difficulty and level, and a replacement prefab is set.
        if (item.levelFlag != ProgressModel.LevelStatus.Locked
            && ProgressModel.Instance.getLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, item.levelFlag)
            && item.replaceIfCollected != null)
        {
            return item.replaceIfCollected;
        }

        return null;
    }

    /**
     * In secret levels, only 1 star is worth collecting,
     * So instead of hiding these levels and confusing users, replace the
     * stars after the first with bubbles.
     * */
    bool suppressSecretLevelStar(Collectible item)
    {
        // Each qualifying star raises starsChecked, and stars are suppressed while starsChecked
        // does not exceed the cookie count. With a cookie count of 1, the first star is suppressed
        // (1 ≤ 1) and the second is not (2 ≤ 1 fails).
        if (AppModel.ActiveDifficulty == GameModeModel.LevelDifficulty.Secret && item.type == Collectible.Type.Star && item.collectCount == 2)
        {
            this.starsChecked++;
            int count = ProgressModel.Instance.getCookieCount(AppModel.ActiveMode);
            if (this.starsChecked <= count)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only stars in non-endless modes are handled. A star may become a medal (already collected)
    /// or a bubble (secret-level star beyond the earned count), or it is shown normally.
    /// </summary>
    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        if (item.type != Collectible.Type.Star)
        {
            return;
        }

        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            return;
        }

        GameObject newObject = null;
        if (this.enableReplacement)
        {
            newObject = this.replaceThis(item);
            // The medal check comes first; the secret-level bubble is used only when no medal
            // replacement applies.
            if (newObject == null && this.suppressSecretLevelStar(item))
            {
                newObject = this.replaceSecretLevelStars;
            }
        }

        if (newObject != null)
        {
            // The static override flag is raised only around the swap and lowered right after it.
            Collectible.isOverriding = true;
            // Ordinary stars lose their colliders, while stars that carry an end goal keep theirs
            // so the goal still triggers.
            if (item.gameObject.GetComponentInChildren<TriggerEndGoal>() == null)
            {
                item.enableColliders(false);
            }
            else
            {
                item.enableColliders(true);
                
                // Prevent end goals from causing the bubble to disappear.
                item.collectCount = 0;
            }
            
            item.enableRenderers(false);

            // The replacement comes from the prefab pool and is attached through setOverrideItem
            // with the values true and 0.25.
            GameObject newStar = this.prefabPool.getInstance(newObject);
            item.setOverrideItem(newStar, true, 0.25f);
            newStar.GetComponent<Collectible>().enableRenderers(true);
            Collectible.isOverriding = false;
        }
        else
        {
            // A normally shown star with collectCount 0 becomes 2, which is the value the
            // secret-level checks in collectItem and suppressSecretLevelStar look for.
            if (item.collectCount == 0)
            {
                item.collectCount = 2;
            }
            item.enableColliders(true);
            item.enableRenderers(true);
        }
    }

    /// <summary>
    /// Both stars and switchers record their parent item when they have one, or otherwise
    /// themselves, and shouldContinue then measures progress from that item.
    /// </summary>
    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // Keep track of collected stars and color changers to respawn from that spot during a continue
        switch (item.type)
        {
            case Collectible.Type.Star:
                if (item.itemParent != null)
                {
                    this.lastCollectedItem = item.itemParent;
                }
                else
                {
                    this.lastCollectedItem = item;
                }
                break;
            case Collectible.Type.ColorSwitch:
                if (item.itemParent != null)
                {
                    this.lastCollectedItem = item.itemParent;
                }
                else
                {
                    this.lastCollectedItem = item;
                }

                // Since switchers already correct your color, you can
                // always respawn near those.
                this.lastSafeColor = this.activeBall.colorType;
                break;
            default:
                // Other items don't matter
                break;
        }
    }

    /// <summary>
    /// Endless mode needs both thresholds: with a top score of 200 and a target of 50, the score
    /// must reach 100 and also the minimum score. In level mode, progress comes from the last
    /// collected item, or from the obstacle that was hit, and is compared to the target times 0.01.
    /// A target of 40, for example, needs progress of at least 0.4.
    /// </summary>
    public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
    
        // Endless continue has two components, you have to reach a min score, and achieve a target percentage of the
        // score you reached in your top session.
    {
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
            if (game.score >= this.endlessContinueMinScore 
                && game.score >= topScore * this.endlessContinueScoreTarget * 0.01f)
            {
                return true;
            }
        }
        else
        {
            // Level mode continue is defined by a minimum level completion percentage
            // where other modes are defined by a raw score the ball reached
            float levelProgress;

            if(this.lastCollectedItem != null)
            {
                levelProgress = LevelLayoutModel.Instance.calculateItemProgress(lastCollectedItem);
            }
            else
            {
                levelProgress = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
            }

            if (game.score >= this.levelContinueMinScore
                && levelProgress >= this.levelContinueScoreTarget * 0.01f)
            {
                return true;
            }
        }

        return false;
    }

    public override Vector3 getSafeLocation(LevelItem hitObstacle)
    {
        // The layout model picks the position from the stored safe position and the item that was
        // hit.
        return LevelLayoutModel.Instance.getSafeLocation(this.lastSafePos, hitObstacle);
    }

    /// <summary>
    /// Resets death flags and puts the ball back in the active list. It chooses gravity and a spawn
    /// point from the up-down item that was hit, or falls back to the safe location, then restores
    /// the safe color and snaps the camera to the ball.
    /// </summary>
    public override void continueGame(LevelItem hitObstacle)
    {
        // Make sure death flags are all reset (switchers we ran over and nuked from orbit)
        LevelItem.resetAllOnContinue();

        // The Contains check prevents the ball being added twice.
        if (!this.activeBalls.Contains(this.activeBall))
        {
            this.activeBalls.Add(this.activeBall);
        }

        LevelItemUpDown upDownItem = (hitObstacle as LevelItemUpDown);
        Vector3 newPos = new Vector3(), newScale = new Vector3();
        if(upDownItem != null)
        {
            if(upDownItem.spawnPoint != null)
            {
                newPos = upDownItem.spawnPoint.transform.position;
            }

            this.setSpawnGravity(upDownItem.canSpawnStandardGravity, upDownItem.canSpawnReverseGravity);

            newScale = upDownItem.mTransform.localScale;

            // A flipped item inverts the chosen gravity: if setSpawnGravity picks false and the
            // item's y scale is -1, gravity becomes reversed.
            if (newScale.y < 0)
            {
                    this.gravityReverse = !this.gravityReverse;
            }
        }

        // A zero vector means no spawn point was found, so a spawn point exactly at the origin
        // also falls back to the safe location.
        if (newPos == default(Vector3))
        {
            newPos = LevelLayoutModel.Instance.getSafeLocation(this.lastSafePos, hitObstacle);
        }

        this.activeBall.setColor(lastSafeColor);
        this.activeBall.teleport(newPos);

        this.gameCamera.trackObject(activeBall.gameObject);

        this.gameCamera.snapToPosition(this.activeBall.mTransform.position);
        this.activeBall.setResting();
        this.activeBall.enableModeTrail(true);

        // The ball always restarts walking in the same direction.
        this.activeBall.setWalkingDirection(true);
    }

    /// <summary>
    /// When both gravities are allowed, one is picked at random, half the time each. When only
    /// normal gravity is allowed, reversal is off. In every other case, including neither allowed,
    /// gravity is reversed.
    /// </summary>
    private void setSpawnGravity(bool canSpawnNormalGrav, bool canSpawnReverseGrav)
    {
        if (canSpawnNormalGrav && canSpawnReverseGrav)
        {
            bool random = UnityEngine.Random.Range(0f, 1f) >= 0.5f;
            this.gravityReverse = random;
        } 
        else if (canSpawnNormalGrav)
        {
            this.gravityReverse = false;
        } 
        else
        {
            this.gravityReverse = true;
        }
    }

    // Modes are able to explicitly define what to do when the ball
    // makes contact with the ground.
    public void ballDidJump(ColorBall ball)
    {
    }

    public void ballEnteredBoost(ColorBall ball, GameObject obj)
    {
        // Entering a boost turns off the ball's walk speed.
        ball.disableWalkSpeed();
    }

    public override void ballEnteredModeTrigger(ColorBall ball, TriggerModeEvent trigger)
    {
        // Triggers are ignored once the game is done. Event names are matched case-insensitively,
        // and unknown names do nothing beyond the base handling.
        if (gameDone)
        {
            return;
        }

        base.ballEnteredModeTrigger(ball, trigger);

        switch (trigger.eventName.ToLowerInvariant())
        {
            case "updown-speed-boost": // eventValue is a float
                this.addSpeedBoost(trigger.eventValue);
                break;
            case "updown-air-jump":
                this.toggleAirJump(true);
                break;
            case "updown-gravity-flip":
                // Snap the ball to the tap point to get more gravity flips
                ball.transform.position = Vector3.MoveTowards(ball.transform.position, trigger.transform.position, 0.5f);
                this.applyGravityFlip();
                break;
            case "updown-disable-gravity":
                // The x component of the trigger's vector is passed as the time for the gravity
                // pause.
                this.disableGravity(trigger.eventVector.x);
                break;
            default:
                // Unknown command
                break;
        };
    }

    public override void ballExitedModeTrigger(ColorBall ball, TriggerModeEvent trigger)
    {
        if (gameDone)
        {
            return;
        }

        base.ballExitedModeTrigger(ball, trigger);

        // Only air-jump needs an exit action: leaving its trigger turns air jumps off again.
        switch (trigger.eventName.ToLowerInvariant())
        {
            case "updown-air-jump":
                this.toggleAirJump(false);
                break;
        };
    }

    /// <summary>
    /// Flips the shared flag and applies it to the ball, like a ground tap but without the
    /// on-ground check, audio, effects or any safe-position update.
    /// </summary>
    private void applyGravityFlip()
    {
        if (this.activeBall == null)
        {
            return;
        }

        this.gravityReverse = !this.gravityReverse;

        this.activeBall.setWalkingGravityFlip(this.gravityReverse);
    }

    private void addSpeedBoost(float boost)
    {
        // The boost eases out over half a second with no custom curve.
        float boostTime = 0.5f;
        Anim.Modes boostMode = Anim.Modes.EaseOut;
        AnimationCurve boostCurve = null;

        this.activeBall.setWalkSpeedBoost(boost, boostTime, boostMode, boostCurve);
    }

    private void toggleAirJump(bool toActive)
    {
        if (this.activeBall == null)
        {
            return;
        }

        this.activeBall.setWalkingAirJump(toActive);
    }

    private void disableGravity(float time)
    {
        this.activeBall.disableGravity(time);
    }

    #region IAutoTapGameDelegate

    /// <summary>
    /// While auto-tap stays active, it flips gravity and spawns tap effects every half second.
    /// Unlike tapStart, it does not check for ground contact or play audio.
    /// </summary>
    public override IEnumerator autoTapRepeat(ColorBall ball)
    {
        float fastRepeatTime = 0.5f;
        WaitForSeconds tapFastWait = new WaitForSeconds(fastRepeatTime);

        this.autoTapActive = true;
        while (autoTapActive)
        {
            this.gravityReverse = !this.gravityReverse;

            this.activeBall.setWalkingGravityFlip(this.gravityReverse);
            this.spawnTapFX(this.activeBall);

            yield return tapFastWait;
        }
    }

    #endregion
}
