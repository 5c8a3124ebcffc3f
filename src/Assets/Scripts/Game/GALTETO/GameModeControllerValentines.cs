/*
 * Runs a brick-breaking round where the ball waits at a spawn point, is launched by a tap and
 * breaks bricks it hits. Collision callbacks only queue bricks that should break in killBricks.
 * ManagedLateUpdate later breaks them in one pass, may drop a chasing star, and then either
 * completes the level or moves the ball to the next spawn point with a new color. The shared
 * counters bricksMax and bricksRemain are set in reset, lowered in brickBroke, and compared in
 * shouldContinue to decide whether a continue is allowed. currSpawn cycles through
 * ValentinesSpawnPoint.spawnPoints and skips points that have no active targets.
 */
using Tether;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GameModeControllerValentines :  GameModeController, IManagedLateUpdate, IBoostGameDelegate, ITeleportGameDelegate, ICollideGameDelegate {
    //Variables
    //=====================================
    public static GameModeControllerValentines instance;
    [Header("Audio")]
    public ModeAudioModelValentines audioModel;
    GameTimerView timerView;
    [Header("Tutorial")]
    public bool forceTutorial = false;
    public GameObject modeTutorialPrefab;
    GameObject tutorialParent;
    AlertDialog modeTutorial;
    [Header("Aim Line")]
    public GameObject aimFXPrefab;
    GameObject aimFXParent;
    ParticleSystem aimFXParticles;
    [Header("Visual FX")]
    public GameObject brickBreakPrefab;
    /// <summary>
    /// Random gap range in seconds between break sounds within one late-update pass. With the
    /// defaults, three bricks sound at 0, then about 0.1, then about 0.25.
    /// </summary>
    public Vector2 multiBrickAudioDelays = new Vector2(0.05f, 0.2f);
    /// <summary>
    /// Queue of bricks to break, filled by ballHitBrick during collisions and drained and cleared
    /// in ManagedLateUpdate.
    /// </summary>
    List<LevelItemBrick> killBricks;
    /// <summary>
    /// Counts only bricks that are neither boundary nor internal boundary, matching the count taken
    /// in reset. Reaching zero ends the level.
    /// </summary>
    int bricksRemain;
    int bricksMax;
    /// <summary>
    /// Index into ValentinesSpawnPoint.spawnPoints. It only grows here and wraps back to 0 inside
    /// getSpawnPoint.
    /// </summary>
    int currSpawn;
    /// <summary>
    /// A value of 0 in dropRate or currDropChance means "not yet set", so each is filled lazily in
    /// spawnStuffFromBrick. currDropChance is a percent that climbs after each miss and falls back
    /// to dropRate after a drop.
    /// </summary>
    int dropRate = 0;
    int currDropChance = 0;
    public AnimationCurve powerupChanceRamp;
    [Header("Camera Settings")]
    public float cameraStartEndPosition = 0.5f;
    /// <summary>
    /// Together with cameraFitYMinMax, this sets the fixed camera frame built in
    /// updateCameraBounds.
    /// </summary>
    public float cameraFitWidth = 8f;
    public Vector2 cameraFitYMinMax = new Vector2(-3, 10f);
    [Tooltip("First value = starting chance to spawn a star from a node, Second value = final % chance to spawn a star from a node")]
    public Vector2 powerupChance = new Vector2(10f, 30f);
    [Tooltip("Time to ramp from powerupChange Min to Max, following the curve below (linear if no curve)")]
    public float powerupChanceRampTime = 60f;
    public bool powerupChanceReset = false;

    public bool recolorBrickBreak = true;

    /// <summary>
    /// Counts spawn points skipped in one search. Callers zero it before calling getSpawnPoint,
    /// which gives up at 25.
    /// </summary>
    int runawayCounter;

    //Functions
    //=====================================
    protected override void init() {
        instance = this;
        base.init();
        // The queue must exist before the next line routes brick collisions to this controller.
        killBricks = new List<LevelItemBrick>(4);
        LevelItemBrick.setAllDelegates(this);
        setupAimFX();
    }

    void OnEnable() {
        // Registration lasts only while the component is enabled, so queued bricks are processed
        // only then.
        ManagedUpdateController.registerLateUpdate(this);
    }

    void OnDisable() {
        ManagedUpdateController.unregisterLateUpdate(this);
    }

    //React to being activated
    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam) {
        base.activate(newDel, cam);
        warmupPrefabs();
        viewTutorial();
    }

    //Setup tutorial dialog if necessary
    void viewTutorial() {
        if(modeTutorialPrefab != null) {
            // The tutorial appears when forced, or when the Brick mode checkpoint check returns
            // false.
            if(forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.Brick, true)) {
                tutorialParent = Instantiate(modeTutorialPrefab);
                // Falls back to the object tagged "UI Parent". If neither exists, the tutorial is
                // parented to null and sits at the scene root.
                if(UIParent == null) {
                    GameObject parent = GameObject.FindGameObjectWithTag("UI Parent");
                    if(parent != null) {
                        UIParent = parent.transform;
                    }
                }
                tutorialParent.transform.SetParent(UIParent, false);
                modeTutorial = tutorialParent.GetComponent<AlertDialog>();
            }
        }
    }
    protected override void warmupPrefabs() {
        base.warmupPrefabs();

        prefabPool.warmup(brickBreakPrefab, 4);
    }

    /// <summary>
    /// Deactivates pooled instances of each star-schedule prefab, so stars from an earlier run are
    /// gone after reset.
    /// </summary>
    void cleanupPrefabs() {
        foreach(StarScheduleEntry prefabEntry in starSchedule) {
            prefabPool.deactivateAll(prefabEntry.prefab);
        }
    }

    //Camera needs to be sized and moved to the top
    public override void assignCamera(ColorSwitchCamera cam) {
        base.assignCamera(cam);
        StartCoroutine(updateCameraBounds());
    }

    /// <summary>
    /// The frame spans the Y range exactly. With (-3, 10) the height is 13 and the centre offset is
    /// -3 + 6.5 = 3.5. Kill is enabled only after one frame, once the requested boundary update has
    /// had a chance to run.
    /// </summary>
    IEnumerator updateCameraBounds() {
        gameCamera.enableBoundary(false);
        gameCamera.fixedFrameWidth = cameraFitWidth;
        gameCamera.fixedFrameHeight = cameraFitYMinMax.y - cameraFitYMinMax.x;
        gameCamera.fixedOffset = new Vector3(0f, cameraFitYMinMax.x + (gameCamera.fixedFrameHeight * 0.5f), 0f);
        gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Fixed);
        gameCamera.requestBoundaryUpdate();
        yield return null;
        gameCamera.enableKill();
    }

    /// <summary>
    /// Stores the timer view and shows a score of 0 without calling the base implementation.
    /// </summary>
    public override void prepareTimer(GameTimerView newTimerView) {
        timerView = newTimerView;
        if(timerView != null) {
            timerView.setScore(0, false);
        }
    }

    /// <summary>
    /// The start color comes from the start item's endlessForceSwitch, or Blue if there is none,
    /// and is resolved through the base no-lookahead path.
    /// </summary>
    protected override ColorModel.Preset getStartColorWithLookAhead() {
        if(startItem != null) {
            startColor = startItem.endlessForceSwitch;
        }
        else {
            startColor = ColorModel.Preset.Blue;
        }
        return base.getStartColorNoLookAhead();
    }

    public override void reset() {
        base.reset();
        resetModeTitles();
        cleanupPrefabs();
        
        // Outer boundary bricks are neither counted nor reset. Internal boundaries are reset but
        // not counted, which matches brickBroke skipping the decrement for them.
        bricksMax = 0;
        foreach(LevelItemBrick brick in LevelItemBrick.ActiveBricks) {
            brick.setupDelegate(this);
            if(!brick.isBoundary) {
                if(!brick.isInternalBoundary) {
                    bricksMax++;
                }
                brick.reset();
            }
        }
        bricksRemain = bricksMax;
        // Spawn points and the spawn index are rewound together, so the first ball starts from
        // point 0.
        ValentinesSpawnPoint.ResetSpawnPoints();
        currSpawn = 0;
    }

    /// <summary>
    /// Endless mode always deactivates both titles. Other modes show or hide each one from its own
    /// flag.
    /// </summary>
    void resetModeTitles() {
        if(GameModeModel.isEndless(AppModel.ActiveMode)) {
            if(modeTitleStart != null) {
                modeTitleStart.gameObject.Deactivate();
            }
            if(modeTitleEnd != null) {
                modeTitleEnd.gameObject.Deactivate();
            }
        }
        else {
            if(modeTitleStart != null) {
                if(showTitleStart) {
                    modeTitleStart.gameObject.Activate();
                    modeTitleStart.unhide();
                }
                else {
                    modeTitleStart.hide(false);
                }
            }
            if(modeTitleEnd != null) {
                if(showTitleEnd) {
                    modeTitleEnd.gameObject.Activate();
                    modeTitleEnd.unhide();
                }
                else {
                    modeTitleEnd.hide(false);
                }
            }
        }
    }

    public override void beginGame() {
        // trackBall(true) places the ball at the first usable spawn point before the simulation
        // starts.
        trackBall(true);
        gameActive = true;
        gameStarted = true;
        activeBall.startSimulation();
    }

    #region Level Finish
    public override void levelFailed() {
        failLevel();
    }

    /// <summary>
    /// Stars are cleared whatever the answer. Example: 40 bricks with 10 left gives 0.75, and with
    /// a target of 70 (0.70) the continue is allowed. With no counted bricks the fraction is 0.
    /// </summary>
    public override bool shouldContinue(GameSession game, LevelItem fromObstacle) {
        clearStars();
        float currPct = 0f;
        if(bricksMax > 0) {
            currPct = (float)(bricksMax - bricksRemain) / (float)bricksMax;
        }
        else {
            currPct = 0f;
        }
        if(currPct >= (levelContinueScoreTarget * 0.01f)) {
            return true;
        }
        return false;
    }
    #endregion

    #region Continues
    //Do a quick continue
    public override void continueGame(LevelItem hitObstacle) {
        // The ball is hidden and moved to a spawn point but keeps its current color. The aim
        // effect returns after a delay in updateAimFXAfterSpawn.
        LevelItem.resetAllOnContinue();
        if(!activeBalls.Contains(activeBall)) {
            activeBalls.Add(activeBall);
        }
        activeBall.Deactivate();
        setBallAtSpawnContinue();
    }
    #endregion

    public override GameObject gameContinued(bool backgroundContinue) {
        GameObject res = base.gameContinued(backgroundContinue);
        // A background continue leaves the ball paused.
        if(!backgroundContinue) {
            activeBall.unpause();
        }
        return res;
    }

    public override bool ballActiveFromContinue() {
        return true;
    }
    public override void setupLayoutDelegate() {
        //Production settings
        layoutDelegate = new LevelLayoutDelegateGrid();
    }

    public override void setupStartItem(GameObject obstacleParent) {
        // Trigger delegates are set before the base setup runs, so trigger callbacks reach this
        // controller.
        TriggerForcedBounce.setAllDelegates(this);
        TriggerTeleport.setAllDelegates(this);
        base.setupStartItem(obstacleParent);
    }

    #region Line Sparkles
    /// <summary>
    /// A single aim effect instance is created and parked hidden under the controller until
    /// updateAimFX moves it onto a spawn point.
    /// </summary>
    void setupAimFX() {
        if(aimFXPrefab != null) {
            aimFXParent = Instantiate(aimFXPrefab);
            aimFXParent.transform.SetParent(transform);
            aimFXParent.Deactivate();
            aimFXParticles = aimFXParent.GetComponentInChildren<ParticleSystem>();
        }
    }

    /// <summary>
    /// Reparenting makes the effect follow the spawn point. Stop and Clear drop old particles in
    /// the previous color, and Emit(1) shows one particle right away instead of waiting for the
    /// emission rate.
    /// </summary>
    void updateAimFX(GameObject newParent, Color newColor) {
        if(aimFXParent != null) {
            aimFXParent.transform.position = newParent.transform.position;
            aimFXParent.transform.rotation = newParent.transform.rotation;
            aimFXParent.transform.SetParent(newParent.transform);
            aimFXParent.Activate();
        }
        if(aimFXParticles != null) {
            ParticleSystem.MainModule main = aimFXParticles.main;
            main.startColor = newColor;
            aimFXParticles.Stop();
            aimFXParticles.Clear();
            aimFXParticles.Play();
            aimFXParticles.Emit(1);
        }
    }

    #endregion

    #region Ball Interface
    /// <summary>
    /// Reuses the existing ball if there is one. Only the first ball resets the spawn index and is
    /// placed at a spawn point.
    /// </summary>
    public override void trackBall(bool firstBall) {
        if(activeBall == null) {
            activeBall = spawnNewBall();
        }
        else {
            activeBall.Activate();
        }
        
        stopAutoTap();
        if(!activeBalls.Contains(activeBall)) {
            activeBalls.Add(activeBall);
        }
        if(firstBall) {
            currSpawn = 0;
            setBallAtSpawnPoint();
        }
    }

    public override void autoTapBall() {
        // Puts the ball at (0, 4) with no rotation before the base auto-tap runs.
        activeBall.mTransform.SetPositionAndRotation(new Vector3(0f, 4f), Quaternion.identity);
        base.autoTapBall();
    }

    /// <summary>
    /// Input is consumed only while the ball is resting. Unparenting stops it from following the
    /// spawn point, and thrust sends it along its current facing.
    /// </summary>
    public override bool tapStart(Vector2 inputPos) {
        if(activeBall.getState() == ColorBall.BallState.Resting) {
            if(modeTutorial != null) {
                modeTutorial.hide(true);
            }
            if(modeTitleStart != null && modeTitleStart.isVisible()) {
                modeTitleStart.hide(true);
            }

            audioModel.Play(audioModel.tapBall);
            activeBall.transform.SetParent(null);
            activeBall.setThrustActive(true);
            if(aimFXParent != null) {
                aimFXParent.Deactivate();
            }
            return true;
        }
        return false;
    }
    #endregion

    #region ICollideGameDelegate
    public bool canRecolorBall(ColorPaddle pad, ColorBall ball) {
        return true;
    }

    /// <summary>
    /// A brick is queued at most once, and only while it is still in ActiveBricks, because the same
    /// brick can be hit again before the queue is drained. The ball is deactivated until
    /// ManagedLateUpdate respawns it. Hits that don't break the brick go to
    /// gameDelegate.hitObstacle.
    /// </summary>
    public void ballHitBrick(ColorBall ball, LevelItemBrick item) {
        //Something may have destroyed this brick before this function was called, we need to validate that the brick is still active before processing it.
        
        bool isSameColor;
        if(ball.colorType == item.getColorType()) {
            isSameColor = true;
        }
        else {
            isSameColor = false;
        }

        if(item.addHit(isSameColor)) {  //Returns if the brick should be destroyed (can wait if the brick should degrade first)
            //Check for duplicates for rolling over many frames (because the original object is only removed at end of frame)
            if(!killBricks.Contains(item) && LevelItemBrick.ActiveBricks.Contains(item)) {
                audioModel.Play(audioModel.hitNode);
                killBricks.Add(item);
                ball.Deactivate();
            }
        }
        else {
            //this hit was processed by the brick model but the brick can't be destroyed, let a different part of the ball's game model decide what to do
            gameDelegate.hitObstacle(ball, item);
        }
    }

    public void ballHitBoundary(ColorBall ball, LevelItemBrick item) {

    }

    public void ballHitPaddle(ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel) {

    }
    #endregion

    #region IBrickModelDelegate
    public void brickDamaged(LevelItemBrick item, ObstacleDamageModel dmg) {
        
    }

    /// <summary>
    /// Returns the start delay for the next brick's sound in the same pass. Example: with delay 0
    /// the sound plays at once and about 0.05 to 0.2 is returned. Internal boundary bricks break
    /// without lowering bricksRemain.
    /// </summary>
    public float brickBroke(LevelItemBrick item, bool canFinishLevel, float audioDelay) {
        audioModel.PlayDelayed(audioModel.hitNode, audioDelay);  //Auto played in the update loop for brick destroying, so being passed a delay to be compatible with multi-brick destruction frames
        audioDelay += RandomModel.Range(multiBrickAudioDelays.x, multiBrickAudioDelays.y); //Get the new start for the next brick, if multi-destroy
        item.forceKill();
        LevelItemValentinesBrick valBrick = item as LevelItemValentinesBrick;
        if(valBrick != null) {
            //Mark as destroyed so the spawn point can reduce its count of active bricks it influences
            valBrick.brickDestroyed();
        }
        ValentinesSpawnPoint.removeFromActiveTargets(item as LevelItemValentinesBrick);
        if(brickBreakPrefab != null) {
            GameObject newFX = prefabPool.getInstance(brickBreakPrefab);
            newFX.transform.position = item.getBrickPosition();
            // The break effect is tinted with the brick's color when recolorBrickBreak is set.
            if(recolorBrickBreak) {
                newFX.RecolorParticles(ColorModel.getColor(item.getColorType()));
            }
        }
        if(!item.isInternalBoundary) {
            bricksRemain--;
        }
        return audioDelay;
    }
    #endregion

    /// <summary>
    /// Searches recursively from currSpawn, wrapping at the end of the list, for a point that still
    /// has active targets. After 25 consecutive skips it completes the level and returns null. With
    /// 3 exhausted points, that means about 8 laps before it gives up.
    /// </summary>
    ValentinesSpawnPoint getSpawnPoint() {
        if(ValentinesSpawnPoint.spawnPoints.Count <= 0) {
            return null;
        }
        if(currSpawn >= ValentinesSpawnPoint.spawnPoints.Count) {
            currSpawn = 0;
        }
        ValentinesSpawnPoint res = ValentinesSpawnPoint.spawnPoints[currSpawn];
        if(res.hasActiveTargets()) {
            return res;
        }
        else {
            runawayCounter++;
            currSpawn++;
            if(runawayCounter >= 25) {
                Debug.LogError("Runaway condition hit in getSpawnPoint.");
                completeLevel();
                return null;
            }
            else {
                return getSpawnPoint();
            }
        }
    }

    /// <summary>
    /// The ball takes its color from the chosen point, teleports there and is parented to it, so it
    /// keeps the point's facing until tapStart detaches it.
    /// </summary>
    void setBallAtSpawnPoint() {
        runawayCounter = 0;
        ValentinesSpawnPoint newPoint = getSpawnPoint();
        if(newPoint == null) {
            Debug.LogError("Spawn points list empty. Error.");
            return;
        }
        ColorModel.Preset newColor = newPoint.getNextBallColor();
        // A None color is logged but still applied to the ball.
        if(newColor == ColorModel.Preset.None) {
            Debug.LogError("Spawn point's active or affiliated targets list empty.");
        }
        activeBall.setColor(newColor);
        activeBall.teleport(newPoint.transform.position);
        activeBall.transform.SetParent(newPoint.transform);
        activeBall.mTransform.localRotation = new Quaternion();

        //Setup FX
        updateAimFX(newPoint.gameObject, ColorModel.getColor(newColor));
    }

    void setBallAtSpawnContinue() {
        runawayCounter = 0;
        ValentinesSpawnPoint newPoint = getSpawnPoint();
        if(newPoint == null) {
            Debug.LogError("Spawn points list empty. Error.");
            return;
        }
        activeBall.teleport(newPoint.transform.position);
        activeBall.transform.SetParent(newPoint.transform);
        activeBall.mTransform.localRotation = new Quaternion();
        // Unlike setBallAtSpawnPoint, this keeps the ball's color, and the aim effect appears only
        // after the delay below.
        StartCoroutine(updateAimFXAfterSpawn(newPoint.gameObject, activeBall.getColor()));
    }

    /// <summary>
    /// Waits 1.5 seconds before showing the aim effect in the given color.
    /// </summary>
    IEnumerator updateAimFXAfterSpawn(GameObject parent, Color color) {
        yield return new WaitForSeconds(1.5f);
        updateAimFX(parent, color);
    }

    /// <summary>
    /// Prefers LevelLayoutModel over LevelEditorOrganizer. It steps forward with getNextItem from
    /// fromItem and returns the first LevelItemValentines it finds, or null when the chain ends.
    /// </summary>
    LevelItem findNextItem(LevelItem fromItem) {
        LevelItem res = null;
        ILevelItemManager searchScript = null;
        if(LevelLayoutModel.Instance != null) {
            searchScript = LevelLayoutModel.Instance;
        }
        else if(LevelEditorOrganizer.Instance != null) {
            searchScript = LevelEditorOrganizer.Instance;
        }
        if(searchScript != null) {
            LevelItem lastItem = fromItem;
            while(true) {
                lastItem = searchScript.getNextItem(lastItem);
                if(lastItem == null) {
                    break;
                }
                else {
                    LevelItemValentines valObj = lastItem as LevelItemValentines;
                    if(valObj != null) {
                        res = lastItem;
                    }
                }
                if(res != null) {
                    break;
                }
            }
            if(res != null) {
                return res;
            }
        }
        return null;
    }

    /// <summary>
    /// Star drops are allowed only when this pass cannot clear the level. Example: 5 left with 2
    /// queued allows drops, but 2 left with 2 queued does not. Bricks already gone from
    /// ActiveBricks are skipped. Afterwards the level ends or the ball moves to the next spawn
    /// point.
    /// </summary>
    public void ManagedLateUpdate() {
        if(killBricks.Count > 0) {
            float currAudioDelay = 0f;
            bool useCheck = bricksRemain > killBricks.Count; //Check if this pass will be able to end the level
            for(int i = 0; i < killBricks.Count; i++) {
                if(!LevelItemBrick.ActiveBricks.Contains(killBricks[i])) {
                    continue;   //Something else already destroyed this brick in another counter
                }
                currAudioDelay = brickBroke(killBricks[i], false, currAudioDelay);
                spawnStuffFromBrick(killBricks[i], useCheck);
            }
            killBricks.Clear();

            if(bricksRemain <= 0) {
                completeLevel();
            }
            else {
                currSpawn++;  //Move to the next spawn location
                setBallAtSpawnPoint();
                activeBall.Activate();
            }
        }
    }

    /// <summary>
    /// Ends the level with a 1.3 delay, then collects every available star by passing the ball's
    /// collider into each star's triggerEntered. It loops over a snapshot array rather than the
    /// live spawner collection.
    /// </summary>
    void completeLevel() {
        FX.instance.spawnLevelDone(activeBall.mTransform);
        gameDelegate.levelComplete(null, 1.3f, null);
        Collectible[] spawnerArray = new Collectible[Collectible.ActiveSpawners.Count];
        Collectible.ActiveSpawners.CopyTo(spawnerArray);
        for(int i = 0; i < spawnerArray.Length; i++) {
            Collectible spawner = spawnerArray[i];
            if(spawner.type == Collectible.Type.Star && spawner.isAvailable()) {
                spawner.triggerEntered(activeBall.mCol, null);   //Pick up all the nearby stars
            }
        }
    }

    /// <summary>
    /// Deactivates available star collectibles, looping over a snapshot array in the same way as
    /// completeLevel.
    /// </summary>
    void clearStars() {
        Collectible[] spawnerArray = new Collectible[Collectible.ActiveSpawners.Count];
        Collectible.ActiveSpawners.CopyTo(spawnerArray);
        for(int i = 0; i < spawnerArray.Length; i++) {
            Collectible spawner = spawnerArray[i];
            if(spawner.type == Collectible.Type.Star && spawner.isAvailable()) {
                spawner.gameObject.Deactivate();
            }
        }
    }

    void failLevel() {
        clearStars();
    }

    #region Powerup Spawnings
    /// <summary>
    /// Uses only the first star schedule entry. Example: with a 20% base chance, each miss adds 20,
    /// so the odds run 20, 40, 60, 80 and then 100 at the fifth brick.
    /// </summary>
    void spawnStuffFromBrick(LevelItemBrick item, bool canDropRandom) {
        if(canDropRandom) {
            GameObject starDropPrefab = starSchedule[0].prefab;
            if(dropRate == 0) {
                dropRate = (int)starSchedule[0].dropChancePct;
            }
            if(currDropChance == 0) {
                currDropChance = dropRate;
            }
            float randCheck = RandomModel.Value() * 100f;
            if(randCheck < currDropChance) {
                dropStar(starDropPrefab, item.getBrickPosition());
            }
            else {
                currDropChance += 20;   //Ramp to guarentee a drop after 5 bricks
            }
        }
    }

    /// <summary>
    /// A null prefab leaves currDropChance unchanged. A star with ObstacleTargetFollow chases the
    /// active ball.
    /// </summary>
    void dropStar(GameObject starDropPrefab, Vector3 pos) {
        if(starDropPrefab == null) {
            return;
        }
        GameObject newStar = prefabPool.getInstance(starDropPrefab);
        newStar.transform.position = pos;
        Collectible col = newStar.GetComponent<Collectible>();
        col.spawnItem(false);

        ObstacleTargetFollow ol = newStar.GetComponent<ObstacleTargetFollow>();
        if(ol != null) {
            ol.targetObject = activeBall.gameObject;
            ol.setChasing(true);
        }
        currDropChance = dropRate;  //Reset drop rate
    }
    #endregion
    #region IBallGameDelegate Support
    //Called in case a ball might have to move out of bounds, is for other game modes
    public Vector3 getMoveLimits() {
        return new Vector3();
    }
    //Returns the final, true width of the player for collision purposes
    public float getPaddleWidth(int step) {
        return 0f;
    }
    //Returns the width counter for the display on a UI paddle
    public int getPaddleSizeStep(int step) {
        return 0;
    }
    public void rocketExploded(ColorRocket rocket) {
        
    }
    #endregion
    #region IBoostGameDelegate
    /// <summary>
    /// The ball takes the boost's orientation, optionally rotated by bounceAxisAdjustment as Euler
    /// angles, and then thrusts in that new direction.
    /// </summary>
    public void ballEnteredBoost(ColorBall ball, GameObject boost) {
        TriggerForcedBounce tfb = boost.GetComponent<TriggerForcedBounce>();
        audioModel.Play(audioModel.ballHitSpeedupTrigger);
        activeBall.mTransform.rotation = boost.transform.rotation;
        if(tfb != null) {
            activeBall.mTransform.Rotate(tfb.bounceAxisAdjustment);
        }
        activeBall.setThrustActive(true);
    }
    #endregion
    #region ITeleportGameDelegate
    public void ballEnteredTeleport(ColorBall ball, GameObject obj) {
        audioModel.Play(audioModel.ballTeleported);
        TriggerTeleport ttp = obj.GetComponent<TriggerTeleport>();
        StartCoroutine(changeDirectionPostTeleport(ttp));
    }
    /// <summary>
    /// The exit transform is captured before the one-frame wait. Thrust stays off during that
    /// frame, then the ball turns to the exit's rotation, or keeps its own rotation if there is no
    /// exit, and thrust resumes.
    /// </summary>
    IEnumerator changeDirectionPostTeleport(TriggerTeleport ttp) {
        activeBall.setThrustActive(false);
        Transform exitTrans = null;
        if(ttp != null && ttp.exitTransform != null) {
            exitTrans = ttp.exitTransform;
        }
        yield return null;
        activeBall.transform.rotation = (exitTrans != null) ? exitTrans.rotation : activeBall.transform.rotation;   //Adjust direction if exit transform was provided
        activeBall.setThrustActive(true);
    }
    #endregion
}
