/*
 * Runs a two-paddle rally mode: the player's paddle and an AI paddle knock balls into goals, and
 * broken bricks drop stars or powerups. Setup runs through activate (prefab warmup, tutorial,
 * score UI), then setupStartItem (delegates, base ball speed, win colors), then reset and
 * beginGame, which places both paddles and serves the first ball. Bricks, goal, boost and teleport
 * triggers, and paddles report collisions through the delegate callbacks here. A brick hit only
 * queues the brick in killBricks, and ManagedLateUpdate breaks the queued bricks and spawns their
 * drops once per frame. A goal fills one win-color slot for the scoring side and checks whether a
 * side has filled all its slots; if neither has, resetBallAfterScore re-serves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class GameModeControllerRebound : GameModeController, ICollideGameDelegate, IMultiBallGameDelegate, IBallSpeedDelegate, IPowerupGameDelegate, IGoalGameDelegate, IBoostGameDelegate, ITeleportGameDelegate, IManagedLateUpdate
{
    /// <summary>
    /// Static handle to the controller, assigned in init, so the last controller initialised wins.
    /// </summary>
    public static GameModeControllerRebound instance;


    [Header("Audio")]
    public ModeAudioModelRebound audioModel;

    /// <summary>
    /// Seconds range for the random gap added between break sounds when several bricks break in the
    /// same frame. For example, three bricks play at 0, then about 0.05–0.2, then about 0.1–0.4
    /// seconds.
    /// </summary>
    public Vector2 multiBrickAudioDelays = new Vector2(0.05f, 0.2f);



    private GameTimerView timerView;
    /// <summary>
    /// Taken from the instantiated customUIPrefab. reset and setupWinConditions use it without a
    /// null check, so setupUI must have run with a prefab that carries GameTimerViewRebound.
    /// </summary>
    private GameTimerViewRebound modeScoreView;

    [Header("Custom UI")]
    public GameObject customUIPrefab;
    private GameObject customUIParent;
    public Vector3 scoreUIPos1;
    public Vector3 scoreUIPos2;


    [Header("Win Conditions")]
    public ColorModel.Preset[] winColors;
    /// <summary>
    /// Parallel to winColors: entry i is 0 until the player scores slot i, then 1. scoreCountAI
    /// follows the same rule for the AI side.
    /// </summary>
    int[] scoreCountPlayer;
    int[] scoreCountAI;
    public bool canAIWin = true;

    [Header("AI Opponent settings")]
    public GameObject paddleAIPrefab;
    /// <summary>
    /// The AI component and the paddle component below live on the same instance, created together
    /// in spawnPaddle.
    /// </summary>
    ColorPaddleAI paddleAI;
    ColorPaddle aiPaddle;
    /// <summary>
    /// When true, setPaddleColors gives the AI paddle Purple/Pink instead of the player's
    /// Blue/Gold.
    /// </summary>
    public bool colorAIOpposite = true;
    public bool singleColorPaddles = false;
    public float startDelayAI = 1.5f;

    [Header("Tutorial")]
    public bool forceTutorial;
    AlertDialog modeTutorial;
    public GameObject modeTutorialPrefab;
    GameObject scoringTutorial;
    public GameObject scoringTutorialPrefab;
    /// <summary>
    /// viewTutorial compares ActiveDisplayLevel+1 against this value. With 4, display levels 0 to 2
    /// get the mode tutorial, and 3 onward get the scoring tutorial.
    /// </summary>
    public int minLevelForScoringTutorial = 4;

    [Header("Camera Settings")]
    public float cameraStartEndPosition = 0.5f;
    public float cameraFitWidth = 8f;
    /// <summary>
    /// Bottom and top of the world-space band the fixed camera frames. With the defaults,
    /// assignCamera gets a height of 13 and a vertical centre of -3 + 6.5 = 3.5.
    /// </summary>
    public Vector2 cameraFitYMinMax = new Vector2(-3f, 10f);

    [Header("Ball Settings")]
    public Vector3 ballStartOffset = new Vector3(0f, 0.5f, 0f);
    public Vector3 ballStartDir = new Vector3(0.707f, 0.707f, 0f);
    /// <summary>
    /// Base speed range. setupStartItem lerps across it by the start item's customDifficulty
    /// percent, so 50 gives 9 with the defaults.
    /// </summary>
    public Vector2 ballSpeedMinMax = new Vector2(8.0f, 10.0f);
    /// <summary>
    /// Recomputed per level in setupStartItem. It is the floor of every speed-up ramp and the slow
    /// speed step in getSpeedForStep.
    /// </summary>
    float ballSpeedBase = 8f;
    /// <summary>
    /// Only consulted in ballHitPaddle when speedupOnSameColor is false, because the same-color
    /// rule is checked first.
    /// </summary>
    public bool speedupOnPaddleRight;
    public bool speedupOnSameColor = true;
    public float ballSlowdownTime = 4f;
    public float ballSlowdownSpeed = 2f;
    public float ballSpeedupTime = 3f;
    public float ballSpeedupSpeed = 6f;
    public float powerupFastTime = 6f;
    public float paddleWidth = 1f;
    /// <summary>
    /// Widths indexed by grow step minus one in getPaddleWidth. Steps past the end reuse the last
    /// entry; paddleWidthShrink works the same way for negative steps.
    /// </summary>
    public float[] paddleWidthGrow;
    public float[] paddleWidthShrink;

    [Header("Padding Settings")]
    public Vector3 paddleLimits = new Vector3(8f, 0f, 0f);

    [Header("Stars & Powerups")]
    public bool loserStarts = true;
    /// <summary>
    /// True while the player serves. It selects the ball start point, the respawn effect's
    /// rotation, and whether drags launch resting balls.
    /// </summary>
    bool playerStarter = true;
    public Tether.Collectible.Type[] randomPowerups;
    public GameObject powerupPrefabGrow;
    public GameObject powerupPrefabShrink;
    public GameObject powerupPrefabFast;
    public GameObject powerupPrefabSlow;
    public GameObject powerupPrefabMultiball;
    public GameObject powerupPrefabShooter;
    public GameObject powerupPrefabMagnet;
    public GameObject powerupPrefabSpike;
    public GameObject powerupPrefabRocket;
    public GameObject powerupPrefabSwitch;
    public GameObject powerupPrefabReset;
    public float spikePowerupTime = 10f;
    public float spikeSpeed = 10f;
    /// <summary>
    /// Level-channel time at which the spike powerup lapses. triggerPowerupReset only tests it for
    /// a positive value and zeroes it.
    /// </summary>
    float spikeActiveUntil;
    public GameObject spikeBallPrefab;
    public GameObject rocketPrefab;
    public GameObject brickContainsPowerupPrefab;
    public GameObject brickContainsRocketPrefab;
    public bool dropStarOnScore = false;
    public float starDropHeight = 1.5f;
    [Tooltip("First value = starting chance to spawn a spike from a brick, Second value = final % chance to spawn a spike from a brick")]
    public Vector2 powerupChance = new Vector2(0f, 10f);
    [Tooltip("Time to ramp from powerupChange Min to Max, following the curve below (linear if no curve)")]
    public float powerupChanceRampTime = 60f;
    public AnimationCurve powerupChanceRamp;
    /// <summary>
    /// When true, every random powerup moves lastPowerupTime to now, so the drop chance ramps up
    /// again from powerupChance.x.
    /// </summary>
    public bool powerupChanceReset;
    /// <summary>
    /// Start of the current chance ramp, on the Level time channel. It is set in reset and
    /// optionally in spawnRandomPowerup.
    /// </summary>
    float lastPowerupTime;


    [Header("Visual FX")]
    public GameObject brickBreakPrefab;
    public bool recolorBrickBreak = true;
    public bool useCustomBallRespawn = true;
    public GameObject ballRespawnPrefab;
    /// <summary>
    /// Single reused instance, not pooled. It is created in warmupPrefabs and re-aimed and
    /// recolored for every serve.
    /// </summary>
    GameObject ballRespawnEffect;
    ParticleSystemRecolor[] ballRespawnColors;
    ParticleSystemMaterialUpdate[] ballRespawnMatUps;
    public float ballResetDelay = 1f;

    /// <summary>
    /// Bricks whose hit broke them during this frame. ManagedLateUpdate drains the list so breaks,
    /// sounds and drops happen after the physics callbacks.
    /// </summary>
    List<LevelItemBrick> killBricks;
    /// <summary>
    /// Powerup instances currently on the field. Entries are removed when collected, and the list
    /// is emptied in reset.
    /// </summary>
    List<GameObject> activePowerups;
    /// <summary>
    /// Maps a brick's GameObject to the pooled glow marker parented to it. The glow is released
    /// when the brick breaks or the level resets.
    /// </summary>
    Dictionary<GameObject, GameObject> brickGlows;

    LevelItemStartRebound startItemRebound;

    public GameModeControllerRebound()
    {
    }

    /// <summary>
    /// Creates the lists and the map that reset, the brick callbacks and ManagedLateUpdate rely on,
    /// so it must run before any of them.
    /// </summary>
    protected override void init()
    {
        base.init();
        instance = this;
        killBricks = new List<LevelItemBrick>(4);
        brickGlows = new Dictionary<GameObject, GameObject>();
        activePowerups = new List<GameObject>();
    }

    /// <summary>
    /// Warms the pools before the tutorial and the score UI are built; the custom UI is only
    /// created on the first activation.
    /// </summary>
    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);
        warmupPrefabs();
        viewTutorial();
        setupUI();
    }

    private void setupUI()
    {
        // The null check on customUIParent keeps repeated activations from stacking another score
        // UI.
        if (customUIParent == null && customUIPrefab != null)
        {
            customUIParent = GameObject.Instantiate(customUIPrefab) as GameObject;
            modeScoreView = customUIParent.GetComponent<GameTimerViewRebound>();


            customUIParent.transform.SetParent(getUIParent(true), false);
            // As the first sibling it renders beneath the other children of the UI parent.
            customUIParent.transform.SetAsFirstSibling();

            // updateAnchors is deferred: the coroutine resumes on the next frame, after the
            // instance has spent a frame under its UI parent.
            StartCoroutine(setupUIDelayed());
        }
    }
    private IEnumerator setupUIDelayed()
    {
        yield return null;
        modeScoreView.updateAnchors();
    }

    private void viewTutorial()
    {
        // The intro tutorial is only for early levels. For example, with
        // minLevelForScoringTutorial 4 it can appear up to display level 2.
        if (modeTutorialPrefab != null && (AppModel.ActiveDisplayLevel+1) < minLevelForScoringTutorial)
        {
            // forceTutorial shows the dialog even when the mode's checkpoint check has already
            // passed.
            if (forceTutorial || 
                !SettingsModel.checkCheckpoint(AppModel.Mode.Rebound, true))
            {
                GameObject alertDialog = GameObject.Instantiate(modeTutorialPrefab);
                alertDialog.transform.SetParent(getUIParent(false), false);
                modeTutorial = alertDialog.GetComponent<AlertDialog>();
            }
        }
        // The modeTutorial null test means at most one tutorial is created per activation.
        if (modeTutorial == null && scoringTutorialPrefab != null && (AppModel.ActiveDisplayLevel+1) >= minLevelForScoringTutorial)
        {
            if (forceTutorial ||
                !SettingsModel.checkCheckpoint(AppModel.Mode.Rebound, "ScoringTutorial", true))
            {
                scoringTutorial = GameObject.Instantiate(scoringTutorialPrefab);
                scoringTutorial.transform.SetParent(getUIParent(false), false);
            }
        }

    }

    /// <summary>
    /// Pre-fills the pool: four brick-break effects, since several bricks can break in one frame,
    /// and one of each powerup, spike, rocket and glow prefab. The respawn effect is built once,
    /// deactivated, and its recolor and material components are cached for customizeBallRespawn.
    /// </summary>
    protected override void warmupPrefabs ()
	{
        base.warmupPrefabs();

        prefabPool.warmup(brickBreakPrefab, 4);
        prefabPool.warmup(powerupPrefabGrow, 1);
        prefabPool.warmup(powerupPrefabShrink, 1);
        prefabPool.warmup(powerupPrefabFast, 1);
        prefabPool.warmup(powerupPrefabSlow, 1);
        prefabPool.warmup(powerupPrefabMultiball, 1);
        prefabPool.warmup(powerupPrefabShooter, 1);
        prefabPool.warmup(powerupPrefabMagnet, 1);
        prefabPool.warmup(powerupPrefabSpike, 1);
        prefabPool.warmup(powerupPrefabRocket, 1);
        prefabPool.warmup(powerupPrefabSwitch, 1);
        prefabPool.warmup(powerupPrefabReset, 1);
        prefabPool.warmup(spikeBallPrefab, 1);
        prefabPool.warmup(rocketPrefab, 1);
        prefabPool.warmup(brickContainsPowerupPrefab, 1);
        prefabPool.warmup(brickContainsRocketPrefab, 1);

        if (ballRespawnPrefab != null)
        {
            ballRespawnEffect = GameObject.Instantiate(ballRespawnPrefab) as GameObject;
            ballRespawnEffect.Deactivate();
            ballRespawnColors = ballRespawnEffect.GetComponentsInChildren<ParticleSystemRecolor>();
            ballRespawnMatUps = ballRespawnEffect.GetComponentsInChildren<ParticleSystemMaterialUpdate>();
        }
	}

    /// <summary>
    /// Returns every star, powerup, spike ball, rocket and brick glow instance to the pool. reset
    /// calls it before re-arming the bricks.
    /// </summary>
    private void cleanupPrefabs ()
	{
        for (int i = 0; i < starSchedule.Length; ++i)
            prefabPool.deactivateAll(starSchedule [i].prefab);
        
        prefabPool.deactivateAll (powerupPrefabGrow);
        prefabPool.deactivateAll (powerupPrefabShrink);
        prefabPool.deactivateAll (powerupPrefabFast);
        prefabPool.deactivateAll (powerupPrefabSlow);
        prefabPool.deactivateAll (powerupPrefabMultiball);
        prefabPool.deactivateAll (powerupPrefabShooter);
        prefabPool.deactivateAll (powerupPrefabMagnet);
        prefabPool.deactivateAll (powerupPrefabSpike);
        prefabPool.deactivateAll (powerupPrefabRocket);
        prefabPool.deactivateAll (powerupPrefabSwitch);
        prefabPool.deactivateAll (powerupPrefabReset);
        prefabPool.deactivateAll (spikeBallPrefab);
        prefabPool.deactivateAll (rocketPrefab);

	    prefabPool.deactivateAll(brickContainsPowerupPrefab);
	    prefabPool.deactivateAll(brickContainsRocketPrefab);
    }

    /// <summary>
    /// Fixes the camera on a frame cameraFitWidth wide that covers exactly cameraFitYMinMax
    /// vertically, with boundary tracking disabled.
    /// </summary>
    override public void assignCamera(ColorSwitchCamera cam)
    {
        base.assignCamera(cam);
        gameCamera.enableBoundary(false);

        gameCamera.fixedFrameWidth = cameraFitWidth;
        gameCamera.fixedFrameHeight = cameraFitYMinMax.y - cameraFitYMinMax.x;

        // Centres the frame on the band's midpoint: minimum plus half the height.
        gameCamera.fixedOffset = new Vector3(0f, cameraFitYMinMax.x + (gameCamera.fixedFrameHeight * 0.5f), 0f);
        gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.Fixed);

        gameCamera.requestBoundaryUpdate();
    }

    /// <summary>
    /// Keeps the given timer view and zeroes its score; a null view is stored without error.
    /// </summary>
    override public void prepareTimer(GameTimerView newTimerView)
    {
        timerView = newTimerView;
        if (timerView != null)
        {
            timerView.setScore(0f, false);
        }
    }

	/// <summary>
	/// Picks the serve color. First it uses a random entry of the start item's colorTypesToStart.
	/// If that list is empty, it uses a random win color, unless any win color is None or a
	/// randomizing preset. Without a rebound start item it uses the plain start item's
	/// endlessForceSwitch, and otherwise Blue.
	/// </summary>
	override protected ColorModel.Preset getStartColorWithLookAhead()
	{
	    if (startItemRebound != null)
	    {
	        if (startItemRebound.colorTypesToStart != null && startItemRebound.colorTypesToStart.Length > 0)
	        {
	            var rand = RandomModel.Range(0, startItemRebound.colorTypesToStart.Length);
	            startColor = startItemRebound.colorTypesToStart[rand];
	        }
	        else
	        {
	            var hasRand = false;
	            for (int i = 0; i < startItemRebound.colorTypesToWin.Length; i++)
	            {
	                // A single wildcard or random entry anywhere in the list is enough to make the
	                // serve color a coin flip between Blue and Gold.
	                if (startItemRebound.colorTypesToWin[i] == ColorModel.Preset.None || 
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.Random ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.Random3 ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomBlueGold ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomBluePink ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomBluePurple ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomGoldPurple ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomPinkGold ||
                        startItemRebound.colorTypesToWin[i] == ColorModel.Preset.RandomPinkPurple)
	                {
	                    hasRand = true;
	                    break;
	                }
	            }
	            if (hasRand)
	            {
	                startColor = RandomModel.Bool() ? ColorModel.Preset.Blue : ColorModel.Preset.Gold;
                }
                else
                {
                    var rand = RandomModel.Range(0, startItemRebound.colorTypesToWin.Length);
                    startColor = startItemRebound.colorTypesToWin[rand];
                }
	        }
	    }
        else if (startItem != null)
		    startColor = startItem.endlessForceSwitch;
		else
		    startColor = ColorModel.Preset.Blue;
		// startColor has been written above; the final value is produced by
		// getStartColorNoLookAhead from that field.
		return getStartColorNoLookAhead();
	}

    /// <summary>
    /// Turns a brick's glow marker off and moves it back under this controller, so it no longer
    /// follows the brick.
    /// </summary>
    void releaseBrickGlow(GameObject glow)
    {
        glow.Deactivate();
        glow.transform.SetParent(transform, false);
    }

	/// <summary>
	/// Rebuilds per-level state in a fixed order. Goal delegates and score slots are reset, then
	/// titles. Glows and pooled pickups are returned, and the AI and the player serve are reset.
	/// Next, every active brick is re-armed and its powerup glow re-created. The drop-chance ramp
	/// restarts last.
	/// </summary>
	override public void reset()
	{
		base.reset();

	    TriggerScoreGoal.setAllDelegates(this);

        resetWinConditions();
        modeScoreView.reset(winColors);
        resetModeTitles();

        // Each glow must be released before the map is cleared, or the markers would stay active
        // on their bricks.
        foreach (var glow in brickGlows)
        {
            releaseBrickGlow(glow.Value);
        }
        brickGlows.Clear();

	    cleanupPrefabs();
	    activePowerups.Clear();

        playerStarter = true;
        if (paddleAI != null)
        {
            paddleAI.reset();
        }


		// Boundary bricks still receive this controller as delegate, so their hits reach
		// ballHitBoundary, but their hit state is not reset.
		foreach (var brick in LevelItemBrick.ActiveBricks)
		{
		    brick.setupDelegate(this);
		    if (!brick.isBoundary)
		    {
		        brick.reset();
            }

            if (brick.forcePowerup)
            {
	            GameObject powerupPrefabToSpawn;
	            // The rocket glow is used only when the brick allows exactly one type and that
	            // type is the rocket; any other limit list gets the generic glow.
	            if (brick.limitPowerupTypes != null && brick.limitPowerupTypes.Length == 1 &&
		            brick.limitPowerupTypes[0] == Tether.Collectible.Type.BrickPowerupRocket)
		            powerupPrefabToSpawn = brickContainsRocketPrefab;
	            else
		            powerupPrefabToSpawn = brickContainsPowerupPrefab;

                if (powerupPrefabToSpawn != null)
                {
	                GameObject go = prefabPool.getInstance(powerupPrefabToSpawn);
                    if (go != null)
                    {
                        brick.addPowerupGlow(go.transform);
                        brickGlows[brick.gameObject] = go;
                    }
                }
            }
		}

        // The random powerup chance ramps from this moment; see spawnStuffFromBrick.
        lastPowerupTime = Tether.TimeModel.Instance.timeSinceLoad(Tether.TimeModel.Channel.Level);
	}

	/// <summary>
	/// Endless modes hide both titles. Otherwise each title is shown or hidden by showTitleStart
	/// and showTitleEnd.
	/// </summary>
	void resetModeTitles()
    {
	    if (GameModeModel.isEndless(AppModel.ActiveMode))
	    {
		    if (modeTitleStart != null)
			    modeTitleStart.gameObject.Deactivate();
            if (modeTitleEnd != null)
                modeTitleEnd.gameObject.Deactivate();
        }
        else
	    {
		    if (modeTitleStart != null)
		    {
			    if (showTitleStart)
			    {
				    modeTitleStart.gameObject.Activate();
				    modeTitleStart.unhide();
			    }
			    else
				    modeTitleStart.hide();
		    }
		    if (modeTitleEnd != null)
		    {
			    if (showTitleEnd)
			    {
				    modeTitleEnd.gameObject.Activate();
				    modeTitleEnd.unhide();
			    }
			    else
				    modeTitleEnd.hide();
		    }
	    }
    }

	/// <summary>
	/// Paddles are placed before the color is chosen, and trackBall reads startColor, so these
	/// steps must stay in this order.
	/// </summary>
	override public void beginGame()
	{
		spawnPaddle ();

		startColor = getStartColorWithLookAhead ();

        trackBall(true);

        gameActive = true;
        gameStarted = true;

        activeBall.startSimulation();
    }

	/// <summary>
	/// Always false: this mode has no continue after a failure.
	/// </summary>
	override public bool shouldContinue(GameSession game, Tether.LevelItem fromObstacle)
	{
		return false;
	}

    public override void setupLayoutDelegate()
    {
        layoutDelegate = new LevelLayoutDelegateGrid();
    }

	/// <summary>
	/// Delegates are assigned on all bricks and triggers before the base setup so callbacks during
	/// it already reach this controller.
	/// </summary>
	override public void setupStartItem(GameObject obstacleParent)
	{
        LevelItemBrick.setAllDelegates(this);
        TriggerScoreGoal.setAllDelegates(this);
        TriggerBoostPower.setAllDelegates(this);
        TriggerTeleport.setAllDelegates(this);

		base.setupStartItem(obstacleParent);
		
		if (startItem is LevelItemStartRebound)
		{
		    startItemRebound = (LevelItemStartRebound) startItem;
            // The AI paddle may survive from an earlier level. If it does not exist yet,
            // spawnPaddle applies the difficulty range when it creates it.
            if (paddleAI != null)
            {
                paddleAI.setDifficultyRange(startItemRebound.paddleDifficultyRange);
            }
		}
		else
		{
		    startItemRebound = null;
		}

	    // customDifficulty is read as a percent. For example, 25 with the default 8–10 range gives
	    // a base speed of 8.5.
	    var difficultyPct = startItem.customDifficulty / 100f;
	    ballSpeedBase = Mathf.Lerp(ballSpeedMinMax.x, ballSpeedMinMax.y, difficultyPct);

        setupWinConditions();
	}

    /// <summary>
    /// Adopts the start item's win colors and resizes the counters only when the length differs.
    /// Without a LevelItemStartRebound, the current winColors are shown unchanged.
    /// </summary>
    void setupWinConditions()
    {
        if (startItemRebound != null)
        {
            winColors = startItemRebound.colorTypesToWin;
            if (scoreCountPlayer == null || scoreCountPlayer.Length != winColors.Length)
            {
                scoreCountPlayer = new int[winColors.Length];
            }
            if (scoreCountAI == null || scoreCountAI.Length != winColors.Length)
            {
                scoreCountAI = new int[winColors.Length];
            }

            resetWinConditions();
        }

        modeScoreView.show(winColors);
    }

    /// <summary>
    /// Expects both counter arrays to be at least as long as winColors.
    /// </summary>
    void resetWinConditions()
    {
        for (int i = 0; i < winColors.Length; ++i)
        {
            scoreCountPlayer[i] = 0;
            scoreCountAI[i] = 0;
        }
    }

    /// <summary>
    /// Uses the end item's paddleOffset when it is a LevelItemEndRebound, falls back to the start
    /// item's ball offset for other end items, and gives the origin when there is no end item.
    /// </summary>
    Vector3 getPaddleOpponentPosition()
    {
        if (endItem != null)
        {
            if (endItem is LevelItemEndRebound)
            {
                return endItem.transform.TransformPoint(((LevelItemEndRebound)endItem).paddleOffset);
            }
            else
            {
                return startItem.transform.TransformPoint(startItem.ballOffset);
            }
        }
        return Vector3.zero;
    }

	/// <summary>
	/// Prefers the rebound start item's paddleOffset, then the generic start item's ball offset,
	/// then the origin.
	/// </summary>
	override public Vector3 getPaddleStartPosition()
	{
		if (startItemRebound != null) {
			return startItemRebound.transform.TransformPoint(startItemRebound.paddleOffset);
		} else if (startItem != null) {
			return startItem.transform.TransformPoint(startItem.ballOffset);
		} else {
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Both paddles are created once and reused; later calls only re-assign the delegate, move them
	/// to their start points and recolor them.
	/// </summary>
	override public void spawnPaddle()
	{
		if (activePaddle == null)
		{
			var paddleInst = GameObject.Instantiate(paddlePrefab) as GameObject;
			activePaddle = paddleInst.GetComponent<ColorPaddle>();
		}

		activePaddle.setDelegate(this);
		activePaddle.teleport(getPaddleStartPosition());

        // AI paddle
        if (aiPaddle == null)
        {
            GameObject paddleInst = GameObject.Instantiate(paddleAIPrefab) as GameObject;
            aiPaddle = paddleInst.GetComponent<ColorPaddle>();
            paddleAI = paddleInst.GetComponent<ColorPaddleAI>();
            // The AI is set up with this controller and then told which paddle it plays against,
            // before any difficulty is applied.
            paddleAI.setup(this);
            paddleAI.setOpponent(activePaddle);
            if (startItemRebound != null)
            {
                paddleAI.setDifficultyRange(startItemRebound.paddleDifficultyRange);
            }
        }

        aiPaddle.setDelegate(this);
        aiPaddle.teleport(getPaddleOpponentPosition());

        setPaddleColors();
    }

    /// <summary>
    /// Player: Blue/Gold, or Blue on both sides with singleColorPaddles. AI: Purple/Pink (or
    /// Purple/Purple) when colorAIOpposite, otherwise the same colors as the player.
    /// </summary>
    void setPaddleColors()
    {
        if (singleColorPaddles)
        {
            activePaddle.setColors(ColorModel.Preset.Blue, ColorModel.Preset.Blue, true);
        }
        else
        {
            activePaddle.setColors(ColorModel.Preset.Blue, ColorModel.Preset.Gold, true);
        }
        // The player paddle's swapAnyBallColor is set to true; the AI paddle gets the same setting
        // below.
        activePaddle.swapAnyBallColor = true;

        if (colorAIOpposite)
        {
            if (singleColorPaddles)
            {
                aiPaddle.setColors(ColorModel.Preset.Purple, ColorModel.Preset.Purple, true);
            }
            else
            {
                aiPaddle.setColors(ColorModel.Preset.Purple, ColorModel.Preset.Pink, true);
            }
        }
        else
        {
            if (singleColorPaddles)
            {
                aiPaddle.setColors(ColorModel.Preset.Blue, ColorModel.Preset.Blue, true);
            }
            else
            {
                aiPaddle.setColors(ColorModel.Preset.Blue, ColorModel.Preset.Gold, true);
            }
        }
        aiPaddle.swapAnyBallColor = true;
    }

	/// <summary>
	/// The ball starts at the end item's ballOffset only when the AI serves and the end item is a
	/// LevelItemEndRebound. Otherwise it uses the start item, and the origin as a last resort.
	/// </summary>
	override public Vector3 getBallStartPosition()
	{
		if (!playerStarter && endItem != null && endItem is LevelItemEndRebound)
		    return endItem.transform.TransformPoint(((LevelItemEndRebound)endItem).ballOffset);
		else if (startItem != null)
            return startItem.transform.TransformPoint(startItem.ballOffset);
        return Vector3.zero;
	}

	/// <summary>
	/// Reuses the single activeBall, re-enabling it after a goal, and registers it once in
	/// activeBalls. Only the first ball of a serve is recolored to startColor and moved to the
	/// start point.
	/// </summary>
	override public void trackBall(bool firstBall)
	{
		if (activeBall == null)
			activeBall = spawnNewBall();
        else
            activeBall.Activate();

        stopAutoTap();

		// The Contains check keeps a reactivated ball from being listed twice.
		if (!activeBalls.Contains(activeBall))
			activeBalls.Add(activeBall);

        activeBall.ballSpeedDelegate = this;

        if (firstBall)
        {
            activeBall.setColor(startColor);
            activeBall.teleport(getBallStartPosition());
        }

        // Aims the respawn effect at the serve position for the current serving side.
        customizeBallRespawn();
	}

	/// <summary>
	/// Un-pauses the active ball and then deactivates it.
	/// </summary>
	override public void autoTapBall()
	{
        activeBall.pause(false);
        activeBall.Deactivate();
    }

	/// <summary>
	/// All brick powerups and the end trigger can be collected by any ball or paddle; other types
	/// defer to the base rules.
	/// </summary>
	override public bool canCollectItem(GameSessionColorSwitch game, Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type) {
		case Tether.Collectible.Type.BrickPowerupGrow:
		case Tether.Collectible.Type.BrickPowerupShrink:
		case Tether.Collectible.Type.BrickPowerupFast:
		case Tether.Collectible.Type.BrickPowerupSlow:
		case Tether.Collectible.Type.BrickPowerupMultiball:
		case Tether.Collectible.Type.BrickPowerupShooter:
		case Tether.Collectible.Type.BrickPowerupSpike:
		case Tether.Collectible.Type.BrickPowerupSwitch:
		case Tether.Collectible.Type.BrickPowerupMagnet:
        case Tether.Collectible.Type.BrickPowerupRocket:
        case Tether.Collectible.Type.BrickPowerupReset:
                return true;

        case Tether.Collectible.Type.ReboundTriggerEnd:
                return true;
		}
		return base.canCollectItem(game, item, withBall, withPaddle);
	}

	/// <summary>
	/// Always accepts the collection; the effects run later in itemCollected.
	/// </summary>
	override public bool collectItem(GameSessionColorSwitch game, Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        return true;
    }

    /// <summary>
    /// Routes each collected type to its handler. The Switch type spawns four colored balls through
    /// triggerPowerupSwitch2, and unknown types go to the base class.
    /// </summary>
    override public void itemCollected(Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type) {
		case Tether.Collectible.Type.BrickPowerupGrow:
			triggerPowerupGrow (item);
			break;

		case Tether.Collectible.Type.BrickPowerupShrink:
			triggerPowerupShrink (item);
			break;

		case Tether.Collectible.Type.BrickPowerupFast:
			triggerPowerupFast (item);
			break;

		case Tether.Collectible.Type.BrickPowerupSlow:
			triggerPowerupSlow (item);
			break;

		case Tether.Collectible.Type.BrickPowerupMultiball:
			triggerPowerupMultiball (item);
			break;

		case Tether.Collectible.Type.BrickPowerupShooter:
			triggerPowerupShooter (item);
			break;

		case Tether.Collectible.Type.BrickPowerupMagnet:
			triggerPowerupMagnet (item);
			break;

		case Tether.Collectible.Type.BrickPowerupSpike:
			triggerPowerupSpike (item);
			break;

        case Tether.Collectible.Type.BrickPowerupRocket:
                triggerPowerupRocket (item);
                break;

            case Tether.Collectible.Type.BrickPowerupSwitch:
                triggerPowerupSwitch2(item);
                break;

            case Tether.Collectible.Type.BrickPowerupReset:
                triggerPowerupReset(item);
                break;

            case Tether.Collectible.Type.ReboundTriggerEnd:
                triggerEndCollect(item, withBall, withPaddle);
		        break;

		default:
			base.itemCollected(item, withBall, withPaddle);
			break;
		}
	}

	override public int getCollectibleCount(Tether.Collectible item)
	{
		return item.getCollectCount ();
	}

    /// <summary>
    /// No obstacle kills a ball here; balls leave play through goals and level completion.
    /// </summary>
    public override bool shouldObstacleKill(ColorBall ball, Tether.LevelItem obstacle)
    {
        return false;
    }

	/// <summary>
	/// Launches every ball resting at a paddle along ballStartDir. y is flipped for an AI serve and
	/// x for a serve to the left. x also alternates between resting balls. For example, with
	/// (0.707, 0.707), shootUp false and startR true, the first ball goes (-0.707, -0.707) and the
	/// second (0.707, -0.707).
	/// </summary>
	void startBalls(bool shootUp, bool startR)
	{
		bool startedAny = false;

        bool alternate = false;
		for (int i = 0; i < activeBalls.Count; ++i)
		{
            ColorBall ball = activeBalls[i];
            if (ball.getState() == ColorBall.BallState.Resting)
			{
				startedAny = true;

				if (modeTitleStart != null && modeTitleStart.isVisible())
				    modeTitleStart.hide(true);

				Vector3 moveDir = ballStartDir;
				if (!shootUp)
					moveDir.y = -moveDir.y;
				if (startR)
					moveDir.x = -moveDir.x;

                if (alternate)
                    moveDir.x = -moveDir.x;
                alternate = !alternate;

				ball.slideTo (moveDir);
			}
		}

		// One bounce sound per call, however many balls were launched.
		if (startedAny)
			audioModel.Play (audioModel.ballBouncePaddle);
	}

	/// <summary>
	/// While the scoring tutorial is open the drag is refused (false). While a reset blocks drags
	/// it is swallowed (true) without moving the paddle.
	/// </summary>
	override public bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
        if (scoringTutorial != null && scoringTutorial.activeSelf)
            return false;

		if (stopAllDrags)
			return true;

        // The paddle position is read before dragStart sets the new target. A target to the left
        // of the paddle makes startR true, so the serve heads the way the drag pulls.
        var paddleL = activePaddle.mRB.position;

        activePaddle.dragStart(dragPos2D);
  

        if (playerStarter)
        {
            startBalls(true, paddleL.x > activePaddle.dragTarget.x);
        }

		if (modeTutorial != null)
			modeTutorial.hide(true);

        return true;
	}

	override public bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
        if (stopAllDrags)
            return true;


        var paddleL = activePaddle.mRB.position;
        activePaddle.dragUpdate(dragPos2D);

        // After a score reset this flag lets the first drag update serve, since drags during the
        // reset were ignored.
        if (serveOnActiveDrag)
        {
            serveOnActiveDrag = false;
            if (playerStarter)
            {
				startBalls(true, paddleL.x > activePaddle.dragTarget.x);
            }
        }

        return true;
	}

    /// <summary>
    /// Set at the end of resetBallAfterScore and consumed by the next dragUpdate.
    /// </summary>
    bool serveOnActiveDrag = false;
    /// <summary>
    /// True while the score-reset animation runs; all three drag handlers ignore input then.
    /// </summary>
    bool stopAllDrags = false;

	override public bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
        if (stopAllDrags)
            return true;

        activePaddle.dragEnd(dragPos2D);

        return true;
    }

    /// <summary>
    /// Returns the paddleLimits field.
    /// </summary>
    public Vector3 getMoveLimits()
    {
        return paddleLimits;
    }

	/// <summary>
	/// With one ball or none the paddle may always recolor it. With several balls, only a ball
	/// already matching one of the paddle's two colors can be recolored.
	/// </summary>
	public bool canRecolorBall (ColorPaddle pad, ColorBall ball)
	{
		if (activeBalls.Count <= 1 || ball.colorType == pad.colorL || ball.colorType == pad.colorR)
			return true;
		return false;
	}

	/// <summary>
	/// Clamps a size step into the range the width tables support. For example, with three grow
	/// entries step 5 becomes 3, and with one shrink entry step -2 becomes -1; 0 stays 0.
	/// </summary>
	public int getPaddleSizeStep(int step)
	{
		if (step > 0)
		    return Mathf.Clamp(step, 1, paddleWidthGrow.Length);
		else if (step < 0)
		    return -Mathf.Clamp(-step, 1, paddleWidthShrink.Length);
		return 0;
	}

	/// <summary>
	/// Maps a size step to a width: positive steps index paddleWidthGrow at step-1 and negative
	/// steps index paddleWidthShrink at -step-1, each clamped to the last entry. Step 0 gives
	/// paddleWidth, so step 2 gives paddleWidthGrow[1].
	/// </summary>
	public float getPaddleWidth(int step)
	{
	    if (step > 0)
	    {
	        var idx = step - 1;
	        var min = Mathf.Clamp(idx, 0, paddleWidthGrow.Length-1);
		    return paddleWidthGrow[min];
        }
	    else if (step < 0)
	    {
	        var idx = -step - 1;
	        var max = Mathf.Clamp(idx, 0, paddleWidthShrink.Length-1);
		    return paddleWidthShrink[max];
        }
	    return paddleWidth;
	}

    /// <summary>
    /// Invincible balls, such as spike balls, count as a same-color hit. A brick that breaks is
    /// queued once per frame, with a bounce sound only on first queueing. A brick that survives
    /// gives a bounce and a crack sound.
    /// </summary>
    public void ballHitBrick (ColorBall ball, LevelItemBrick item)
    {
        var sameColor = ball.isInvincible() || ball.colorType == item.getColorType();
        
        if (item.addHit(sameColor, 1))
        {
            if (!killBricks.Contains(item))
            {
                audioModel.Play (audioModel.ballBounceBrick);
                killBricks.Add(item);
            }
        }
        else 
        {
            audioModel.Play (audioModel.ballBounceBrick);
            audioModel.Play (audioModel.brickCrack);
        }
    }

	/// <summary>
	/// Boundary bricks only play a bounce sound; they take no damage here.
	/// </summary>
	public void ballHitBoundary (ColorBall ball, LevelItemBrick item)
	{
		audioModel.Play (audioModel.ballBounceBoundary);
	}

    /// <summary>
    /// Sets the ball's speed after a paddle bounce. A qualifying hit ramps from the base to base +
    /// speed-up + pass velocity over ballSpeedupTime. Otherwise a positive pass velocity ramps to
    /// base + passVel, and no pass velocity drops the ball to step 0 with its trail off. For
    /// example, base 9, speed-up 6 and passVel 1.5 give 16.5 for a qualifying hit and 10.5
    /// otherwise.
    /// </summary>
    public void ballHitPaddle(ColorBall ball, ColorPaddle paddle, bool hitSideR, ColorModel.Preset hitColor, ColorModel.Preset ballColor, float passVel)
    {
        if (speedupOnSameColor)
        {
            if (hitColor == ballColor)
            {//speedup
                audioModel.Play(audioModel.ballBouncePaddleFast);
                ball.setSlideSpeedUp(ballSpeedBase, ballSpeedBase + (ballSpeedupSpeed + passVel), ballSpeedupTime, Tether.Anim.Modes.EaseOut, true);
            }
            else if (passVel > 0)
            {
                ball.setSlideSpeedUp(ballSpeedBase, ballSpeedBase + passVel, ballSpeedupTime, Tether.Anim.Modes.EaseOut, true);
            }
            else
            {
                ball.setSlideSpeedStep(0, -1f, false);
                ball.disableTrail(true);
            }
        }
        else if (speedupOnPaddleRight)
        {
            // The side flag is inverted for the AI paddle before the check, so the rule is
            // mirrored between the two paddles.
            if (paddle == aiPaddle)
            {
                hitSideR = !hitSideR;
            }

            if (hitSideR)
            {//speedup
                audioModel.Play(audioModel.ballBouncePaddleFast);
                ball.setSlideSpeedUp(ballSpeedBase, ballSpeedBase + (ballSpeedupSpeed + passVel), ballSpeedupTime, Tether.Anim.Modes.EaseOut, true);
            }
            else if (passVel > 0)
            {
                ball.setSlideSpeedUp(ballSpeedBase, ballSpeedBase + passVel, ballSpeedupTime, Tether.Anim.Modes.EaseOut, true);
            }
            else
            {
                ball.setSlideSpeedStep(0, -1f, false);
                ball.disableTrail(true);
            }
        }

        // Impact feedback fires only for the player's own paddle; the bounce sound plays for both.
        if (paddle != aiPaddle)
        {
            Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Light);
        }
        audioModel.Play(audioModel.ballBouncePaddle);
    }

    /// <summary>
    /// Damage from sources other than a ball hit. The damage model's forceKill flag stands in for a
    /// same-color hit, and a brick that breaks is queued for ManagedLateUpdate.
    /// </summary>
    public void brickDamaged(LevelItemBrick item, ObstacleDamageModel dmg)
    {
        var sameColor = dmg.forceKill;

        if (item.addHit(sameColor, dmg.damage))
        {
            audioModel.Play(audioModel.brickHitByDamageable);
            killBricks.Add(item);
        }
        else 
        {
            audioModel.Play (audioModel.brickCrack);
        }
    }

    /// <summary>
    /// Breaks one brick: releases its glow, plays the break sound after audioDelay, kills the brick
    /// and places a brick-break effect tinted to the brick's color. It returns audioDelay plus a
    /// random step, so the caller can stagger the next brick's sound.
    /// </summary>
    public float brickBroke(LevelItemBrick item, bool canFinishLevel, float audioDelay)
    {
        if (brickGlows.ContainsKey(item.gameObject))
        {
            releaseBrickGlow(brickGlows[item.gameObject]);
            brickGlows.Remove(item.gameObject);
        }

        audioModel.PlayDelayed(audioModel.brickBreak, audioDelay);
        audioDelay += RandomModel.Range(multiBrickAudioDelays.x, multiBrickAudioDelays.y);

        // The brick is killed after its glow is released, so no marker is left on it.
        item.forceKill();


        if (brickBreakPrefab != null)
        {
            GameObject fx = prefabPool.getInstance(brickBreakPrefab);
            fx.transform.position = item.getBrickPosition();

            if (recolorBrickBreak)
            {
                // Only the main module's start color is replaced; the rest of the gradient setup
                // is kept.
                ParticleSystem partSys = fx.GetComponent<ParticleSystem>();
                if (partSys != null)
                {
                    ParticleSystem.MainModule main = partSys.main;
                    ParticleSystem.MinMaxGradient partColor = main.startColor;
                    Color newColor = ColorModel.getColor(item.getColorType());
                    partColor.color = newColor;
                    main.startColor = partColor;
                }
            }
        }

        return audioDelay;
    }

    /// <summary>
    /// Registration follows the component's enabled state, so queued bricks are only processed
    /// while the controller is enabled.
    /// </summary>
    private void OnEnable()
    {
        ManagedUpdateController.registerLateUpdate(this);
    }

    private void OnDisable()
    {
        ManagedUpdateController.unregisterLateUpdate(this);
    }

    /// <summary>
    /// Processes every brick queued this frame in order, sharing one growing audio delay, then
    /// clears the queue so each brick breaks once.
    /// </summary>
    public void ManagedLateUpdate()
    {
        if (killBricks.Count > 0)
        {
            float audioDelay = 0;
            for (int i = 0; i < killBricks.Count; ++i)
            {
                audioDelay = brickBroke(killBricks[i], false, audioDelay);
                spawnStuffFromBrick(killBricks[i], true);
            }
            killBricks.Clear();
        }
    }

    /// <summary>
    /// A brick marked forcePowerup always drops a powerup: a random pick from its allowed types, or
    /// any random powerup. Other bricks roll the ramped chance. For example, 30 s since the ramp
    /// start with a 60 s ramp and 0–10% gives 5%. On a miss the brick drops the scheduled star
    /// instead.
    /// </summary>
    void spawnStuffFromBrick(LevelItemBrick item, bool canDropRandom)
    {
        if (item.forcePowerup)
        {
            //pick random powerup
            if (item.limitPowerupTypes != null && item.limitPowerupTypes.Length > 0)
            {
                int rand = RandomModel.Range(0, item.limitPowerupTypes.Length);
                spawnPowerup(item.limitPowerupTypes[rand], item.getBrickPosition());
            }
            else
            {
                spawnRandomPowerup(item.getBrickPosition());
            }
        }
        else if (canDropRandom)
        {
            var elapsedTime = Tether.TimeModel.Instance.timeSinceLoad(Tether.TimeModel.Channel.Level) - lastPowerupTime;
            var chancePct = Mathf.Clamp01(elapsedTime / powerupChanceRampTime);
            float chance = Mathf.Lerp(powerupChance.x, powerupChance.y, chancePct);
            if ((RandomModel.Value() * 100f) < chance)
            {
                spawnRandomPowerup(item.getBrickPosition());
            }
            else
            {
                dropStar(applyStarSchedule(false), item.getBrickPosition());
            }
        }
    }

    /// <summary>
    /// Maps each brick powerup type to its prefab; any other type yields null.
    /// </summary>
    GameObject getPrefabForPowerup(Tether.Collectible.Type which)
    {
        switch (which)
        {
            case Tether.Collectible.Type.BrickPowerupGrow:
                return powerupPrefabGrow;
            case Tether.Collectible.Type.BrickPowerupShrink:
                return powerupPrefabShrink;
            case Tether.Collectible.Type.BrickPowerupFast:
                return powerupPrefabFast;
            case Tether.Collectible.Type.BrickPowerupSlow:
                return powerupPrefabSlow;
            case Tether.Collectible.Type.BrickPowerupMultiball:
                return powerupPrefabMultiball;
            case Tether.Collectible.Type.BrickPowerupShooter:
                return powerupPrefabShooter;
            case Tether.Collectible.Type.BrickPowerupMagnet:
                return powerupPrefabMagnet;
            case Tether.Collectible.Type.BrickPowerupSpike:
                return powerupPrefabSpike;
            case Tether.Collectible.Type.BrickPowerupRocket:
                return powerupPrefabRocket;
            case Tether.Collectible.Type.BrickPowerupSwitch:
                return powerupPrefabSwitch;
            case Tether.Collectible.Type.BrickPowerupReset:
                return powerupPrefabReset;
        }

        return null;
    }

    /// <summary>
    /// Picks uniformly from randomPowerups, and restarts the chance ramp first when
    /// powerupChanceReset is set.
    /// </summary>
    bool spawnRandomPowerup(Vector3 pos)
    {
        int rand = RandomModel.Range(0, randomPowerups.Length);
        Tether.Collectible.Type powerToSpawn = randomPowerups[rand];
        if (powerupChanceReset)
        {
            lastPowerupTime = Tether.TimeModel.Instance.timeSinceLoad(Tether.TimeModel.Channel.Level);
        }

        return spawnPowerup(powerToSpawn, pos);
    }

    /// <summary>
    /// Activates a pooled powerup at pos. It returns true only when the instance carries
    /// CollectiblePowerup, which is then tracked and refreshed. Otherwise the instance is turned
    /// back off and the call returns false.
    /// </summary>
    bool spawnPowerup(Tether.Collectible.Type which, Vector3 pos)
    {
        GameObject prefabToSpawn = getPrefabForPowerup(which);

        var poweupInst = prefabPool.getInstance(prefabToSpawn);
        if (poweupInst != null)
        {
            poweupInst.Activate();
            poweupInst.transform.position = pos;

            var pup = poweupInst.GetComponent<CollectiblePowerup>();
            if (pup != null)
            {
                audioModel.Play(audioModel.powerupSpawn);
                activePowerups.Add(poweupInst);
                pup.refreshItem();
                return true;
            }
            else
            {
                Debug.LogFormat("FAILED to spawn powerup at pos {0}", pos);
                poweupInst.Deactivate();
            }
        }
        return false;
    }


    /// <summary>
    /// A null prefab, for example when the star schedule yields nothing, drops nothing.
    /// </summary>
    void dropStar (GameObject starDropPrefab, Vector3 pos)
    {
        // drop a star that you can collect
        if (starDropPrefab == null)
            return;

        var starInst = prefabPool.getInstance(starDropPrefab);
        starInst.transform.position = pos;

        var collectible = starInst.GetComponent<Tether.Collectible>();
        collectible.spawnItem(false);
    }

    /// <summary>
    /// Each collect handler plays the collect sound and stops tracking the picked-up instance
    /// before applying its effect; this one widens the player's paddle.
    /// </summary>
    void triggerPowerupGrow(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        activePaddle.addPowerupGrow ();
    }

    void triggerPowerupShrink(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        activePaddle.addPowerupShrink ();
    }

    /// <summary>
    /// Raises every active ball one speed step above its current step for powerupFastTime seconds.
    /// </summary>
    void triggerPowerupFast(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        for (int i = 0; i < activeBalls.Count; ++i)
		{
            activeBalls[i].setSlideSpeedStep (activeBalls[i].slideSpeedStep + 1, powerupFastTime, true);
		}
    }

    /// <summary>
    /// Slows every active ball to ballSlowdownSpeed for ballSlowdownTime.
    /// </summary>
    void triggerPowerupSlow(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        for (int i = 0; i < activeBalls.Count; ++i)
        {
            activeBalls[i].setSlideSpeedDown (ballSlowdownSpeed, ballSlowdownTime);
        }
    }

    public float getSpeedForSlowdown()
    {
        return ballSlowdownSpeed;
    }

    /// <summary>
    /// Only two speeds exist: step 0 gives the base speed and any higher step gives base plus
    /// ballSpeedupSpeed. For example, with base 8 and speed-up 6, step 3 clamps to 1 and gives 14.
    /// </summary>
    public float getSpeedForStep(int step)
    {
        int limitedStep = limitSpeedSteps(step);
        if (limitedStep > 0)
            return ballSpeedBase + ballSpeedupSpeed;

        return ballSpeedBase;
    }

    public int limitSpeedSteps(int targetStep)
    {
        return Mathf.Clamp(targetStep, 0, 1);
    }

    /// <summary>
    /// The half-span and midpoint reproduce the paddle's min and max bounce angles, converted from
    /// degrees to radians. For example, 20–60 degrees yields about 0.35–1.05.
    /// </summary>
    Vector2 getRandomBounceAngleRange()
    {
        var range = (activePaddle.bounceAngleMinMax.y - activePaddle.bounceAngleMinMax.x) / 2f;
        var middle = Mathf.Lerp(activePaddle.bounceAngleMinMax.x, activePaddle.bounceAngleMinMax.y, 0.5f);
        return new Vector2(middle - range, middle + range) * Mathf.Deg2Rad;
    }

    /// <summary>
    /// Spawns two balls at the pickup. The first takes the paddle's left color and a negated angle,
    /// the second the right color and a positive one. Direction is (sin, cos), so angles are
    /// measured from straight up and negative ones lean left.
    /// </summary>
    private void triggerPowerupMultiball(Tether.Collectible item)
	{
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        var flipFlop = true;
        var angleRange = getRandomBounceAngleRange();
        for (int i = 0; i < 2; ++i)
        {
            ColorModel.Preset color;
            var ang = RandomModel.Range(angleRange.x, angleRange.y);
            if (flipFlop)
            {
                ang = -ang;
                color = activePaddle.colorL;
            }
            else
                color = activePaddle.colorR;

            flipFlop = !flipFlop;

		    ColorBall extraBall = spawnNewBall(color, item.transform.position);

            Vector2 dir = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));
		    extraBall.slideTo (dir);
        }
	}

    void triggerPowerupShooter(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        Debug.LogFormat("Spawn shooter");
    }

    void triggerPowerupMagnet(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        Debug.LogFormat("spawn magnet");
        activePaddle.addPowerupMagnet();
    }

    /// <summary>
    /// Launches one spike ball upward at a random bounce angle, to either side. Its color comes
    /// from getStartColorWithLookAhead, which also overwrites startColor.
    /// </summary>
    void triggerPowerupSpike(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        Vector2 angleRange = getRandomBounceAngleRange();
        float ang = RandomModel.Range(angleRange.x, angleRange.y);
        if (RandomModel.Bool())
            ang = -ang;
        ColorBall spikeBall = spawnNewBall(getStartColorWithLookAhead(), item.transform.position);

        Vector2 dir = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));
        spikeBall.slideTo (dir);

        activateSpikeBall (spikeBall);
    }

    /// <summary>
    /// Makes the ball invincible and invisible (alpha 0) at speed step 1. A pooled spike object
    /// rides on it, and powerupTimedOut is called back after spikePowerupTime.
    /// </summary>
    void activateSpikeBall (ColorBall ball)
    {
        spikeActiveUntil = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level) + spikePowerupTime;
        ball.setInvincible(float.MaxValue);
        ball.setAlpha(0f);
        ball.setSlideSpeedStep(1, -1f, false);

        var spikeObj = prefabPool.getInstance(spikeBallPrefab);
        ball.trackPowerupObject(this, Tether.Collectible.Type.BrickPowerupSpike, spikeObj, true, spikePowerupTime);
    }

    /// <summary>
    /// Restores every active ball, spike or not: invincibility off, full alpha, trail color, no
    /// attached object, speed step 0.
    /// </summary>
    void deactivateSpikeBalls ()
    {
        for (int i = 0; i < activeBalls.Count; ++i)
        {
            activeBalls [i].setInvincible(0f);
            activeBalls [i].setAlpha (1f);
            activeBalls [i].updateTrailColor ();
            activeBalls[i].clearPowerupObject();
            activeBalls[i].setSlideSpeedStep(0, -1f, false);
        }
    }

    /// <summary>
    /// Only the spike powerup is undone here, and only on the ball whose timer ran out.
    /// </summary>
    public void powerupTimedOut(ColorBall ball, Tether.Collectible.Type type,
        GameObject powerupObject)
    {
        if (type == Tether.Collectible.Type.BrickPowerupSpike)
        {
            ball.setInvincible(0f);
            ball.setAlpha(1f);
            ball.updateTrailColor();
            ball.clearPowerupObject();
            ball.setSlideSpeedStep(0, -1f, false);
        }
    }

	/// <summary>
	/// Launches a pooled rocket from the pickup position, passing this controller and the player
	/// paddle's transform; the launch sound plays only if the instance has a ColorRocket.
	/// </summary>
	void triggerPowerupRocket(Tether.Collectible item)
	{
		audioModel.Play(audioModel.powerupCollect);
		activePowerups.Remove(item.gameObject);

		GameObject powerupObj = prefabPool.getInstance(rocketPrefab);
		if (powerupObj != null)
		{
			powerupObj.Activate();
			powerupObj.transform.position = item.mTransform.position;

			ColorRocket rocket = powerupObj.GetComponent<ColorRocket>();
			if (rocket != null)
			{
				rocket.launch(this, activePaddle.mTransform);
				audioModel.Play(audioModel.powerupRocketStart);
			}
		}
	}

	/// <summary>
	/// Called back by the rocket; it only plays the explosion sound.
	/// </summary>
	public void rocketExploded (ColorRocket rocket)
	{
		audioModel.Play (audioModel.powerupRocketExplode);
	}

	void triggerPowerupSwitch1(Tether.Collectible item)
    {
        audioModel.Play (audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        activePaddle.addPowerupSwitch();
    }

    /// <summary>
    /// Spawns four balls at the pickup, in Blue, Gold, Purple and Pink. Their angles alternate sign
    /// so they fan out to both sides.
    /// </summary>
    void triggerPowerupSwitch2(Tether.Collectible item)
    {
        audioModel.Play(audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        var flipFlop = true;
        var angleRange = getRandomBounceAngleRange();
        for (int i = 0; i < 4; ++i)
        {
            var ang = RandomModel.Range(angleRange.x, angleRange.y);
            if (flipFlop)
                ang = -ang;
            flipFlop = !flipFlop;

            var color = ColorModel.Preset.Blue;
            switch (i)
            {
                case 0:
                    color = ColorModel.Preset.Blue;
                    break;
                case 1:
                    color = ColorModel.Preset.Gold;
                    break;
                case 2:
                    color = ColorModel.Preset.Purple;
                    break;
                case 3:
                    color = ColorModel.Preset.Pink;
                    break;
            }
            ColorBall extraBall = spawnNewBall(color, item.transform.position);

            Vector2 dir = new Vector2(Mathf.Sin(ang), Mathf.Cos(ang));
            extraBall.slideTo(dir);
        }
    }

    /// <summary>
    /// Ends a running spike on all balls first, then clears the paddle's own powerups.
    /// </summary>
    void triggerPowerupReset(Tether.Collectible item)
    {
        audioModel.Play(audioModel.powerupCollect);
        activePowerups.Remove(item.gameObject);

        if (spikeActiveUntil > 0)
        {
            spikeActiveUntil = 0;
            deactivateSpikeBalls();
        }

        activePaddle.resetPowerups();
    }

	/// <summary>
	/// The end trigger completes the level only for a ball whose color matches one of the player
	/// paddle's two colors. A missing ball or paddle ignores the event.
	/// </summary>
	void triggerEndCollect(Tether.Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		if (withBall == null || aiPaddle == null || activePaddle == null)
			return;

	    if (withBall.colorType == activePaddle.colorL || withBall.colorType == activePaddle.colorR)
	    {
	        levelComplete(null);
        }
    }

	/// <summary>
	/// The trigger argument is not used. All balls are restored from spike mode and removed before
	/// the game delegate is told, with 1.3 passed as the delay argument.
	/// </summary>
	void levelComplete(TriggerEndGoal trigger)
	{
	    FX.instance.spawnLevelDone(activePaddle.mTransform);

	    deactivateSpikeBalls();
	    for (int i = 0; i < activeBalls.Count; ++i)
	    {
	        activeBalls[i].Deactivate();
	    }
	    activeBalls.Clear();

        gameDelegate.levelComplete(null, 1.3f, null);
	}

    public List<ColorBall> getActiveBalls ()
    {
        return activeBalls;
    }

    public void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal)
    {
    }

    /// <summary>
    /// Scores a goal for the side named by goalPlayer. The scan takes the first matching slot, and
    /// if it is already scored, keeps looking for a later unscored one. For example, with [Blue,
    /// Blue, Gold], the first Blue fills slot 0, the second fills slot 1, and a third is shown as a
    /// non-scoring hit on slot 1. If no slot matches, the non-scoring hit is shown on slot 0.
    /// </summary>
    public void ballEnteredGoal(ColorBall ball, GameObject goal, bool goalPlayer, bool goalAI)
    {
        bool scoreIt = false;
        int indexNeeded = 0;
        int indexAlreadyScored = 0;

        if (goalPlayer)
        {
            for (int i = 0; i < winColors.Length; ++i)
            {
                if (winColors[i] == ColorModel.Preset.None || winColors[i] == ColorModel.Preset.Random)
                { //wildcard color - always matches
                    scoreIt = true;
                }
                else if (winColors[i] == ball.colorType)
                {
                    scoreIt = true;
                }

                if (scoreIt)
                {
                    if (scoreCountPlayer[i] == 0)
                    {
                        scoreCountPlayer[i] = 1;
                        indexNeeded = i;
                        break;
                    }
                    else
                    {
                        indexAlreadyScored = i;
                        scoreIt = false;
                    }
                }
            }

            if (scoreIt)
            {
                audioModel.Play(audioModel.scorePlayerNeeded);
                modeScoreView.setHit(indexNeeded, true, true, ball.getColor());
            }
            else
            {
                audioModel.Play(audioModel.scorePlayerNotNeeded);
                modeScoreView.showNonScoringHit(indexAlreadyScored, true, ball.getColor());
            }
        }
        else
        {
            for (int i = 0; i < winColors.Length; ++i)
            {
                if (winColors[i] == ColorModel.Preset.None || winColors[i] == ColorModel.Preset.Random)
                { //wildcard color - always matches
                    scoreIt = true;
                }
                else if (winColors[i] == ball.colorType)
                {
                    scoreIt = true;
                }

                if (scoreIt)
                {
                    if (scoreCountAI[i] == 0)
                    {
                        scoreCountAI[i] = 1;
                        indexNeeded = i;
                        break;
                    }
                    else
                    {
                        indexAlreadyScored = i;
                        scoreIt = false;
                    }
                }
            }

            if (scoreIt)
            {
                audioModel.Play(audioModel.scoreAINeeded);
                modeScoreView.setHit(indexNeeded, false, true, ball.getColor());

                Tether.TransitionView.showFlash(Colors.white());
            }
            else
            {
                audioModel.Play(audioModel.scoreAINotNeeded);
                modeScoreView.showNonScoringHit(indexAlreadyScored, false, ball.getColor());
            }
        }

        FX.instance.spawnBallExplosion(ball.transform, false);
        // The serve is reset only when unTrackBall reports the ball was removed.
        bool removed = unTrackBall(ball);

        // checkWinCondition runs only after a real score, and a level that ends there skips the
        // re-serve.
        if (!scoreIt || !checkWinCondition())
        {
            if (removed)
            {
                if (loserStarts)
                {
                    // With loserStarts on, a ball in the goal flagged goalPlayer hands the next
                    // serve to the AI, and any other goal hands it to the player.
                    playerStarter = !goalPlayer;
                }

                StartCoroutine(resetBallAfterScore());
            }
        }

        // Star drops on scoring happen only for goals flagged goalPlayer, above the player's
        // paddle.
        if (goalPlayer)
        {
            Vector3 dropPos = activePaddle.mTransform.position;

            if (dropStarOnScore)
            {
                dropStar(applyStarSchedule(false), dropPos + (Vector3.up * starDropHeight));
            }
        }
    }

    /// <summary>
    /// Places the respawn effect at the serve position, flipped 180 degrees when the AI serves. It
    /// is tinted with startColor and given the active ball's sprite, so activeBall must already
    /// exist.
    /// </summary>
    void customizeBallRespawn ()
    {
        if (ballRespawnEffect == null)
            return;
        ballRespawnEffect.transform.position = getBallStartPosition();
        if (playerStarter)
        {
            ballRespawnEffect.transform.eulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            ballRespawnEffect.transform.eulerAngles = new Vector3(0f, 0f, 180f);
        }

        var ballColor = ColorModel.getColor(startColor);
        for (int i = 0; i < ballRespawnColors.Length; ++i)
        {
            ballRespawnColors[i].setNewColor(ballColor);
        }

        for (int i = 0; i < ballRespawnMatUps.Length; ++i)
        {
            ballRespawnMatUps[i].updateWithSprite(activeBall.sprite.sprite);
        }
    }

    /// <summary>
    /// Score-reset sequence. It blocks drags, picks the next color, plays the respawn effect and
    /// slides both paddles home over ballResetDelay. It then re-serves the ball, snaps the paddles
    /// exactly, re-enables drags and arms serveOnActiveDrag. If the AI serves, it waits
    /// startDelayAI and launches.
    /// </summary>
    IEnumerator resetBallAfterScore ()
    {
        stopAllDrags = true;

        startColor = getStartColorWithLookAhead();

        activeBall.stopSpin();
        if (useCustomBallRespawn && ballRespawnEffect != null)
        {
            customizeBallRespawn();
            ballRespawnEffect.Activate();
        }
        else
        {
            StartCoroutine(FX.instance.spawnImplosion(getBallStartPosition(), false));
        }

        // move paddles back to position
        var padPos = getPaddleStartPosition();
        var oppPos = getPaddleOpponentPosition();
        var startPosPad = activePaddle.mTransform.position;
	    var startPosAI =  aiPaddle.mTransform.position;

        // The slide runs alongside the wait below; the teleports after the wait guarantee the
        // exact final positions.
        StartCoroutine(Tether.Anim.interp(ballResetDelay, 0f, Tether.Anim.Modes.Linear, (pct) =>
        {
            activePaddle.moveTo(Vector3.Lerp(startPosPad, padPos, pct));
            aiPaddle.moveTo(Vector3.Lerp(startPosAI, oppPos, pct));
        }));

        yield return new WaitForSeconds(ballResetDelay);

        trackBall(true);

        activePaddle.teleport(getPaddleStartPosition());
        aiPaddle.teleport(getPaddleOpponentPosition());
        paddleAI.reset();

        stopAllDrags = false;

        // The player's next drag update serves even if the drag started before input was
        // unblocked.
        serveOnActiveDrag = true;

        activeBall.resumeSpin();

        // if AI turn, wait for a moment then serve
        if (!playerStarter)
        {
            yield return new WaitForSeconds(startDelayAI);
            bool started = false;
            // Polls once per frame while the player time channel is paused, so the AI never serves
            // during a pause.
            do
            {
                if (Tether.TimeModel.Instance.isPaused(Tether.TimeModel.Channel.Player))
                {
                    yield return null;
                }
                else
                {
                    startBalls(false, RandomModel.Bool());
                    started = true;
                }
            } while (!started);
        }
    }


    /// <summary>
    /// A boost trigger ramps the ball from base to base plus ballSpeedupSpeed, with no pass
    /// velocity added.
    /// </summary>
    public void ballEnteredBoost(ColorBall ball, GameObject boost)
    {
        audioModel.Play(audioModel.ballHitSpeedupTrigger);

        ball.setSlideSpeedUp(ballSpeedBase, ballSpeedBase + ballSpeedupSpeed,
            ballSpeedupTime, Tether.Anim.Modes.EaseOut, true);
    }

    /// <summary>
    /// A teleport trigger only plays a sound here.
    /// </summary>
    public void ballEnteredTeleport(ColorBall ball, GameObject obj)
    {
        audioModel.Play(audioModel.ballTeleported);
    }

    /// <summary>
    /// A side wins when all of its slots are at least 1. The player is checked first and completes
    /// the level; an AI win fails it. When neither side is done, a medium impact fires and the call
    /// returns false.
    /// </summary>
    bool checkWinCondition()
    {
        // player has scored the needed colors
        bool allDone = true;
        for (int i = 0; i < scoreCountPlayer.Length; ++i)
        {
            if (scoreCountPlayer[i] <= 0)
            {
                allDone = false;
                break;
            }
        }

        if (allDone)
        {
            levelComplete(null);
            return true;
        }
        else
        {
            allDone = true;
            for (int i = 0; i < scoreCountAI.Length; ++i)
            {
                if (scoreCountAI[i] <= 0)
                {
                    allDone = false;
                    break;
                }
            }

            if (allDone)
            {
                gameDelegate.levelFailed();
                return true;
            }
        }

        Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Medium);
        return false;
    }

    /// <summary>
    /// Spawns a ball, moves it to pos, starts simulation at speed step 0 with this controller as
    /// speed delegate, then sets its color.
    /// </summary>
    private ColorBall spawnNewBall(ColorModel.Preset colorType, Vector3 pos)
	{
        ColorBall ball = spawnNewBall();
        ball.teleport(pos);
        ball.startSimulation();
        ball.ballSpeedDelegate = this;
        ball.setSlideSpeedStep(0, -1f, false);
        ball.setColor(colorType);

        return ball;
    }
}
