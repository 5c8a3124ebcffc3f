/*
 * Drives a two-color mode in which the camera background follows the active ball's color and
 * everything drawn over it is recolored to the inverse of that background. activate and reset
 * paint the background from the stored preset, and each managed late update compares the ball's
 * color with that preset and, on a change, starts a timed fade. Each step of the fade goes through
 * applyBackgroundColor, which recolors the camera, timer score, qualifying stars, start item and
 * mode titles. Level items receive an odd flag from a running count, both when a standard level's
 * start item is set up and as endless items spawn. On continue, the ball returns to the last safe
 * switcher and nearby switchers are adjusted.
 */
using UnityEngine;
using System;
using Tether;

public class GameModeControllerBlackWhite : GameModeController, IManagedLateUpdate
{
    #region inspector
    [Header("Audio")]
    public ModeAudioModelClassic audioModel;

    public ColorModel.Preset endlessStartColor = ColorModel.Preset.Gold;
    #endregion


    #region members    
    /// <summary>
    /// Counts down from colorFadeTimeMax to zero; any value above zero means a fade is in progress,
    /// which both beginColorFade and updateBackgroundFade test.
    /// </summary>
    private float colorFadeTime;
    public float colorFadeTimeMax = 1.0f;
    public Tether.Anim.Modes colorFadeMode = Tether.Anim.Modes.EaseInOut;
    private Color colorFadeStart;
    /// <summary>
    /// Holds the fade target even after the fade ends, so backgroundInverted keeps reading the
    /// current background from it.
    /// </summary>
    private Color colorFadeEnd;

    private GameTimerView gameTimer;
    /// <summary>
    /// Running count for endless mode, restarted by endlessLevelReset and advanced only by items
    /// whose advanceOdd is set.
    /// </summary>
    private int endlessItemsSpawned;

    /// <summary>
    /// Buffer for the overlap query in clearNearestSwitcher; hits beyond its eight slots are not
    /// reported.
    /// </summary>
    private Collider2D[] hitCastResults;
    private LevelItemStartBlackWhite startItemBlackWhite;

    /// <summary>
    /// Cached so itemSpawning can recolor newly spawned stars without inverting the background
    /// color again.
    /// </summary>
    private Color invertedColor;

    /// <summary>
    /// Preset currently shown or being faded toward; updateBackgrounds compares it with the ball's
    /// color to detect a switch.
    /// </summary>
    ColorModel.Preset bgColor = ColorModel.Preset.Blue;

    #endregion

    public override void setupLayoutDelegate()
    {
        layoutDelegate = new LevelLayoutDelegateStackVertMultipath();
    }

    public override bool tapStart (Vector2 inputPos)
	{
        if (base.tapStart(inputPos))
        {
			// The tap sound plays only when the base class accepted the tap.
			audioModel.Play (audioModel.tapBall);
            return true;
        }
        return false;
    }

    public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
    {
        base.activate(newDel, cam);
		
        setupBackgrounds();
        ColorModel.instance.enableRandomColors(2);

        if (hitCastResults == null)
        {
            // Allocated once and reused on later activations, so the non-allocating overlap query
            // never needs a new array.
            hitCastResults = new Collider2D[8];
        }
    }

    /// <summary>
    /// Precedence is the endless override when in endless mode and not None, then the start item's
    /// endlessForceSwitch, then Blue; the result is resolved through getStartColorNoLookAhead, so a
    /// Gold override comes back unchanged through its default branch.
    /// </summary>
    protected override ColorModel.Preset getStartColorWithLookAhead()
    {
        // check for an endless override
        if(GameModeModel.isEndless(AppModel.ActiveMode) && endlessStartColor != ColorModel.Preset.None)
        {
            startColor = endlessStartColor;
        }
		else if(startItem != null)
        {
			startColor = startItem.endlessForceSwitch;
		}
		else
		{
			startColor = ColorModel.Preset.Blue;
		}
        return getStartColorNoLookAhead();
    }

