/*
 * Runs a phoenix mode in which a ballistic spawner fires fireballs once the ball climbs past a
 * target height. Collecting enough fireballs turns the ball into a phoenix that flies upward,
 * hidden and invincible; during that flight stars count double and color switches are refused.
 * collectFireball advances a progress meter and sets the next firing height, and triggerPhoenix
 * starts the flight. moveComplete then ends the flight with a short invincibility. reset and
 * continueGame clear the phoenix state without animation, and endGame keeps the spawner off until
 * the next reset.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameModeControllerPhoenix : GameModeController
	, IBallMoveDelegate, IBallisticSpawnerDelegate, IPowerupGameDelegate, IManagedUpdate
{


	[Header("Audio")]
	public ModeAudioModelPhoenix audioModel;


	/// <summary>
	/// Counts toward fireballsToPhoenix; zeroed on reset and again when the phoenix triggers.
	/// </summary>
	private int fireballsCollected = 0;

	private bool phoenixActive = false;

	/*
	 * UI related
	 */
	[Header("Custom UI")]
	public GameObject customUIPrefab;
	private GameObject customUIParent;
	private GameTimerViewPhoenix timerViewPhoenix;
	/// <summary>
	/// Ball height above which ManagedUpdate re-enables the spawner; each collection and each
	/// finished flight moves it above the ball.
	/// </summary>
	private float targetFireHeight;

	// the phoenix FX is attached to the controller and not the level
	public GameObject phoenixEffectPrefab;

	public GameObject fireballCollectPrefab;

	public BallisticSpawner fireballSpawner;

	[Header("UI Prefab when collecting mode stuff")]
	public GameObject modeCollectPrefab;



	[Header("Tutorial")]
	public bool forceTutorial = false;
	public GameObject modeTutorialPrefab;
	private GameObject tutorialParent;


	private GameTimerView timerView;
	private GameObject phoenixEffect;
	private bool gameEnded = false;
	private LevelItemStartPhoenix startItemPhoenix;

	/*
	 * Parameters of this mode
	 * 
	 */
	[Header("Phoenix Flight params")]
	public int fireballsToPhoenix = 1;
	public float moveDist = 20f;
	public float moveDelay = 0.3f;
	public float invincibleAfter = 0.3f;

	[Header("Fireballs")]
	public float minTravelForFireballPhoenix = 10f;
	public float minTravelForFireballNoPhoenix = 5f;
	/// <summary>
	/// Gap above the ball before the next fireball; set to the phoenix or non-phoenix minimum by
	/// the latest collection.
	/// </summary>
	private float targetTravelDist = 5f;


	protected override void init()
	{
		base.init();
		// Warms one float-text instance per fireball needed and four of each scheduled star
		// prefab.
		prefabPool = new PrefabPool(this.transform);
		this.prefabPool.warmup(fireballCollectPrefab,fireballsToPhoenix);


		// because we share a pool between lucky, color switches, etc
		// those will just use the size previously defined

		foreach (StarScheduleEntry scheduleEntry in starSchedule) {
			this.prefabPool.warmup (scheduleEntry.prefab, 4);
		}





		// The effect is created once, hidden, and reused for each phoenix.
		phoenixEffect  = Object.Instantiate<GameObject>(phoenixEffectPrefab);
		phoenixEffect.Deactivate();

		targetFireHeight = 0.0f;
	}

	private void setupCustomUI()
	{
		// Built once; later activations reuse it.
		if ((customUIParent == null) && (customUIPrefab != null))
		{
			customUIParent = GameObject.Instantiate<GameObject>(customUIPrefab);
			customUIParent.Activate();


			timerViewPhoenix = customUIParent.GetComponent<GameTimerViewPhoenix>();

			// THIS MUST OCCUR BEFORE ACTIVATE
			// so that the level timer is addign the
			// progress after the background...
			if (SmartCanvas.Instance != null) {
				customUIParent.transform.SetParent (SmartCanvas.Instance.transform, false);
			} else {
				customUIParent.transform.SetParent (this.UIParent, false);
			}
			// As first sibling it is drawn before the other children of its parent, so it sits
			// behind them.
			customUIParent.transform.SetAsFirstSibling ();
		}
	}

	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);

		// get the number of fireballs
		if ((startItem != null) && (startItem is LevelItemStartPhoenix))
		{
			startItemPhoenix = (LevelItemStartPhoenix)startItem;
			// The start item sets the fireball count, and the meter is resized to match it.
			fireballsToPhoenix = startItemPhoenix.fireballsToPhoenix;

			if (timerViewPhoenix != null)
			{
				timerViewPhoenix.configureSteps(fireballsToPhoenix);
			}
		}
	}




	public override void reset()
	{
		base.reset();
		timerViewPhoenix.reset();
		// Re-registers this controller as the spawner's delegate so that itemSpawned runs for each
		// shot.
		fireballSpawner.setDelegate(this);
		fireballSpawner.reset();
		// with no active ball, we don't have a camera target yet?
		fireballSpawner.trackCamera(gameCamera);

		// The counter is zeroed before clearPhoenixActive, so the meter it refreshes shows 0.
		fireballsCollected = 0;
		gameEnded = false;
		clearPhoenixActive(false);
	}
		

	public override void continueGame(LevelItem hitObstacle)
	{

		base.continueGame(hitObstacle);	
		clearPhoenixActive(false);
	}



	public override void activate( IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		setupCustomUI();

		viewTutorial();

	}

	private void viewTutorial()
	{
		if (modeTutorialPrefab != null)
		{
			if (forceTutorial || !SettingsModel.checkCheckpoint (AppModel.Mode.Phoenix, true)) {
				tutorialParent = UnityEngine.Object.Instantiate<GameObject>(modeTutorialPrefab);
				tutorialParent.transform.SetParent(this.getUIParent(false),false);
			}
		}
	}



	public override void endGame()
	{
		base.endGame();

		// stop animating the lines
		gameEnded = true;
		// With gameEnded set, ManagedUpdate no longer re-enables the spawner.
		targetFireHeight = activeBall.mTransform.position.y + targetTravelDist;
		fireballSpawner.disable();
	}



	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
		switch (item.type)
		{
		case Collectible.Type.PhoenixFireball:
			return true;
		default:
			return base.canCollectItem(game, item, withBall, withPaddle);
		}
	}

	public override int getCollectibleCount(Collectible item)
	{
		if (item.type == Collectible.Type.Star)
		{
			if (phoenixActive == true)
			{
				// Stars count double during the phoenix, so a 1-star item counts as 2.
				return item.getCollectCount() * 2;
			}
		}
		return item.getCollectCount();
	}


	public override bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{

		switch (item.type)
		{
		case Collectible.Type.ColorSwitch:
			{
				// Color switches return false while the phoenix is active; fireballs and every
				// other type return true.
				return !phoenixActive;
			}
		case Collectible.Type.PhoenixFireball:
			{
				collectFireball(item);
				return true;
			}
		}
		return true;
	}





	private void collectFireball(Collectible fireball)
	{
		audioModel.Play(audioModel.fireballCollect, 0.0f);
		// show float text
		GameObject text =  prefabPool.getInstance(fireballCollectPrefab);
		text.transform.position = activeBall.mTransform.position;

		fireballsCollected++;
		// Reaching the threshold triggers the phoenix and sets the next firing height beyond the
		// flight: ball y 10, travel 10 and moveDist 20 give 40.
		if (fireballsCollected >= fireballsToPhoenix)
		{
			timerViewPhoenix.setPower(1.0f, true);
			timerViewPhoenix.flashThing();
			triggerPhoenix();

			targetTravelDist = minTravelForFireballPhoenix;
			targetFireHeight = activeBall.mTransform.position.y + targetTravelDist + moveDist;
		
			Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Heavy);

		}
		else
		{
			targetTravelDist = minTravelForFireballNoPhoenix;
			targetFireHeight = activeBall.mTransform.position.y + targetTravelDist;
			// Partial progress, so 1 fireball of 3 shows one third.
			timerViewPhoenix.setPower((float)fireballsCollected / (float)fireballsToPhoenix , true);
			timerViewPhoenix.flashThing();
			
			Tether.AudioModel.TriggerImpact(Tether.AudioModel.Impact.Medium);
		}
		// The spawner is disabled after each collection; ManagedUpdate turns it back on once the
		// ball passes targetFireHeight.
		fireballSpawner.disable();
	}




	private void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);
	}

	private void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}

	// if we have an activeBall, see if we need to shoot another fireball
	// if the game ends, stop shooting fireballs
	public void ManagedUpdate()
	{
		// Fires only while the game runs, the spawner is idle and a ball exists.
		if ((this.gameEnded == false) && (fireballSpawner.isActive()== false) && (activeBall != null))
		{
			if (activeBall.mTransform.position.y > targetFireHeight)
			{
				fireballSpawner.enable();
			}
		}
	}





	private void startPhoenixFX()
	{
		// create the phoenix effect
		if (phoenixEffect == null)
		{
			phoenixEffect  = GameObject.Instantiate<GameObject>(phoenixEffectPrefab);
		}

		if (phoenixEffect != null)
		{
			phoenixEffect.Activate ();
			// The ball tracks the effect as its phoenix powerup, with this controller passed as
			// the powerup delegate.
			activeBall.trackPowerupObject (this, Collectible.Type.PhoenixFireball, phoenixEffect, false, -1.0f);
		}
		timerViewPhoenix.setPhoenixActive ();
	}

	public void powerupTimedOut(ColorBall ball, Collectible.Type type, GameObject powerupObject)
	{
		// this should never happen, as we're disabling the timeout
	}

	private void stopPhoenixFX()
	{
		if (activeBall != null)
		{
			activeBall.clearPowerupObject();
		}
		// Reparents the effect under the controller after the ball releases it.
		phoenixEffect.transform.SetParent(this.transform);
		timerViewPhoenix.setPhoenixInactive();
		// Right after a trigger the count is 0, so the meter empties.
		timerViewPhoenix.setPower((float)fireballsCollected / (float)fireballsToPhoenix , true);
	}


	private void triggerPhoenix()
	{
		// we've triggered it, start over


		fireballsCollected = 0;
		phoenixActive = true;

		audioModel.Play(audioModel.phoenixStart, 0.0f);
		audioModel.PlayLoop(audioModel.phoenixLoop, false);

		// for now, start off with invincibility

		activeBall.setInvincible(float.MaxValue);
		activeBall.setAlpha(0.0f);


		// step it up a bit from where we are
		Vector3 targetPos = activeBall.mTransform.position + (Vector3.up * moveDist);

		Vector3 requestedPos = targetPos;
		// the rest can be done in the update
		if (LevelLayoutModel.Instance != null)
		{
			// The layout model may move the target moveDist above the ball to a safe location;
			// without that model, the raw target is used.
			targetPos = LevelLayoutModel.Instance.getSafeLocation(activeBall.mTransform.position, requestedPos, true);
		}

		// now contact the ball

		activeBall.moveTo(this,targetPos, moveDelay, ColorBall.BallState.Ballistic, false);

		startPhoenixFX();
	}

	public void moveComplete( ColorBall ball)
	{
		audioModel.StopLoop(audioModel.phoenixLoop, false);
		audioModel.Play(audioModel.phoenixEnd, 0.0f);
		clearPhoenixActive(true);
		// The next fireball waits until the ball climbs targetTravelDist above where the flight
		// ended.
		targetFireHeight = ball.mTransform.position.y + targetTravelDist;
	}



	private void clearPhoenixActive(bool animated)
	{
		phoenixActive = false;
		stopPhoenixFX();

		if (activeBall != null)
		{
			activeBall.setAlpha(1.0f);
			// An animated end keeps invincibility for invincibleAfter seconds and adds a force;
			// reset and continue end it at once.
			if (animated)
			{
				// allow the move to finish, then invincibility
				activeBall.setInvincible(invincibleAfter);
				activeBall.addForce();
			}
			else
			{
				activeBall.stopInvincible();
			}
		}

	}




	public bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos)
	{

		if (LevelLayoutModel.Instance != null)
		{
			// let the level manager make this decision

			targetPos = LevelLayoutModel.Instance.getSafeZoneOver((Vector3)ball.mRB.position, false);

			return true;
		}

		return false;

	}


	// a new fireball was just created
	public void itemSpawned(BallisticSpawner which, GameObject item)
	{
		// fire ball sound, every time it's dispatched
		audioModel.Play(audioModel.fireballShoot, 0.0f);
	}


	public override void itemSpawning(GameSessionColorSwitch game, Collectible item)
	{
		// Spawning uses the base controller's standard handling.
		base.itemSpawningStandard(game, item);
	}

	public override bool tapStart(Vector2 inputPos)
	{
		// Taps are refused while the tutorial object is active.
		if ((tutorialParent != null) && tutorialParent.activeSelf)
		{
			return false;
		}
		if (base.tapStart(inputPos))
		{
			audioModel.Play(audioModel.tapBall, 0.0f);
			return true;
		}
		return false;
	}

}