    protected override ColorModel.Preset getStartColorNoLookAhead()
    {
        // Random presets resolve to one color of a fixed pair, with None, Random and Random3 all
        // falling back to the blue/gold pair; concrete presets pass through as they are.
        switch (startColor)
        {
            case ColorModel.Preset.Random:
            case ColorModel.Preset.Random3:
            case ColorModel.Preset.RandomBlueGold:
            case ColorModel.Preset.None: // treat None as Default
                return ColorModel.randomBlueGold();
            case ColorModel.Preset.RandomBluePink:
                return ColorModel.randomBluePink();
            case ColorModel.Preset.RandomBluePurple:
                return ColorModel.randomBluePurple();
            case ColorModel.Preset.RandomGoldPurple:
                return ColorModel.randomGoldPurple();
            case ColorModel.Preset.RandomPinkGold:
                return ColorModel.randomPinkGold();
            case ColorModel.Preset.RandomPinkPurple:
                return ColorModel.randomPinkPurple();
            default:
                return startColor;
        }
    }

    public override void reset()
    {
        base.reset();
        // Repaints from the stored bgColor preset, which reset itself does not change.
        setupBackgrounds();
    }

    public override void setupStartItem(GameObject obstacleParent)
    {
        base.setupStartItem(obstacleParent);

        // cache start item
        startItemBlackWhite = startItem as LevelItemStartBlackWhite;

        if (!GameModeModel.isEndless(AppModel.ActiveMode))
        {
            // setup odd/even for standard levels
            ILevelItemManager manager = null;
            // The layout model is preferred and the editor organizer is the fallback; with
            // neither, no item gets its odd flag set.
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
                int itemsSpawned = 0;
                LevelItem item = startItem;
                // Walks from the start item until getNextItem returns null. Only advanceOdd items
                // bump the count, while the rest take the current parity; advanceOdd values of
                // true, false and true give counts of 1, 1 and 2, and so odd, odd, even.
                do
                {
                    item = manager.getNextItem(item);
                    if (item != null && item is LevelItemBlackWhite)
                    {
                        LevelItemBlackWhite bwItem = (LevelItemBlackWhite)item;
                        if (bwItem.advanceOdd)
                        {
                            itemsSpawned += 1;
                        }
                        bwItem.setOdd((itemsSpawned % 2) == 1);
                    }
                } while (item != null);
            }
        }
    }
    public override void endlessLevelReset()
    {
        // Restarts endless parity so the first advancing item of a new run is odd again.
        endlessItemsSpawned = 0;
    }

    public override void endlessItemSpawned(LevelItem item)
    {
        if (item is LevelItemBlackWhite)
        {
            LevelItemBlackWhite bwItem = (LevelItemBlackWhite)item;

            if (bwItem.advanceOdd)
            {
                endlessItemsSpawned += 1;
            }
            // Same parity rule as standard levels, applied one item at a time as endless items
            // spawn.
            bwItem.setOdd((endlessItemsSpawned % 2) == 1);
        }
    }

    public override void beginGame ()
	{
		base.beginGame ();


		// The first switcher is hidden when the start item is not the black-white type, or when it
		// asks for this.
		if(startItemBlackWhite == null || startItemBlackWhite.hideFirstSwitcher)
		{
			hideFirstSwitcher ();
		}
    }
    private void hideFirstSwitcher()
    {
        // hide switcher on first actual obstacle
        ILevelItemManager manager = null;
        if(LevelLayoutModel.Instance != null)
        {
            manager = LevelLayoutModel.Instance;
        }
        else if(LevelEditorOrganizer.Instance != null)
        {
            manager = LevelEditorOrganizer.Instance;
        }
        if(manager != null)
        {
            // Only the first item after the start item is affected.
            LevelItem firstItem = manager.getNextItem(startItem);
            if (firstItem != null)
            {
                firstItem.hideSwitcher();
            }
        }
    }

    public override void trackBall(bool firstBall)
    {
        base.trackBall(firstBall);
        updateBackgrounds();
        // Passing false snaps any started fade straight to its end color, so a newly tracked ball
        // shows the correct background at once.
        updateBackgroundFade(false);
    }

    private void setupBackgrounds()
    {
        applyBackgroundColor(ColorModel.getColor(bgColor));
    }

    private void updateBackgrounds()
    {
        // switch background color
        if (activeBall != null && bgColor != activeBall.colorType)
        {
            // The old preset is captured before bgColor is overwritten, since it supplies the
            // fade's start color.
            ColorModel.Preset fromPreset = bgColor;
            bgColor = activeBall.colorType;
            Color fromColor = ColorModel.getColor(fromPreset);
            Color toColor = ColorModel.getColor(bgColor);
            beginColorFade(fromColor, toColor);
        }
    }

    private Color getBackgroundColor()
    {
        Camera cam = gameCamera.getCamera();
        return cam.backgroundColor;
    }

    /// <summary>
    /// Only stars with a collect count from 1 to 5 follow the background; all other collectibles
    /// keep their own color.
    /// </summary>
    private bool itemShouldToggleColor(Collectible item)
    {
        if(item.type == Collectible.Type.Star
        && item.getCollectCount() >= 1
        && item.getCollectCount() <= 5)
        {
            return true;
        }
        return false;
    }

    private void applyBackgroundColor(Color c)
    {
        Camera cam = gameCamera.getCamera();
        cam.backgroundColor = c;
        
        // Inverted once here and shared by every recolor below.
        invertedColor = Colors.invert(c);

        if (gameTimer != null)
        {
            gameTimer.setScoreColor(invertedColor);
        }

        var items = Collectible.ActiveSpawners;

        foreach (Collectible item in items)
        {
            if (itemShouldToggleColor(item))
            {
                item.setItemColor(invertedColor);
            }
        }

        if(startItemBlackWhite != null)
        {
            startItemBlackWhite.setColor(invertedColor);
        }
        if(modeTitleStart != null)
        {
            modeTitleStart.setColor(invertedColor);
        }
        if(modeTitleEnd != null)
        {
            modeTitleEnd.setColor(invertedColor);
        }
    }

    private void beginColorFade(Color fromColor, Color toColor)
    {
        // If a fade is still running, it restarts from the camera's current color rather than
        // fromColor, which avoids a visible jump; the full duration begins again either way.
        if (colorFadeTime > 0)
        {
            colorFadeStart = getBackgroundColor();
        }
        else
        {
            colorFadeStart = fromColor;
        }
        colorFadeTime = colorFadeTimeMax;
        colorFadeEnd = toColor;
    }

    private void updateBackgroundFade(bool animated)
    {
        if (animated)
        {
            if (colorFadeTime > 0)
            {
                // Uses the Level time channel, so the fade advances with level time rather than
                // with frame time.
                colorFadeTime -= TimeModel.Instance.deltaTime(TimeModel.Channel.Level);
                if (colorFadeTime < 0)
                {
                    // Clamped so the last animated step sits exactly at the end of the fade.
                    colorFadeTime = 0;
                }
                float pct = Anim.getPct(colorFadeTime, colorFadeTimeMax, colorFadeMode);
                // Lerp yields colorFadeEnd at a pct of 0 and colorFadeStart at a pct of 1.
                Color c = Color.Lerp(colorFadeEnd, colorFadeStart, pct);
                applyBackgroundColor(c);
            }
        }
        else
        {
            // The non-animated path skips the remaining steps and applies the end color directly.
            if(colorFadeTime > 0)
            {
                colorFadeTime = 0;
                applyBackgroundColor(colorFadeEnd);
            }
        }
    }

    public override void prepareTimer(GameTimerView timerView)
    {
        // Until this is set, applyBackgroundColor skips recoloring the score.
        gameTimer = timerView;
    }


    void OnEnable()
    {
        // Registration is paired with OnDisable, so a disabled controller receives no late
        // updates.
        ManagedUpdateController.registerLateUpdate(this);
    }

    void OnDisable()
    {
        ManagedUpdateController.unregisterLateUpdate(this);
    }

    public void ManagedLateUpdate()
    {
        // A color change is detected first, so its fade begins in this same frame's step.
        updateBackgrounds();
        updateBackgroundFade(true);
    }

    public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // Stars are refused here whichever of ball or paddle touches them.
        if(item.type == Collectible.Type.Star)
        {
            // don't allow ball to collect star items
            return false;
        }

        return base.collectItem(game, item, withBall, withPaddle);
    }

    public override bool backgroundInverted()
    {
        // Reads the fade target rather than the camera, so during a fade it already reports the
        // destination; a red channel above half counts as inverted.
        return colorFadeEnd.r > 0.5f;
    }

    #region callable
    public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        switch(item.type)
        {
            case Collectible.Type.Star:
                FX.instance.spawnStars(item, backgroundInverted());
                audioModel.Play(audioModel.collectStar);
                break;
            case Collectible.Type.ColorSwitch:
                // we need to track distance of safe switcher for continuing
                if (item.isSafe)
                {
                    // These three values are what continueGame restores the ball from.
                    lastCollectedItem = item;
                    lastSafeColor = activeBall.colorType;
                    lastSafePos = item.transform.position;
                }
                break;
            default:
                break;
        }
    }

	/// <summary>
	/// Relies on lastSafePos, lastCollectedItem and lastSafeColor having been stored by a safe
	/// switcher earlier in the run.
	/// </summary>
	public override void continueGame(LevelItem hitObstacle)
	{
		// reset obstacles for endless mode
		LevelItem.resetAllOnContinue ();

        // make sure our active ball wasn't deleted, we always need one
        if (!activeBalls.Contains(activeBall))
        {
            activeBalls.Add(activeBall);
        }

        // set to previous safe item
        Vector3 ballPosition = LevelLayoutModel.Instance.getSafeLocation(lastSafePos, lastCollectedItem);

        activeBall.setColor (lastSafeColor);
        // The ball is teleported before the camera snaps, so the snap uses its new position.
        activeBall.teleport (ballPosition);

        gameCamera.trackObject (activeBall.gameObject);
		gameCamera.snapToPosition(activeBall.mTransform.position);

        // Runs after the teleport because the switcher checks depend on the ball's restored
        // position.
        enableItemSwitchers();
    }

    public override GameObject gameContinued(bool backgroundContinue)
    {
        GameObject continueEffect = base.gameContinued(backgroundContinue);
        if (continueEffect != null)
        {
            // flip the particle color
            Color parColor = getBackgroundColor();
            // The continue particles are inverted against the background, matching the rest of the
            // recolored elements.
            parColor = Colors.invert(parColor);
            continueEffect.RecolorParticlesPreserveAlpha(parColor);
        }
        return continueEffect;
    }

    private void enableItemSwitchers()
    {
        Vector3 ballPos = activeBall.getPosition();

        // reenable item switchers
        var items = Collectible.ActiveSpawners;
        
        foreach (Collectible item in items)
        {
            if(item.type == Collectible.Type.ColorSwitch)
            {
                // only reenable switchers above the ball
                if (item.getCollectPosition().y > ballPos.y)
                {
                    item.spawnItem(false);
                }
            }
        }

        // Runs after respawning so a switcher that respawned on top of the ball is removed again.
        clearNearestSwitcher(lastCollectedItem);
    }

    private void clearNearestSwitcher(LevelItem fromItem)
    {
        // remove the switcher nearest the ball on continue
        Vector3 ballPos = activeBall.getPosition();
        Vector2 ballPosV2 = new Vector2(ballPos.x, ballPos.y);
        float ballSize = activeBall.getSize();
        int mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
        // Overlap circle centered on the ball, with the ball's size as radius, on the obstacle
        // layer.
        int numHits = Physics2D.OverlapCircleNonAlloc(ballPosV2, ballSize, hitCastResults, mask);
        if (numHits > 0)
        {
            // check for switchers
            for (int i = 0; i < numHits; i++)
            {
                Collider2D col = hitCastResults[i];
                CollectibleTrigger colItem = col.GetComponent<CollectibleTrigger>();
                if (colItem != null)
                {
                    Collectible spawner = colItem.parent;
                    if (spawner.type == Collectible.Type.ColorSwitch)
                    {
                        spawner.despawnItem();
                        // Turning off autoSpawn keeps the despawned switcher from coming back.
                        spawner.autoSpawn = false;
                    } // else - hit obstacles anyways, so the ball is not safe
                }
            }
        }
        
        if(fromItem != null && fromItem is LevelItemBlackWhite)
        {
            // The extra half unit widens the cleared area beyond the ball's own size.
            float safeDist = 0.5f;
            ((LevelItemBlackWhite)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize() + safeDist);
        }
    }

    public override bool isNewPositionFurther(Vector3 oldPos, Vector3 newPos)
    {
        // Always false, whatever positions are passed in.
        return false;
    }

    public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
        // After standard spawning, qualifying stars are recolored to match the current background.
        itemSpawningStandard(game, item);
        if(itemShouldToggleColor(item))
        {
            item.setItemColor(invertedColor);
        }
    }
    #endregion  
}
