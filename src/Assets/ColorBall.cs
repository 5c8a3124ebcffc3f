using Tether;
using System;
using UnityEngine;

public class ColorBall : MonoBehaviour, IManagedFixedUpdate
{
	//------------------
	// Visual setup
	//------------------
	private Color lastTrailColor = Colors.white(1);

	//------------------
	// Common params
	//------------------
	public ColorModel.Preset colorType;
	public bool invertColorType;
	public SpriteRenderer sprite;
	public bool overrideCustomBall;
	public SpriteRenderer spriteShadow;
	public TrailRenderer modeTrail;
	public ParticleSystem modePS;
	public bool overrideModePSWithCustom;
	public GameObject trail;
	private bool disableTrailTint;
	private ParticleSystem[] trailParticles;
	private TrailRenderer[] trailTrails;
	public bool updateModeParticlesWithBallSprite = true;
	public IBallStateDelegate stateDelegate;
	private GradientColorKey[] ballParticleColors;
	private GradientAlphaKey[] ballParticleAlphaKeys;
	public bool tintLifetimeParticles;
	public GameObject tapFx;
	public CircleCollider2D mCol;
	public Rigidbody2D mRB;
	private Vector2 lastPosition;
	public Transform mTransform;
	private IPowerupGameDelegate powerupDelegate;
	private Collectible.Type powerupType;
	private GameObject powerupObject;
	private float powerupTimeRemain = -1;
	private SpriteRenderer powerupSprite;
	private bool boostActive;
	private bool recolorPowerup = true;

	private BallState state;

	private float stateTime;
	private bool snapToRestPosition;
	private Vector3 targetRestPosition;
	private int blockTeleportFrames = 0;

	//------------------
	// Ballistic movement
	//------------------
	[Header ("Tap Forces")]
	public float tapForce = 10.0f;
	public float tapForceSmall = 5.0f;
	public float tapForceBoosted = 20.0f;
	public Vector2 sideVelDir = Vector2.right;
	[Tooltip("The amount of time our sideways jump decays over")]
	public float sideVelDecayTime = 0.2f;
	public float sideFriction = 1f;
	[Tooltip("The speed a sideways jump adds")]
	public float sideVelBoost = 5f;
	[Tooltip("The max speed a side jump can add to an active current")]
	public float sideVelWithCurrentCap = 2f;
	[Header ("Side jumps")]
	private float sideVel = 0f;
	private float sideVelDecayVel = 0f;

	[Header ("Gravity Controls")]
	public float gravityUp = 3.6667f;
	public float gravityDown = 3.2f;

	//------------------
	// Custom Gravity
	//------------------
	[Header ("Custom Gravity Direction")]
	public bool useCustomGravity;
	public float customGravitySlideSpeed;
	private float customGravityScale;
	public Vector2 customGravityDir = Vector2.down;
	public Vector2 customGravitySlideDir = Vector2.right;
	public float rayAlignMoveMin = 0.01f;
	public float rayAlignSpeedMax = 0.1f;
	private Ray rayToAlign;
	private bool alignToRay = false;
	private float customGravityBase = 9.8f;
	private Vector2 baseVel;

	//------------------
	// Force movement
	//------------------
	[Header ("Forced Movement")]
	public float moveToSafeDist = 5f;
	public float moveToSpeed = 10f;
	public float moveToAccelerationTime = 1f;
	public Anim.Modes moveToMode = Anim.Modes.EaseIn;
	private float moveToDelay = 1.0f;
	private bool moveToFoundSafe;
	private BallState moveEndState;
	private Vector3 moveToPos;
	private Vector3 moveToDir;
	private IBallMoveDelegate moveToDelegate;

	//------------------
	// Slide Movement
	//------------------
	[Header ("Sliding Movement")]
	public bool forceSquaredSlideBounces = true;
	public float slideNoiseAfter = 3.0f;
	public float slideNoisePct = 0.025f;
	[HideInInspector]
	public float slideSpeed = 8.0f;
	private float speedResetTime = 1.0f;
	private float speedResetTimeMax = 1.0f;
	[HideInInspector]
	public IBallSpeedDelegate ballSpeedDelegate;
	private Anim.Modes speedDecayMode;
	private AnimationCurve speedDecayCurve;
	private float slideSpeedDecayStart;
	private float slideSpeedDecayEnd;
	[HideInInspector]
	public int slideSpeedStep;
	private float slideNoiseTime = 0f;
	[Tooltip("Prevent the ball from travelling at this flat an angle, measured where 0=moving horizontally.")]
	public float deadZoneX = 10f;
	public float deadZoneY = 8f;

	//------------------
	// Stuck to Obstacles
	//------------------
	public bool shouldStickToObstacles;
	public bool isStuckToObstacle;
	private Vector2 stuckNormal;

	//------------------
	// Rolling Movement
	//------------------
	[Header ("Rolling Movement")]
	public float rollingSpeedMin = 0.5f;
	public float rollingDrag = 0.3f;
	private float rollingBounceVel = 0f;
	private float rollingBounceGrav = 10f;
	private float rollingBounciness = 0.7f;
	private float rollingBounceVelMin = 0.3f;
	private bool rollingBounceActive = false;

	//------------------
	// Bounce Movement
	//------------------
	[Header ("Bouncing Movement")]
	public float maxBounceSpeed = 10.0f;
	public IBounceGameDelegate bounceDelegate;
	public bool bounceOnColorObstacles = false;

	//------------------
	// Drag-slide Movement
	//------------------
	[Header ("Drag-Slide Movement")]
	public float maxSidewaysSpeed = 10.0f;
	private bool isActive = false;
	private Vector3 lastDragWorldPos;

	//------------------
	// Thrusting Movement
	//------------------
	public float thrustUpPerFrame = 2.0f;
	public float thrustSpeedMax = 8.0f;
	public float thrustSpeedMin = 8.0f;
	public float thrustWalkSpeed = 3.0f;
	[Header ("Thrusting Movement")]
	public bool thrustLocalUp;
	public bool reverseThrustDirection;
	private bool thrustActive = false;

	//------------------
	// Walking Movement
	//------------------
	[Header ("Walking Movement")]
	public float walkSpeed = 5.0f;
	private float walkSpeedCur = 5.0f;
	private Vector2 lastWalkVel;
	private float walkSpeedBoostStart = 10.0f;
	private bool walkingSpeedDisabled;
	private bool walkingCanAirJump;
	private int walkingBlockJump;
	public int walkingBlockJumpMax = 4;
	private bool walkingGravityFlip;
	private float walkingDisableGravityTime;
	// Walking Ground Jumps
	[Tooltip("How far down do we scan for ground contact?")]
	public float walkJumpRange = 0.3f;
	[Tooltip("How far down do we scan for ground contact, when moving up?")]
	public float walkJumpRangeUp = 0.05f;
	[Tooltip("What angle do we consider walkable (Normal Y-component, aka Cosine(angle))?")]
	public float walkJumpNormalMin = 0.707f;
	[Tooltip("How many frames after jumping do we avoid looking for ground?")]
	public int walkingAboutToLandJumpBuffer = 3;
	public bool debugWalkingJumps = false;
	private bool walkingRight = true;
	private bool walkingOnGround = true;
	private bool walkingCanJump = true;
	private int walkingJumpFrames = 0;
	private bool walkingAirJumpOnFall = false;
	private IBallWalkingDelegate walkingGameDelegate;
	// Walking spin
	[Tooltip("Control the ball spin based on the ground speed")]
	public bool walkSpinBySpeed = true;
	public float walkSpinScaleAir = 1.6f;
	public float walkSpinScaleGround = 1.0f;

	//------------------
	// Line Movement
	//------------------
	[Header ("Line Movement")]
	private float lineSpeed = 0f;
	private float linePos = 0f;
	private ILevelItemLineDelegate lineDelegate;
	private IBallLineMovementDelegate lineMovementDelegate;

	//------------------
	// Common movement
	//------------------
	private Vector2 slideDir = Vector2.zero;
	private Collider2D[] hitCastResults;
	private RaycastHit2D[] rayCastResults1;
	private RaycastHit2D[] rayCastResults2;
	private int resHitsLast;
	private Vector3 lastHitPos;
	private Vector3 lastHitNorm;

	//------------------
	// Escape Mode
	//------------------
	[Header ("Escape Mode Movement")]
	public float escapeJumpPower = 1.2f;
	public int inContactFrames = 3;
	public int appliedForceFrames = 1;
	public float escapeMaxFallSpeed = 15f;
	private float escapeBallRadiusModifier = 0.03f;
	private int escapeInContact = 0;
	private int appliedBallForce = 0;
	public int earlyJumpFrames = 4;
	private int earlyJump = 0;
	private Action onEarlyJump;

	//------------------
	// Tap Control
	//------------------
	public BallState tapState = BallState.Ballistic;
	private float resetPositionSnapSpeed = 7f;
	public float teleportNoiseAngle = 10f;
	[Header ("Teleport settings")]
	private int blockTeleportFrameMax = 2;


	//------------------
	// Basic unity calls
	//------------------
	void Awake()
	{
		// mRB is used here, before Start's fallback lookup, so it must already be assigned in the
		// inspector.
		isActive = false;
		mRB.simulated = false;
		invincibleTimer = 0;
		// Forced because the field already defaults to Resting, so the Resting setup would
		// otherwise be skipped.
		setState (BallState.Resting, true);

		// Init our cast buffers
		hitCastResults = new Collider2D[8];
		rayCastResults1 = new RaycastHit2D[32];
		rayCastResults2 = new RaycastHit2D[32];
		// Custom gravity is scaled from the project's gravity magnitude.
		customGravityBase = Mathf.Abs (Physics2D.gravity.y);
	}

	private void Start ()
	{
		if (sprite == null)
			sprite = gameObject.GetComponent<SpriteRenderer> ();
		if (mRB == null)
			mRB = GetComponent<Rigidbody2D> ();
		if (mCol == null)
			mCol = GetComponent<CircleCollider2D> ();
		if (mTransform == null)
			mTransform = transform;
		// Seeds the first sweep so it doesn't start from the origin.
		lastPosition = mRB.position;
		setColor(colorType);
	}

	private void OnEnable ()
	{
		ManagedUpdateController.registerFixedUpdate (this);
		setColor(colorType);
	}

	private void OnDisable ()
	{
		ManagedUpdateController.unregisterFixedUpdate (this);
	}
		
	public void Activate ()
	{
		gameObject.Activate();
		setInvincible(0);
		// Reset our alpha
		setAlpha(1f);
	}

	public void Deactivate ()
	{
		setInvincible(0);
		clearPowerupObject ();
		gameObject.Deactivate();
	}

	// Read-only access to our state
	public BallState getState ()
	{
		return state;
	}

	public bool getWalkingOnGround()
	{
		return walkingOnGround;
	}

	/// <summary>
	/// Tears down the old state, then sets up the new one, then notifies stateDelegate with the
	/// state it left. A forced call runs both steps even when the state is unchanged. Asking for
	/// the current state without forcing also returns true, but skips setup and leaves stateTime
	/// running, so callers that test the result still go ahead.
	/// </summary>
	private bool setState(BallState newState, bool forced = false)
	{
		if (forced || state != newState) {
			// Tear down for the last state
			BallState fromState = state;
			switch (state) {
			case BallState.Ballistic:
				break;
			case BallState.BallisticCustomGrav:
				alignToRay = false;
				break;
			case BallState.LineTracking:
				lineSpeed = 0;
				mRB.velocity = Vector2.zero;
				break;
			case BallState.Bouncing:
			case BallState.DragSlide:
			case BallState.Walking:
				mRB.velocity = Vector2.zero;
				break;
			case BallState.Rolling:
				alignToRay = false;
				// Clear any rolling bounce
				if (rollingBounceActive) {
					Vector3 tempPos = mTransform.position;
					tempPos.z = 0f;
					mTransform.position = tempPos;
				}
				break;
			case BallState.Resting:
				snapToRestPosition = false;
				break;
			default:
				break;
			}

			// Switch to the new state
			switch (newState) {
			case BallState.MovingToPoint:
				mRB.gravityScale = 0f;
				mRB.velocity = Vector3.zero;
				break;
			case BallState.Ballistic:
				mRB.gravityScale = gravityUp;
				break;
			case BallState.EscapeBallistic:
				mRB.gravityScale = gravityUp;
				enableModeTrail (true);
				break;
			case BallState.EscapeContact:
				break;
			case BallState.Floating:
				mRB.gravityScale = 0f;
				baseVel = Vector2.zero;
				break;
			case BallState.BallisticCustomGrav:
				mRB.gravityScale = 0f;
				break;
			case BallState.Bouncing:
				mRB.gravityScale = gravityUp;
				break;
			case BallState.Resting:
				mRB.gravityScale = 0f;
				mRB.velocity = Vector3.zero;
				baseVel = Vector3.zero;
				if (null != modePS && modePS.isPlaying) {
					modePS.Clear ();
					modePS.Pause ();
				}
				break;
			case BallState.Thrusting:
				mRB.gravityScale = 0f;
				thrustActive = false;
				break;
			default:
				break;
			}
			// State and stateTime are set before the delegate runs, so the delegate sees the new
			// state.
			state = newState;
			stateTime = 0;

			if (stateDelegate != null) {
				stateDelegate.ballChangedState (this, fromState, state);
			}

			return true;
		}
		if (state == newState)
			return true;
		return false;
	}

	public Vector3 getPosition ()
	{
		return mTransform.position;
	}

	public float getSize ()
	{
		return mTransform.localScale.x * mCol.radius;
	}

	//------------------
	// Color handling
	//------------------
	private void setColorType(ColorModel.Preset which)
	{
		switch (which) {
		case ColorModel.Preset.Kill:
		case ColorModel.Preset.Random:
		case ColorModel.Preset.None:
			colorType = ColorModel.random();
			break;
		case ColorModel.Preset.Random3:
			colorType = ColorModel.random3();
			break;
		case ColorModel.Preset.RandomBlueGold:
			colorType = ColorModel.randomBlueGold();
			break;
		case ColorModel.Preset.RandomBluePink:
			colorType = ColorModel.randomBluePink();
			break;
		case ColorModel.Preset.RandomBluePurple:
			colorType = ColorModel.randomBluePurple();
			break;
		case ColorModel.Preset.RandomGoldPurple:
			colorType = ColorModel.randomGoldPurple();
			break;
		case ColorModel.Preset.RandomPinkGold:
			colorType = ColorModel.randomPinkGold();
			break;
		case ColorModel.Preset.RandomPinkPurple:
			colorType = ColorModel.randomPinkPurple();
			break;
		default:
			colorType = which;
			break;
		}
	}

	public void setRandomColor()
	{
		setColor (ColorModel.random());
	}
	public void setRandom3Color()
	{
		setColor (ColorModel.random3());
	}
	public void setRandomBlueGold()
	{
		setColor (ColorModel.randomBlueGold());
	}
	public void setRandomBluePink()
	{
		setColor (ColorModel.randomBluePink());
	}
	public void setRandomBluePurple()
	{
		setColor (ColorModel.randomBluePurple());
	}
	public void setRandomGoldPurple()
	{
		setColor (ColorModel.randomGoldPurple());
	}
	public void setRandomPinkGold()
	{
		setColor (ColorModel.randomPinkGold());
	}
	public void setRandomPinkPurple()
	{
		setColor (ColorModel.randomPinkPurple());
	}

	public void setColor(ColorModel.Preset which)
	{
		setColorType (which);

		// Change our sprite to the appropriate color
		Color col = ColorModel.getColor (colorType, invertColorType);
		if (null != sprite)
		{
			// Keeps the current sprite alpha. switchColor uses the color's own alpha instead.
			float alpha = sprite.color.a;
			sprite.color = Colors.alpha (col, alpha);
			if (SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
				sprite.color = Colors.alpha(sprite.color, 0.5f);
			}
		}
		if (recolorPowerup && null != powerupSprite)
		{
			powerupSprite.color = col;
		}
		updateTrailColor ();
	}

	public void switchColor(ColorModel.Preset which)
	{
		setColorType(which);

		// Change our sprite to the appropriate color
		var col = ColorModel.getColor(colorType, invertColorType);
		if (null != sprite)
		{
			sprite.color = col;
			if (SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
				sprite.color = Colors.alpha(sprite.color, 0.5f);
			}
		}
		if (recolorPowerup && null != powerupSprite) {
			powerupSprite.color = col;
		}
		updateTrailColor();
	}

	public Color getColor ()
	{
		if (null != sprite) {
			return sprite.color;
		}
		return ColorModel.getColor (colorType, invertColorType);
	}

	public void setAlpha(float alpha)
	{
		if (null != sprite) {
			sprite.color = Colors.alpha (ColorModel.getColor (colorType, invertColorType), alpha);
		}
	}

	public void recolorCustomBallTapFX(GameObject ballFX) {
		if (disableTrailTint) {
			return;
		}
		// Not shure why but in 5.4 this needs to match the ball color exactly to work properly with particles.
		Color tint = sprite.color;
		ParticleSystem[] systems = ballFX.GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem system in systems) {
			ParticleSystem.MainModule module = system.main;
			var colX = module.startColor;
			colX.colorMin = Colors.alpha(tint, colX.colorMin.a);
			colX.colorMax = Colors.alpha(tint, colX.colorMax.a);
			colX.color = Colors.alpha(tint, colX.color.a);
			module.startColor = colX;
		}
	}

	public void updateTrailColor() {
		var sprite_color = sprite.color;
		if (null != modeTrail) {			
			Gradient modeGradient = modeTrail.colorGradient;
			GradientColorKey[] keys = modeGradient.colorKeys;
			for (int i = 0; i < keys.Length; i++) {
				keys [i].color = sprite_color;
			}
			modeGradient.SetKeys (keys, modeGradient.alphaKeys);
			modeTrail.colorGradient = modeGradient;
		}

		if (null != modePS) {
			// Not shure why but in 5.4 this needs to match the ball color exactly to work properly with particles.
			ParticleSystem.MainModule module = modePS.main;
			var colX = module.startColor;
			colX.colorMin = Colors.alpha(sprite_color, colX.colorMin.a);
			colX.colorMax = Colors.alpha(sprite_color, colX.colorMax.a);
			colX.color = Colors.alpha(sprite_color, colX.color.a);
			module.startColor = colX;
		}

		if (!disableTrailTint) {

			// lastTrailColor only advances when trail particles exist, so trail renderers alone
			// are retinted on every call.
			var updateGradients = lastTrailColor != sprite_color;
			if (updateGradients) {
				if (null != trailParticles && trailParticles.Length > 0) {
					lastTrailColor = sprite_color;

					// setup our roior color array
					if (ballParticleColors == null) {
						ballParticleColors = new GradientColorKey[] {
							new GradientColorKey (sprite_color, 0), 
							new GradientColorKey (sprite_color, 1)
						};
					} else {
						ballParticleColors[0].color = sprite_color;
						ballParticleColors [1].color = sprite_color;
					}

					for (int i = 0; i < trailParticles.Length; i++) {
						var module = trailParticles[i].main;
						// Local-space systems take the tint from a color-over-lifetime gradient.
						// Their start color is made white because it multiplies the gradient.
						if (module.simulationSpace == ParticleSystemSimulationSpace.Local) {
							var colorOverLifetime = trailParticles[i].colorOverLifetime;
							var gradX = colorOverLifetime.color;
							if (null != gradX.gradient) {

								// keep up with our alpha keys separately so we can regen them turning updates on and off
								if (ballParticleAlphaKeys == null) {
									// The alpha keys are captured once from the first gradient and
									// reused for every system.
									ballParticleAlphaKeys = gradX.gradient.alphaKeys;
								}
							
								gradX.gradient.SetKeys (ballParticleColors, ballParticleAlphaKeys);
								colorOverLifetime.color = gradX;
							
								var colX = module.startColor;
								colX.colorMin = Colors.white(colX.colorMin.a);
								colX.colorMax = Colors.white(colX.colorMax.a);
								colX.color = Colors.white(colX.color.a);
								module.startColor = colX;
							}
						} else {
							// Other systems take the tint on their start color and keep each start
							// alpha.
							var colX = module.startColor;
							colX.colorMin = Colors.alpha(sprite_color, colX.colorMin.a);
							colX.colorMax = Colors.alpha(sprite_color, colX.colorMax.a);
							colX.color = Colors.alpha(sprite_color, colX.color.a);
							module.startColor = colX;
						}
					}
				}
				if (trailTrails != null) {
					for (int i = 0; i < trailTrails.Length; i++) {
						Gradient gradient = trailTrails[i].colorGradient;
						GradientColorKey[] keys = gradient.colorKeys;
						for (int j = 0; j < keys.Length; j++) {
							keys [j].color = sprite.color;
						}
						gradient.SetKeys (keys, gradient.alphaKeys);
						trailTrails[i].colorGradient = gradient;
					}
				}
			}
		}

	}

	//------------------
	// Custom ball items
	//------------------

	public void customize(CustomBallModel.BallItem ballItem) {
		Sprite sprite = ballItem.sprite;
		TrailModel.TrailItem trailItem = TrailModel.Instance.getCustomTrail ();
		GameObject trailPrefab = null;
		trailPrefab = ballItem.trailPrefab;
		tapFx = ballItem.tapFxPrefab;
		disableTrailTint = !ballItem.tintTrail;
		// The custom trail overrides the ball item's trail, tap effect and tint flag only when it
		// has a trail or tap prefab.
		if (null != trailItem) {
			if (null != trailItem.trailPrefab || null != trailItem.tapFxPrefab) {
				trailPrefab = trailItem.trailPrefab;
				tapFx = trailItem.tapFxPrefab;
				disableTrailTint = !trailItem.tintTrail;
			}
		}

		if (!overrideCustomBall) {
			this.sprite.sprite = sprite;
		}
		if (null != spriteShadow) {
			this.spriteShadow.sprite = sprite;
		}

		// update the texture used in the mode particle system so it matches the texture of
		// the ball item.
		if (null != modePS && updateModeParticlesWithBallSprite) {
			var modePSRenderer = modePS.GetComponent<ParticleSystemRenderer> ();
			if (null != modePSRenderer) {
				modePSRenderer.material.mainTexture = sprite.texture;
			}
		}

		// The old trail and its cached components are cleared before the new one is built, so no
		// stale references are tinted.
		if (null != trail)
		{
			Destroy (trail);
			trail = null;
			trailParticles = null;
			trailTrails = null;
		}

		if (null != trailPrefab)
		{
			trail = Instantiate (trailPrefab) as GameObject;

			// Position it where the ball is
			Transform trans = trail.transform;
			trans.SetParent (mTransform, false);
			trans.localPosition = Vector3.zero;

			trailParticles = trail.GetComponentsInChildren<ParticleSystem>();
			trailTrails = trail.GetComponentsInChildren<TrailRenderer>();
			// Mode particle emission is turned off only when a custom trail exists.
			if (null != modePS && overrideModePSWithCustom) {
				ParticleSystem.EmissionModule emission = modePS.emission;
				emission.enabled = false;
			}
		}
	}
	
	//------------------
	// Invincibility logic
	//------------------
	private float invincibleTimer;

	/// <summary>
	/// The default lasts until stopInvincible.
	/// </summary>
	public void setInvincible(float time = float.MaxValue)
	{
		invincibleTimer = time;
	}

	public void trackPowerupObject(IPowerupGameDelegate newDel, Collectible.Type newType, GameObject obj, bool shouldRecolorPowerup, float limitPowerupTime = -1)
	{
		if (null != powerupObject) {
			clearPowerupObject ();
		}
		powerupDelegate = newDel;
		powerupType = newType;
		powerupObject = obj;
		powerupObject.transform.SetParent (mTransform, false);
		powerupObject.transform.localPosition = Vector3.zero;
		powerupObject.transform.localScale = Vector3.one;
		// A negative limit never times out.
		powerupTimeRemain = limitPowerupTime;
		recolorPowerup = shouldRecolorPowerup;
		if (recolorPowerup) {
			Color col = Colors.alpha (sprite.color, 1);
			// If the powerup object has children with sprites as well, we want to grab that too.
			SpriteRenderer[] sprites = obj.GetComponentsInChildren<SpriteRenderer> ();
			if (null != sprites && sprites.Length > 0) {
				// The first sprite found is the one setColor keeps recoloring later. All of them
				// get alpha 1 now.
				powerupSprite = sprites [0];
				for (int i = 0; i < sprites.Length; ++i) {
					if (null != sprites [i]) {
						sprites [i].color = col;
					}
				}
			}
		}
	}

	public void clearPowerupObject()
	{
		if (null != powerupObject) {
			powerupObject.transform.SetParent (null);
			powerupObject.Deactivate();
			powerupObject = null;
			powerupSprite = null;
		}
	}

	public void stopInvincible()
	{
		invincibleTimer = 0;
		// Restore our color.
		setColor (colorType);
	}

	public bool isInvincible()
	{
		// If we are in screenshot mode, set ourselves to invincible
		if (SettingsModel.Instance.screenshotMode || 
		    SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
			return true;
		}
		// Check our invincible timer if we are still in effect
		return invincibleTimer > 0;
	}

	private void updateInvincible()
	{
		invincibleTimer -= TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
		if (invincibleTimer <= 0) {
			stopInvincible();
		}
	}
	//------------------
	// Boosted state
	//------------------
	public bool isBoostActive()
	{
		return boostActive;
	}
	public void addBoost()
	{
		boostActive = true;
	}
	public void clearBoost()
	{
		boostActive = false;
	}
		
	//------------------
	// Force methods
	//------------------
	public void addForceOnFall()
	{
		if (state == BallState.Walking) {
			walkingAirJumpOnFall = true;
		}
	}
	public bool addForce()
	{
		// Set before any rejection, so escape mode sees every tap. Intro triggers also fire on
		// rejected taps.
		appliedBallForce = appliedForceFrames;

		// Any tap will close the intro
		JumpTrigger.triggerAll();

		if (state == BallState.MovingToPoint) {
			// Do not allow taps when we are forced to a position.
			return false;
		}
		// transfer controll to player input
		if (false == isActive) {
			// The first accepted tap also turns on simulation.
			isActive = true;
			mRB.simulated = true;
		}
		// Add our stored force add return success
		if (!setState (tapState, false)) {
			// Switch to our intended tap state
			return false;
		}
		// Every accepted tap first switches to tapState, so this dispatches on tapState, not the
		// state the ball was in.
		switch (state) {
		case BallState.Ballistic:
			addForceBallistic();
			return true;
		case BallState.BallisticCustomGrav:
			addForceCustomGrav();
			return true;
		case BallState.Floating:
			addForceSided(0);
			return true;
		case BallState.Bouncing:
			addForceBallistic();
			if (null != bounceDelegate) {
				bounceDelegate.ballBounced(this);
			}
			return true;
		case BallState.Walking:
			if (walkingCanJump) {
				addForceWalking();
				return true;
			} else {
				// A tap while jumping is blocked is buffered instead of lost.
				walkingJumpFrames = walkingAboutToLandJumpBuffer;
				return false;
			}
		case BallState.EscapeBallistic:
		case BallState.EscapeContact:
			addForceEscape();
			return true;
		case BallState.LineTracking:
			addForceAlongLine();
			return true;
		default:
			return false;
		}
	}

	private void addForceAlongLine()
	{
		if (boostActive) {
			boostActive = false;
			lineSpeed = tapForceBoosted;
		} else {
			lineSpeed = tapForce;
		}
	}

	public bool addForceFloating(bool sideRight)
	{
		if (state == BallState.MovingToPoint) {
			// Do not allow taps when we are forced to a position.
			return false;
		}
		// transfer controll to player input
		if (false == isActive) {
			isActive = true;
			mRB.simulated = true;
		}
		// Add our stored force add return success
		if (!setState (tapState, false)) {
			// Switch to our intended tap state
			return false;
		}
		float sideScale = 1;
		if (!sideRight) {
			sideScale = -1;
		}
		addForceSided (sideScale);
		return true;
	}

	private void addForceBallistic()
	{
		float jumpPower = tapForce;
		if (boostActive) {
			boostActive = false;
			jumpPower = tapForceBoosted;
		}
		mRB.velocity = Vector2.up * jumpPower;
	}

	private void addForceEscape()
	{
		float jumpPower = tapForce;
		mRB.velocity = Vector2.up * jumpPower * escapeJumpPower;
	}
	
	private void addForceWalking()
	{
		// Disable the walking until we have hit the ground once more
		walkingOnGround = false;
		walkingCanJump = false;
		walkingBlockJump = walkingBlockJumpMax;
		walkingJumpFrames = 0;
		walkingAirJumpOnFall = false;

		// Get our base jump force
		float jumpPower = tapForce;
		if (boostActive) {
			boostActive = false;
			jumpPower = tapForceBoosted;
		}

		// Add the force in the correct direction
		Vector2 newVel = mRB.velocity;
		if (walkingGravityFlip) {
			newVel.y = -jumpPower;
		} else {
			newVel.y = jumpPower;
		}

		mRB.velocity = newVel;
	}

	private void addForceCustomGrav()
	{
		// Get our jump power
		float jumpPower = tapForce;
		if (boostActive) {
			boostActive = false;
			jumpPower = tapForceBoosted;
		}

		// Clear velocity going in a down direction
		float velDot = Vector3.Dot (customGravityDir, mRB.velocity);
		// Removes only the part of the velocity along gravity, then pushes against gravity. With
		// gravity (0, -1), velocity (3, -5) and tapForce 10, the result is (3, 0) and then (3,
		// 10). Sideways speed survives.
		Vector2 velSub = mRB.velocity - customGravityDir * velDot;
		mRB.velocity = velSub;
		
		// Push us up against the way we are currently going
		Vector2 jumpForce = -jumpPower * customGravityDir;
		mRB.velocity = mRB.velocity + jumpForce;
	}

	private void addForceSided(float sideScale)
	{
		// Add an in-direction force
		sideVel = sideVelBoost * sideScale;

		// Get our jump power
		float jumpPower = tapForce;
		if (boostActive) {
			boostActive = false;
			jumpPower = tapForceBoosted;
		}
		// Push us away from the gravity
		baseVel = -jumpPower * customGravityDir;
	}

	private void addSlideSided(float sideScale, Vector2 slideDirection)
	{
		// Add an in-direction force
		sideVel = sideVelBoost * sideScale;
	}

	//------------------
	// Inline Boost control
	//------------------
	public void addInlineBoost()
	{
		// Only works in custom gravity mode
		if (state != BallState.BallisticCustomGrav) {
			return;
		}

		// We actually work in the anti-gravity direction
		Vector2 jumpDir = -customGravityDir;
		
		// Measure how far we are already in that direction
		float forwardVel = Vector2.Dot (jumpDir, mRB.velocity);
		// Tops up the speed against gravity, never past tapForceSmall. At 2 with tapForceSmall 5
		// it adds 3. At 5 or more it adds nothing.
		if (forwardVel < tapForceSmall) {
			mRB.velocity += (tapForceSmall - forwardVel) * jumpDir;
		}
	}

	
	//------------------
	// Drag and teleport controls
	//------------------

	public bool dragStart(Vector2 inputPos)
	{
		return dragUpdate (inputPos);
	}

	public void dragEnd(Vector2 inputPos)
	{
		dragUpdate (inputPos);
	}

	public bool dragUpdate(Vector2 inputPos)
	{
		if (state == BallState.Bouncing || state == BallState.DragSlide) {
			lastPosition = mRB.position;
			Vector3 worldPos = ColorSwitchCamera.instance.worldPos (inputPos);
			if (state == BallState.Bouncing) {
				updateDragVelX (worldPos, maxBounceSpeed);
			} else if (state == BallState.DragSlide) {
				// Cache our last drag position, we will handle operations next
				// fixedFrame.
				lastDragWorldPos = worldPos;
			}
			return true;
		}
		// Always returns true.
		return true;
	}

	private void updateDragVelX(Vector3 worldPos, float speedMax)
	{
		// lastPosition is refreshed just before this, so the velocity covers the drag distance in
		// one step. For example, 0.1 over 0.02 s gives 5, clamped to ±speedMax. A zero step gives
		// zero velocity instead of dividing by zero.
		float dist = worldPos.x - lastPosition.x;
		if (TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player) > Mathf.Epsilon) {
			Vector2 newVel = mRB.velocity;
			newVel.x = dist / TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
			if (newVel.x > speedMax) {
				newVel.x = speedMax;
			} else if (newVel.x < -speedMax) {
				newVel.x = -speedMax;
			}
			mRB.velocity = newVel;
		} else {
			mRB.velocity = Vector2.zero;
		}
	}

	private void updateDragVelY(Vector3 worldPos, float speedMax)
	{
		float dist = worldPos.y - lastPosition.y;
		if (TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player) > Mathf.Epsilon) {
			Vector2 newVel = mRB.velocity;
			newVel.y = dist / TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
			if (newVel.y > speedMax) {
				newVel.y = speedMax;
			} else if (newVel.y < -speedMax) {
				newVel.y = -speedMax;
			}
			mRB.velocity = newVel;
		} else {
			mRB.velocity = Vector2.zero;
		}
	}

	public void teleport(Vector3 pos)
	{
		StopAllCoroutines ();
		// Forced so the Resting setup runs even if the ball is already resting.
		setState (BallState.Resting, true);
		if (isStuckToObstacle) {
			isStuckToObstacle = false;
			mTransform.SetParent (null, true);
			mRB.bodyType = RigidbodyType2D.Dynamic;
			// The ball stays unsimulated after unsticking. The next tap or simulation start
			// resumes it.
			mRB.simulated = false;
		}
		mTransform.position = pos;
		lastPosition = new Vector2 (pos.x, pos.y);
		velocityOnSleep = Vector2.zero;
		// Reset trail when teleporting
		disableTrail (true);
		resetSlideNoise ();
		// -1 is passed, but step 0 doesn't use the timer.
		setSlideSpeedStep (0, -1, false);
	}

	public bool canEnterTeleporter() {
		// Both teleportAndContinue overloads block re-entry for blockTeleportFrameMax simulated
		// steps.
		return blockTeleportFrames <= 0;
	}

	public void teleportAndContinue(Vector3 pos, Vector3? withVel = null)
	{
		// Put in a few frame delay to avoid sliding into teleporters makes ball spin crazy
		// Speed towards and away from them
		blockTeleportFrames = blockTeleportFrameMax;
		mTransform.position = pos;
		lastPosition = new Vector2 (pos.x, pos.y);
		if (withVel != null) {
			// Only the direction comes from withVel and the speed stays the current one. A zero
			// withVel normalizes to zero and stops the ball.
			Vector2 newVelDir = new Vector2(withVel.GetValueOrDefault ().x,withVel.GetValueOrDefault ().y);
			float speed = mRB.velocity.magnitude;
			mRB.velocity = newVelDir.normalized * speed;
		}
		disableTrail (false);
	}

	/// <summary>
	/// Teleports the ball and adds a random noise to the existing trajectory. 
	/// This is used when the level generation is pass through teleports
	/// and we need to prevent the ball from re-entering on occasion.
	/// </summary>
	/// <param name="pos">Position.</param>
	public void teleportAndContinue(Vector3 pos)
	{
		// Put in a few frame delay to avoid sliding into teleporters makes ball spin crazy
		// Speed towards and away from them
		blockTeleportFrames = blockTeleportFrameMax;
		mTransform.position = pos;
		lastPosition = new Vector2 (pos.x, pos.y);
		// Add a random noise to the trajectory of the ball, so it doesn't simply re-enter the
		// teleporter. Our initial trigger point lies at the origin of the teleporter, so if we just
		// passed straight through, we will end up on the other other at basically the same trajectory.
		// This can also lead to sliding, trapping the ball in a seesaw cycle.
		addTeleportNoiseToVel ();
		disableTrail (false);
	}

	private void addTeleportNoiseToVel() {
		// The angle is measured from +y and takes its sign from x, so x = sin and y = cos rebuild
		// the direction below. The offset is random in [0, teleportNoiseAngle] degrees and the
		// speed is kept. For example, straight up with a 5 degree offset becomes about (0.087,
		// 0.996).
		Vector2 normalizedVel = mRB.velocity.normalized;
		float currentAngle = Mathf.Acos (normalizedVel.y) * Mathf.Rad2Deg;
		if (normalizedVel.x < 0) {
			currentAngle = -currentAngle;
		}
		float newAngleOffset = RandomModel.Range (0, teleportNoiseAngle);
		// In steep moves the offset always turns away from vertical. In shallow moves its sign
		// follows y.
		if (Mathf.Abs (normalizedVel.x) < Mathf.Abs (normalizedVel.y)) {
			if (normalizedVel.x < 0) {
				currentAngle = Mathf.Deg2Rad * (currentAngle - newAngleOffset);
			} else {
				currentAngle = Mathf.Deg2Rad * (currentAngle + newAngleOffset);
			}
		} else if (normalizedVel.y < 0) {
			currentAngle = Mathf.Deg2Rad * (currentAngle - newAngleOffset);
		} else {
			currentAngle = Mathf.Deg2Rad * (currentAngle + newAngleOffset);
		}
		Vector2 newVelDir = new Vector2(Mathf.Sin(currentAngle), Mathf.Cos(currentAngle));
		mRB.velocity = newVelDir * mRB.velocity.magnitude;
	}

	public void enableModeTrail(bool preferParticles)
	{
		updateTrailColor ();

		// Particles are preferred. The trail renderer is used only when particles aren't requested
		// or modePS is missing.
		if (preferParticles && null != modePS) {
			if (modePS.isPlaying == false) {
				modePS.gameObject.Activate();
				modePS.Play();
			}
		} else if (null != modeTrail) {
			modeTrail.enabled = true;
		}
	}

	public void disableTrail(bool clearParticles=true)
	{
		if (null != modeTrail) {
			modeTrail.Clear ();
		}
		if (null != trailTrails) {
			foreach (TrailRenderer trailTrail in trailTrails) {
				trailTrail.Clear ();
			}
		}
		// Particles will always Fade naturally, so we only clear them under
		// certain situations.
		if (clearParticles) {
			// Trail renderers are always cleared. Particles are cleared only on request and
			// otherwise fade.
			if (null != modePS) {
				modePS.Clear ();
				if (modePS.gameObject.activeSelf) {
					modePS.gameObject.Deactivate();
				}
			}
			if (null != trailParticles) {
				foreach (ParticleSystem trailPS in trailParticles) {
					trailPS.Clear ();
				}
			}
		}
	}

	//------------------
	// Movement types
	//------------------
	public void moveTo(IBallMoveDelegate del, Vector3 pos, float delay, BallState endState=BallState.Ballistic, bool enableTrail=false)
	{
		// If we are forced to chain another moveTo callback, the initial
		// endState remains in effect.
		BallState useEndState = moveEndState;
		// A moveTo chained during an active move keeps the first call's end state. Here setState
		// returns true without a transition, so the target and delay are replaced but stateTime
		// keeps counting from the first move.
		if (state != BallState.MovingToPoint) {
			useEndState = endState;
		}
		if (setState (BallState.MovingToPoint, false)) {
			if (false == isActive) {
				isActive = true;
				mRB.simulated = true;
			}
			moveToFoundSafe = false;
			moveToPos = pos;
			moveToDir = (pos - mTransform.position).normalized;
			moveToDelay = delay;
			moveEndState = useEndState;
		}
		moveToDelegate = del;
		if (enableTrail) {
			enableModeTrail (true);
		}
	}

	private void updateMoveTo()
	{
		float deltaTime = TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);

		// Delay our start time
		stateTime += deltaTime;
		// stateTime is not reset when the delay ends, so the ramp below is evaluated on time that
		// includes the delay.
		if (stateTime < moveToDelay) {
			return;
		}

		mRB.velocity = Vector2.zero;

		// Get the timing percent based on our configuration
		float animPct = Mathf.Clamp01 (Tether.Anim.getPct (stateTime, moveToAccelerationTime, moveToMode, null));
		// For example, moveToSpeed 10 at a pct of 0.5 with a 0.02 step moves 0.1 units.
		float moveSpeed = moveToSpeed * animPct;

		// Compute how far we can move in this frame
		float thisMove = moveSpeed * deltaTime;

		Vector2 tempPos = mRB.position;
		Vector3 p1 = new Vector3(tempPos.x, tempPos.y, mTransform.position.z);
		Vector3 pTo3 = moveToPos - p1;
		float distToMoveTo = pTo3.magnitude;
		if (distToMoveTo > thisMove) {
			// Move normally
			p1 += pTo3.normalized * thisMove;
			mRB.MovePosition (new Vector2 (p1.x, p1.y));

			// Prevent the the ball from stopping in risky areas by finding a safe
			// position near the stop mark. This saves us from having the user fail or
			// have to move again.
			if (false == moveToFoundSafe && distToMoveTo < moveToSafeDist) {
				// moveToDelegate is called here without a null check, so a delegate is required
				// whenever the move comes within moveToSafeDist. The delegate may move moveToPos.
				moveToFoundSafe = moveToDelegate.updateSafeDistance (this, ref moveToPos);
				// Get the dist along the original line to see if we are about to finish
				// that line.
				if (moveToFoundSafe) {
					Vector3 pNew3 = moveToPos - p1;
					float dotNew1 = Vector3.Dot (pNew3, moveToDir);
					// The adjusted target lies at or behind the current point along the original
					// direction, so the move ends now instead of turning back.
					if (dotNew1 <= 0) {
						// We are finished!
						finishMoveTo ();
					}
				}
			}
		} else {
			// Arrived this frame.
			float dotTo1 = Vector3.Dot (moveToDir, pTo3);
			// A negative dot means the target is already behind, so the ball stays put instead of
			// snapping back.
			if (dotTo1 >= 0) {
				mRB.MovePosition (new Vector2 (moveToPos.x, moveToPos.y));
			} else {
				// Went past the point, so we treat this move as complete, since we are already so close.
			}
			finishMoveTo ();
		}
	}

	private void finishMoveTo()
	{
		// Restore state
		setState (moveEndState, false);

		// Notify that we have arrived
		if (null != moveToDelegate) {
			// The end state is already set, so the delegate sees the restored state.
			moveToDelegate.moveComplete (this);
		}
	}

	//------------------
	// Ballistic State
	//------------------
	private void updateBallisticState()
	{
		// Apply gravity to vertical speed
		if (mRB.velocity.y < 0) {
			// Apply different gravity by direction
			if (SettingsModel.Instance.screenshotMode)
				mRB.gravityScale = gravityDown * 0.01f;
			else
				mRB.gravityScale = gravityDown;
		} else {
			// Go up slowly
			mRB.gravityScale = gravityUp;
		}
	}

	//------------------
	// Escape Mode state
	//------------------
	private void updateEscapeBallisticState()
	{
		updateBallisticState ();

		// Clamp our speed down so we dont' go too crazy.
		if (mRB.velocity.magnitude > escapeMaxFallSpeed) {
			// Caps the total speed, not only the fall speed.
			mRB.velocity = Vector2.ClampMagnitude (mRB.velocity, escapeMaxFallSpeed);
		}

		// If we are in contact, allow for airjumps
		if (state == BallState.EscapeContact) {
			// A buffered air jump fires on the first step in contact. Its callback runs once and
			// is cleared. While airborne the counter only counts down; it keeps going below zero
			// and has no effect there.
			if (earlyJump > 0) {
				if (null != onEarlyJump) {
					onEarlyJump ();
					onEarlyJump = null;
				}
				addForce ();
			}
		} else {
			earlyJump--;
		}

		// Apply ball forces if needed
		if (appliedBallForce > 0) {
			// addForce above sets this counter too, so a jump leaves contact in the same step and
			// skips the contact sweep.
			appliedBallForce--;
			escapeInContact = 0;
			setState(BallState.EscapeBallistic, false);
			return;
		}


		//
		// Circle Cast the path taken from our last physics
		// frame to make sure we didn't miss any collisions.
		// Otherwise, we can end falling through platforms, due to overlaps.
		// Much more tests could go in here, but the idea is to check for
		// collisions as close to ball size as possible to make sure we
		// don't miss any collisions or zip through off screen.
		//
		Vector2 moveVec = mRB.position - lastPosition;
		float moveDist = moveVec.magnitude;
		Vector2 moveDir;
		// With no movement, sweep downward so resting contact is still found.
		if (moveDist < Mathf.Epsilon) {
			moveDir = Vector2.down;
		} else {
			moveDir = moveVec / moveDist;
		}

		// Inset, so we aren't too strict about detecting misses
		float circSize = mCol.radius * mTransform.localScale.y + escapeBallRadiusModifier;
		bool keepColliding = true;
		Vector2 contactOrigin = lastPosition;
		float contactDist = moveDist ;
		int castLoops = 0;

		while (keepColliding) {

			int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
			int resultsFound = Physics2D.CircleCastNonAlloc(contactOrigin, circSize, moveDir.normalized, rayCastResults1, contactDist, mask);
			keepColliding = false;
			float nearestMoveAdj = 1000000f;
			for (int i = 0; i < resultsFound; ++i) {
				RaycastHit2D res1 = rayCastResults1 [i];
				Collider2D c = res1.collider;
				LevelItemCollider item = c.GetComponent<LevelItemCollider> ();
				if (null != item) {
					// Only modify if we really are still penetrating
					float contactDist1 = circSize - res1.distance;
					// Still overlapping: the normal faces against the motion, so moveAdj is
					// negative. The sweep origin steps back and its length grows, then the cast is
					// retried, up to 10 times.
					if (contactDist1 > 0) {
						// get our movement direction away from contact
						float moveAdj;
						moveAdj = contactDist1 * Vector2.Dot (moveDir, res1.normal);
						contactOrigin += moveDir * moveAdj;
						contactDist -= moveAdj;

						// Also add an additional sanity check to prevent looping
						// forever in case of a collision we cannot resolve.
						castLoops++;
						if (castLoops < 10) {
							keepColliding = true;
							break;
						}
					}

					// Can only interpolate based on the new contact point
					Vector2 newPos = res1.centroid - moveDir * 0.005f;
					// Of all hits, the one nearest lastPosition wins. The ball is placed 0.005
					// short of the hit centroid and stopped.
					float moveAdj2 = (res1.centroid - lastPosition).magnitude;
					if (moveAdj2 < nearestMoveAdj) {
						nearestMoveAdj = moveAdj2;
						mRB.position = newPos; // Still need this for the visual effect of the ball not overlapping the block
						mRB.velocity = Vector2.zero;
					}
					// Contact is held for inContactFrames steps after the last hit. The collision
					// callbacks refresh it as well.
					escapeInContact = inContactFrames;
				}
			}
		}

		// Decide whether or not to transition to contact state or back to airborne
		if (escapeInContact > 0) {
			// The counter is decremented after entering contact, so a hit keeps EscapeContact for
			// inContactFrames steps.
			setState(BallState.EscapeContact, false);
			escapeInContact--;
		} else {
			setState(BallState.EscapeBallistic, false);
		}
	}

	//------------------
	// Custom Gravity state
	//------------------

	public void setCustomJumpParams(float newJumpUp, float newJumpSide, float newJumpSideDecay, float newJumpSideFriction, float newGravUp, float newGravDown)
	{
		gravityUp = newGravUp;
		gravityDown = newGravDown;
		tapForce = newJumpUp;
		sideVelBoost = newJumpSide;
		sideVelDecayTime = newJumpSideDecay;
		sideFriction = newJumpSideFriction;
	}

	// Switch the ball to use a custom gravity direction for each update cycle
	public void setCustomGravity(Vector3 gravDir, float newGravScale, Vector2 newSlideDir, float newSlideSpeed, bool redirectVel = true)
	{
		// Swithc our state
		if (!setState (BallState.BallisticCustomGrav)) {
			return;
		}

		// Compute how much of our vel is in the new gravity dir
		// and leave that out
		float velDown = Vector2.Dot(mRB.velocity, customGravityDir);

		// velDown was taken against the previous customGravityDir, so it has to be read before
		// this overwrite.
		customGravityDir = gravDir;
		customGravityScale = newGravScale;

		slideDir = newSlideDir;
		slideSpeed = newSlideSpeed;
	
		mRB.gravityScale = 0.0f;
		if (redirectVel) {
			// The speed along the old gravity carries over into the new direction. For example,
			// old gravity down with velocity (2, -6) gives velDown 6; new gravity (-1, 0) then
			// gives velocity (-6, 0). Sideways speed is dropped. customGravityDir is treated as
			// unit length.
			mRB.velocity = customGravityDir * velDown;
		} else {
			mRB.velocity = Vector2.zero;
		}
	}

	public void clearFloatingCurrent()
	{
		slideSpeed = 0;
	}

	public void setSlideSpeed(Vector2 newSlideDir, float newSlideSpeed)
	{
		slideDir = newSlideDir;
		slideSpeed = newSlideSpeed;
	}

	public void setFloatingCurrent(Vector2 newSlideDir, float newSlideSpeed)
	{
		if (!setState (BallState.Floating)) {
			return;
		}
		slideDir = newSlideDir;
		slideSpeed = newSlideSpeed;
	}

	public void setFloatingCurrent(Vector3 gravDir, float newGravScale
			, Vector2 newSlideDir, float newSlideSpeed)
	{
		if (!setState (BallState.Floating)) {
			return;
		}
		customGravityDir = gravDir;
		customGravityScale = newGravScale;

		slideDir = newSlideDir;
		slideSpeed = newSlideSpeed;
	}

	// Force alignment to the direction of a normalized ray
	public void setRayAlign(Vector3 pos, Vector3 dir)
	{
		alignToRay = true;
		rayToAlign = new Ray (pos, dir);
	}
	private void updateRayAlignment()
	{
		// Moves the ball sideways toward the ray at up to rayAlignSpeedMax per second. It snaps
		// when the gap is less than one step and stops aligning once within rayAlignMoveMin per
		// second.
		Vector3 curPos = new Vector3(mRB.position.x, mRB.position.y, 0);
		Vector3 pred = rayToAlign.origin - curPos;
		float dotToRay = Vector3.Dot(pred, rayToAlign.direction);
		Vector3 offRay = pred - rayToAlign.direction * dotToRay;
		float offDist = offRay.magnitude;

		float offMin = rayAlignMoveMin * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
		if (offDist < offMin) {
			alignToRay = false;
		} else {
			float offMove = rayAlignSpeedMax * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
			if (offDist < offMove) {
				mRB.position = mRB.position + new Vector2(offRay.x, offRay.y);
				alignToRay = false;
			} else {
				Vector2 offMove3Rel = new Vector2(offRay.x, offRay.y);
				offMove3Rel.Normalize();
				mRB.position = mRB.position + offMove3Rel * offMove;
			}
		}
	}

	private Vector2 updateSideVel()
	{
		float deltaTime = TimeModel.Instance.deltaTime (TimeModel.Channel.Player);
		// Update our jump vel
		if (sideVel > 0) {
			// Linear friction toward zero, clamped so it never crosses zero. SmoothDamp then
			// decays whatever remains over sideVelDecayTime.
			sideVel -= sideFriction * deltaTime;
			if (sideVel < 0) {
				sideVel = 0;
			}
		} else {
			sideVel += sideFriction * deltaTime;
			if (sideVel > 0) {
				sideVel = 0;
			}
		}
		sideVel = Mathf.SmoothDamp (sideVel, 0, ref sideVelDecayVel, sideVelDecayTime, float.MaxValue, deltaTime); 

		return sideVel * sideVelDir;
	}

	private Vector2 combineSideVelAndSlideVel(Vector2 sideVel, Vector2 slideVel)
	{
		// Caps the combined x speed at the larger of |side x| + sideVelWithCurrentCap and |slide
		// x|, keeping the combined sign. With cap 2: side 5 and slide 3 give 8, capped to 7. Side
		// 1 and slide 4 give 5, capped to 4.
		Vector2 combinedVel = sideVel + slideVel;
		// Add special case so our sideVel can't exceed our slideVel unless
		// it's already faster.
		float cappedSideVelX = Mathf.Max (Mathf.Abs (sideVel.x) + sideVelWithCurrentCap, Mathf.Abs (slideVel.x));
		// Lock to over-all sign
		if (Mathf.Abs (combinedVel.x) > cappedSideVelX) {
			if (combinedVel.x > 0) {
				combinedVel.x = cappedSideVelX;
			} else {
				combinedVel.x = -cappedSideVelX;
			}
		}
		return combinedVel;
	}

	private Vector2 combineJumpVelAndSlideVel(Vector2 jumpVel, Vector2 slideVel)
	{
		Vector2 combinedVel = jumpVel + slideVel;
		// Add special case so our sideVel can't exceed our slideVel unless
		// it's already faster.
		float cappedSideVelX = Mathf.Max (Mathf.Abs (jumpVel.x) + sideVelWithCurrentCap, Mathf.Abs (slideVel.x));
		float cappedSideVelY = Mathf.Max (Mathf.Abs (jumpVel.y) + sideVelWithCurrentCap, Mathf.Abs (slideVel.y));
		// Lock to over-all sign
		if (Mathf.Abs (combinedVel.x) > cappedSideVelX) {
			if (combinedVel.x > 0) {
				combinedVel.x = cappedSideVelX;
			} else {
				combinedVel.x = -cappedSideVelX;
			}
		}
		if (Mathf.Abs (combinedVel.y) > cappedSideVelY) {
			if (combinedVel.y > 0) {
				combinedVel.y = cappedSideVelY;
			} else {
				combinedVel.y = -cappedSideVelY;
			}
		}
		return combinedVel;
	}

	public Vector2 getVelocity()
	{
		// In Floating, the reported velocity is rebuilt from the parts without advancing the side
		// decay, so reading it has no side effects.
		if (state == BallState.Floating) {
			Vector2 newVel = baseVel;
			Vector2 partSideVel = sideVel * sideVelDir;
			Vector2 partSlideVel = slideDir * slideSpeed;

			// Combine the two speeds as right-ish
			newVel += combineSideVelAndSlideVel (partSideVel, partSlideVel);

			return newVel;
		} else {
			return mRB.velocity;
		}
	}

	private void updateFloatingState()
	{
		float deltaTime = TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);

		// Check if we are still against the force of gravity
		float velDown = Vector2.Dot (customGravityDir, baseVel);

		// Now velocity is more against the direction of gravity,
		// so use our up power...
		float gravPower = velDown > 0 ? gravityDown : gravityUp;
		
		// The Rigidbody's gravityScale is 0 in Floating, so all gravity comes from here. For
		// example, base 9.8, scale 1, gravityDown 3.2 and step 0.02 add about 0.63 per step along
		// customGravityDir.
		float curGravMove = customGravityBase * customGravityScale * gravPower;
		baseVel = baseVel + customGravityDir * curGravMove * deltaTime;
		
		Vector2 newVel = baseVel;
		Vector2 partSideVel = updateSideVel ();
		Vector2 partSlideVel = slideDir * slideSpeed;

		// Combine the two speeds as right-ish
		newVel += combineSideVelAndSlideVel (partSideVel, partSlideVel);

		mRB.velocity = newVel;
	}

	//------------------
	// Bouncing state
	//------------------
	public void startBouncing(IBounceGameDelegate newDel)
	{
		bounceDelegate = newDel;
		setState(BallState.Bouncing, false);
		mRB.velocity = Vector2.zero;
		enableModeTrail (true);
		addForce();
	}

	private void updateStateBouncing()
	{
		Vector2 curVel = mRB.velocity;

		// Prevent side movement
		if (!Mathf.Approximately (lastPosition.x, mRB.position.x)) {
			// X is zeroed only when the body has actually drifted sideways. Drag updates set x
			// directly.
			curVel.x = 0.0f;
			mRB.velocity = curVel;
		}

		// Watch for vertical collisions and just bounce off them.
		if (curVel.y >= 0.0f) {
			mRB.gravityScale = gravityUp;
		} else {
			// We are falling now
			mRB.gravityScale = gravityDown;

			// Circle Cast along the height gained in last movement
			// to make sure we don't miss any possible collision on
			// multiple layers.
			Vector2 moveVec = mRB.position - lastPosition;
			float moveDist = moveVec.magnitude;
			Vector2 moveDir;
			if (moveDist < Mathf.Epsilon) {
				moveDir = Vector2.down;
			} else {
				moveDir = moveVec / moveDist;
			}
			float circSize = mCol.radius * mTransform.localScale.x;

			int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
			// The sweep only runs while falling. The first LevelItemCollider hit triggers a jump,
			// sends events and stops the loop.
			int resultsFound = Physics2D.CircleCastNonAlloc(lastPosition, circSize, moveDir.normalized, rayCastResults1, moveDist, mask);
			if (resultsFound > 0) {
				for (int i = 0; i < resultsFound; ++i) {
					RaycastHit2D res1 = rayCastResults1 [i];
					Collider2D c = res1.collider;
					LevelItemCollider item = c.GetComponent<LevelItemCollider> ();
					if (null != item) {
						addForce ();

						// Notify we bounced off this!
						sendBounceEvents (c);
						Tether.LevelItem itemLI = item.parent;
						if (itemLI is LevelItemBrick) {
							LevelItemBrick brick = itemLI as LevelItemBrick;
							
							brick.ballHitTrigger (this);
						}
						break;
					} else if (bounceOnColorObstacles) {
						Tether.ColorObstacle ob = c.GetComponent<ColorObstacle> ();
						// Color obstacles count only when they are uncolored or match the ball.
						if (null != ob && (ob.colorType == ColorModel.Preset.None || ob.colorType == colorType)) {
							addForce ();

							// Notify we bounced off this!
							sendBounceEvents (c);
							break;
						}
					}
				}
			}
		}
	}

	private void sendBounceEvents(Collider2D col)
	{
		IDirectTriggerDelegate[] triggers = col.GetComponentsInChildren<IDirectTriggerDelegate> ();
		for (int i = 0; i < triggers.Length; ++i) {
			triggers [i].directBallTrigger (this);
		}
	}
	
	//------------------
	// Drag Slide state
	//------------------
	public void startDragSlide()
	{
		setState(BallState.DragSlide, false);
		mRB.velocity = Vector2.zero;
	}

	private void updateStateDragSlide()
	{
		lastPosition = mRB.position;

		//
		// x speed is controlled by drag
		//
		updateDragVelX(lastDragWorldPos, maxSidewaysSpeed);

		// 
		// y speed is constant
		//
		Vector2 newVel = mRB.velocity;
		newVel.y = slideSpeed;
		mRB.velocity = newVel;
	}

	//------------------- -----------
	// Thrusting state
	//------------------
	public void setThrustActive(bool enable)
	{
		setState (BallState.Thrusting, false);
		thrustActive = enable;
	}
	
	private void updateStateThrusting()
	{
		// Update our new thrust speed
		Vector2 curVel = mRB.velocity;
		float upSpeed = curVel.y;
		float deltaTime = TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
		if (reverseThrustDirection) {
			// Apply thrust when we are not thrusting
			// down towards min thrust
			if (thrustActive) {
				// Apply gravity to lose speed when thrusting
				if (upSpeed > thrustSpeedMin) {
					// thrustUpPerFrame is scaled by the step time, so it acts as a rate per
					// second. With the default min and max both 8, the thrust speed stays fixed.
					upSpeed -= (thrustUpPerFrame * deltaTime);
					upSpeed = Mathf.Max (thrustSpeedMin, upSpeed);
				}
			} else {
				// Gravity up towards max speed
				float gravPower = curVel.y > 0 ? gravityUp : gravityDown;
				upSpeed += Mathf.Abs (Physics2D.gravity.y) * gravPower * deltaTime;
				upSpeed = Mathf.Min (thrustSpeedMax, upSpeed);
			}
		} else {
			// Apply thrust up towards max speed
			if (thrustActive) {
				// Apply gravity to lose speed when thrusting
				if (upSpeed < thrustSpeedMax) {
					upSpeed += (thrustUpPerFrame * deltaTime);
					upSpeed = Mathf.Min (thrustSpeedMax, upSpeed);
				}
			} else {
				// Gravity up towards max speed
				float gravPower = curVel.y > 0 ? gravityUp : gravityDown;
				upSpeed -= Mathf.Abs (Physics2D.gravity.y) * gravPower * deltaTime;
				upSpeed = Mathf.Max (thrustSpeedMin, upSpeed);
			}
		}

		// Update our velocity based on the thrust speed along the new
		// local up.
		if (thrustLocalUp) {
			Vector2 newUpForce = upSpeed * (Vector2)mTransform.up;
			Vector2 newSideForce = thrustWalkSpeed * (Vector2)mTransform.right;
			mRB.velocity = newUpForce + newSideForce;
		} else {
			mRB.velocity = new Vector2 (thrustWalkSpeed, upSpeed);
		}
	}

	//------------------
	// Ballistic Custom Gravity state
	//------------------
	private void updateBallisticCustomGravState()
	{
		// Align to our ray if needed
		if (alignToRay) {
			updateRayAlignment ();
		}

		// Process our cross-jump mechanic, which bleeds
		// off over time.
		if (!Mathf.Approximately (sideVel, 0.0f)) {
			// Only the decay of sideVel matters here. The returned vector is not added to the
			// velocity in this state.
			updateSideVel ();
		}

		// Check if we are still against the force of gravity
		float velDown = Vector2.Dot(mRB.velocity, customGravityDir);

		// Now velocity is more against the direction of gravity,
		// so use our up power...
		// We assume custom gravity direction and speed is being
		// managed by subclass, so just keep applying our gravity.
		float gravPower = 1.0f;
		if (velDown > 0) {
			if (SettingsModel.Instance.screenshotMode) {
				gravPower = gravityDown * 0.01f;
			} else {
				gravPower = gravityDown;
			}
		} else {
			gravPower = gravityUp;
		}

		// Apply gravity to our velocity
		float gravPushDist = customGravityBase * customGravityScale * gravPower;
		mRB.velocity += customGravityDir * gravPushDist * TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
		
		// Apply a slide sub-mode
		if (Mathf.Abs (slideSpeed) > Mathf.Epsilon) {
		
			float slideTarget = Vector2.Dot(mRB.velocity, customGravitySlideDir);
			float blendRight = slideTarget - customGravitySlideSpeed;
			// Only runs while slideSpeed is non-zero. It swaps the component along
			// customGravitySlideDir for customGravitySlideSpeed, not slideSpeed. Differences of
			// 0.01 or less are left alone.
			if (Mathf.Abs (blendRight) > 0.01f) {
				// Remove existing right-ish and replace it with our target
				mRB.velocity -= slideTarget * customGravitySlideDir;
				mRB.velocity += customGravitySlideSpeed*customGravitySlideDir;
			}
		}
	}	

	//------------------
	// Sliding state
	//------------------
	public void setSlideSpeedDown(float speed, float maxTime)
	{
		speedResetTime = maxTime;
		slideSpeed = speed;
		// Mode None holds this speed until maxTime runs out.
		speedDecayMode = Anim.Modes.None;
	}

	public void setSlideSpeedUp(float speedBase, float speedHigh, float maxTime, Anim.Modes decayMode, bool trailOn = false)
	{
		speedResetTimeMax = maxTime;
		speedResetTime = maxTime;
		slideSpeed = speedHigh;
		slideSpeedDecayStart = speedHigh;
		slideSpeedDecayEnd = speedBase;
		speedDecayMode = decayMode;
		if (trailOn) {
			enableModeTrail (true);
		} else {
			disableTrail ();
		}
	}

	public void setSlideSpeedStep(int newStep, float maxTime=-1f, bool trailOn=false)
	{
		speedDecayMode = Anim.Modes.None;
		if (null != ballSpeedDelegate) {
			// The timer only applies to steps above 0. Without a delegate, only the step number is
			// stored and the speed is unchanged.
			if (newStep > 0) {
				speedResetTime = maxTime;
			}
			slideSpeedStep = ballSpeedDelegate.limitSpeedSteps (newStep);
			setSlideSpeed (ballSpeedDelegate.getSpeedForStep (slideSpeedStep));
		} else {
			slideSpeedStep = newStep;
		}
		if (trailOn) {
			enableModeTrail (true);
		}
	}

	public void setSlideSpeed(float newSpeed)
	{
		slideSpeed = newSpeed;
	}

	public void slideTo(Vector3 dir)
	{
		if (!setState(BallState.Sliding, false)) {
			return;
		}
		slideDir = dir;
		mRB.velocity = dir * slideSpeed;
		mRB.simulated = true;
	}

	public void cruiseTo(Vector3 dir)
	{
		if (!setState(BallState.Cruise, false)) {
			return;
		}
		slideDir = dir;
		mRB.velocity = dir * slideSpeed;
		mRB.simulated = true;
	}

	private void updateSlideMovement()
	{
		// Update our velocity in case we have changed speeds
		float curSpeed = mRB.velocity.magnitude;
		// Rescales to slideSpeed and keeps the direction. Starting from zero speed, it uses
		// slideDir instead.
		if (Mathf.Abs (curSpeed - slideSpeed) > Mathf.Epsilon) {
			// Corner case where we are at zero speed
			if (curSpeed <= Mathf.Epsilon) {
				mRB.velocity = slideDir * slideSpeed;
			} else {
				mRB.velocity = mRB.velocity * (slideSpeed / curSpeed);
			}
		}

		// Only Sliding applies the dead zones. Cruise keeps just the speed.
		constrainVelAxes ();
	}

	private void updateCruiseMovement()
	{
		// Update our velocity in case we have changed speeds
		float curSpeed = mRB.velocity.magnitude;
		if (Mathf.Abs (curSpeed - slideSpeed) > Mathf.Epsilon) {
			// Corner case where we are at zero speed
			if (curSpeed <= Mathf.Epsilon) {
				mRB.velocity = slideDir * slideSpeed;
			} else {
				mRB.velocity = mRB.velocity * (slideSpeed / curSpeed);
			}
		}
	}

	/// <summary>
	/// Prevent the ball from moving on horizontal or vertical axes too much.
	/// </summary>
	private void constrainVelAxes()
	{
		Vector2 slideDir = mRB.velocity.normalized;

		// Prevent the ball from moving horizontally
		float sinVal = Mathf.Sin (Mathf.Deg2Rad * deadZoneX);
		// A zero velocity normalizes to zero and lands in this branch, so a stopped ball restarts
		// at (cos, sin) of deadZoneX times slideSpeed.
		if (Mathf.Abs (slideDir.y) < sinVal) {
			Vector2 deadAdj = new Vector2 (Mathf.Cos (Mathf.Deg2Rad * deadZoneX), sinVal);
			if (slideDir.x < 0) {
				deadAdj.x = -deadAdj.x;
			}
			if (slideDir.y < 0) {
				deadAdj.y = -deadAdj.y;
			}
			mRB.velocity = deadAdj * slideSpeed;
		} else {
			// Prevent the ball from moving vertically
			sinVal = Mathf.Sin (Mathf.Deg2Rad * deadZoneY);
			// deadAdj.x always starts positive. The checks below leave it pointing away from the
			// centre of the nearest collider within twice the unscaled radius. With nothing nearby
			// it keeps the sign of the current x.
			if (Mathf.Abs (slideDir.x) < sinVal) {
				Vector2 deadAdj = new Vector2 (sinVal, Mathf.Cos (Mathf.Deg2Rad * deadZoneY));
				int mask = LayerModel.MaskIn (LayerModel.Presets.Boundary) | LayerModel.MaskIn (LayerModel.Presets.Obstacles);
				int resultsFound = Physics2D.OverlapCircleNonAlloc(mRB.position, mCol.radius * 2, hitCastResults, mask);
				if (resultsFound > 0) {
					// Try to find the nearest wall
					// Find the closest item on the intended vel path
					int nearIndex = 0;
					if (resultsFound > 1) {
						float nearDist = float.MaxValue;
						for (int i = 0; i < resultsFound; ++i) {
							ColliderDistance2D dist = hitCastResults [i].Distance (mCol);
							if (nearDist > dist.distance) {
								nearDist = dist.distance;
								nearIndex = i;
							}
						}
					}
					// Reflect toward that wall
					Vector3 target = hitCastResults [nearIndex].bounds.center;
					if (target.x > mRB.position.x && deadAdj.x > 0) {
						deadAdj.x = -deadAdj.x;
					} else if (target.x < mRB.position.x && deadAdj.x < 0) {
						deadAdj.x = -deadAdj.x;
					}
				} else {
					// Just reflect at this point
					if (slideDir.x < 0) {
						deadAdj.x = -deadAdj.x;
					}
				}
				// Match our y direction-ness
				if (slideDir.y < 0) {
					deadAdj.y = -deadAdj.y;
				}
				mRB.velocity = deadAdj * slideSpeed;
			}
		}
	}

	public void resetSlideNoise()
	{
		slideNoiseTime = 0;
	}

	private void updateSlideVel()
	{
		// Add noise if this is our first bounce
		slideNoiseTime += TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
		bool applyNoise = (slideNoiseTime >= slideNoiseAfter);

		// Get our intended movement vector from the physics update cycle
		if (speedResetTime > 0) {
			speedResetTime -= TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
			if (speedDecayMode != Anim.Modes.None) {
				// The speed lerps from slideSpeedDecayEnd at pct 0 to slideSpeedDecayStart at pct
				// 1, with the pct taken from the remaining time. With mode None the speed holds
				// until the timer expires.
				float animPct = Tether.Anim.getPct (speedResetTime, speedResetTimeMax, speedDecayMode, null);
				slideSpeed = Mathf.Lerp (slideSpeedDecayEnd, slideSpeedDecayStart, animPct);
			}
			if (speedResetTime <= 0) {
				disableTrail ();

				// Fall back to the base speed
				slideSpeedStep = 0;
				// ballSpeedDelegate is required here whenever a slide speed timer runs out.
				setSlideSpeed(ballSpeedDelegate.getSpeedForStep(0));
			}
		}

		bool keepColliding = true;
		bool reflectedOnBorderHit = true;

		// Find the direction of forward movement from the last update to this one
		Vector2 moveVec = mRB.position - lastPosition;
		float moveDist = moveVec.magnitude;
		Vector2 moveDir;
		if (moveDist < Mathf.Epsilon) {
			moveDir = mRB.velocity.normalized;
		} else {
			moveDir = moveVec / moveDist;
		}

		// Get our current speed
		float curSpeed = mRB.velocity.magnitude;

		// Inset, so we aren't too strict about detecting misses
		float circSize = mCol.radius * mTransform.localScale.x;

		// Circle Cast to find all possible collisions we might have ignored due
		// to our low velocity (and also to make sure we didn't slip area in the last frame).
		int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles) | LayerModel.MaskIn (LayerModel.Presets.Boundary);
		RaycastHit2D[] castResults;
		RaycastHit2D[] castLastResults;
		// The two cast buffers swap by frame parity, so castLastResults still holds the previous
		// pass's hits for the newHit test below. Writing both passes into one buffer would
		// overwrite that history before it is compared.
		if ((Time.frameCount & 1) == 0) {
			castResults = rayCastResults2;
			castLastResults = rayCastResults1;
		} else {
			castResults = rayCastResults1;
			castLastResults = rayCastResults2;
		}
		int resultsFound = Physics2D.CircleCastNonAlloc(lastPosition, circSize, moveDir.normalized, castResults, moveDist, mask);
		if (resultsFound > 0) {
			// We could have multiple intersections because of how our ball works in the game.
			for (int i = 0; i < resultsFound; ++i) {
				// A collider that was also hit on the previous pass is not new. That keeps
				// ballHitTrigger to once per contact instead of once per step while overlapping.
				bool newHit = true;
				for (int j = 0; j < resHitsLast; ++j) {
					if (castResults[i].collider == castLastResults[j].collider) {
						newHit = false;
						break;
					}
				}
				RaycastHit2D res1 = castResults [i];
				Collider2D c = res1.collider;
				// If we hit multiple collisions, we have to test all
				// of them so we don't miss any. But we only stop
				// moving if there is at least 1 actually collision.
				// and we correct for the simulation miss by
				// only bouncing off the far-corner of the block.
				//
				// These checks order the checks by block types/behavior

                if (reflectedOnBorderHit || keepColliding) {
					// A forced bounce applies only to the first such collider. After it runs, both
					// flags are false, so later forced bounces and item reflections are skipped.
					// An item reflection clears keepColliding but not reflectedOnBorderHit, so a
					// later forced bounce can still override it.
					ObstacleForcedBounce forced = c.GetComponent<ObstacleForcedBounce>();
                    if (null != forced)
					{
						keepColliding = false;
						reflectedOnBorderHit = false;
						mRB.velocity = curSpeed * getSafeBounceDir(mRB.velocity, forced.getBounceDir(moveDir));
					}
				}
				LevelItemCollider item = c.GetComponent<LevelItemCollider> ();
				if (null != item)
				{
					keepColliding = bounceOffItemCollider(item, res1, c, circSize, keepColliding, applyNoise, newHit);
				}
				else
				{
					ColorObstacle ob = c.GetComponent<ColorObstacle>();
					if(null != ob && ob.colorType != colorType)
					{
						keepColliding = bounceOffCollider (res1, c, circSize, keepColliding, applyNoise);
					}
				}
			}
		}
		// The count pairs with the buffer just written. It becomes castLastResults on the next
		// pass.
		resHitsLast = resultsFound;
	}

	/// <summary>
	/// Keeps bounces out of the near-horizontal and near-vertical dead zones. With deadZoneX 10,
	/// sin is about 0.174 and cos about 0.985, so a bounce of (1, 0.05) becomes (±0.985, ±0.174).
	/// The x sign comes from the bounce and the y sign from the old velocity. Snapped results are
	/// unit length. Outside the dead zones bounceDir is returned as given.
	/// </summary>
	private Vector2 getSafeBounceDir(Vector2 oldVel, Vector3 bounceDir)
	{
		// Prevent x-axis bounce
		float sinVal = Mathf.Sin (Mathf.Deg2Rad * deadZoneX);
		if (Mathf.Abs (bounceDir.y) < sinVal) {
			Vector2 deadAdj = new Vector2 (Mathf.Cos (Mathf.Deg2Rad * deadZoneX), sinVal);
			if (bounceDir.x < 0) {
				deadAdj.x = -deadAdj.x;
			}
			if (oldVel.y < 0) {
				deadAdj.y = -deadAdj.y;
			}
			return deadAdj;
		}
		// Prevent y-axis bounce
		sinVal = Mathf.Sin (Mathf.Deg2Rad * deadZoneY);
		// With deadZoneY 8, sin is about 0.139 and cos about 0.990. Here the x sign comes from the
		// old velocity and the y sign from the bounce.
		if (Mathf.Abs (bounceDir.x) < sinVal) {
			Vector2 deadAdj = new Vector2 (sinVal, Mathf.Cos (Mathf.Deg2Rad * deadZoneY));
			if (oldVel.x < 0) {
				deadAdj.x = -deadAdj.x;
			}
			if (bounceDir.y < 0) {
				deadAdj.y = -deadAdj.y;
			}
			return deadAdj;
		}
		// Allow fully flat bounce
		return new Vector2(bounceDir.x, bounceDir.y);
	}

	// Returns whether or not we should keep processing for remaining collisions
	private bool bounceOffItemCollider(LevelItemCollider li, RaycastHit2D hit, Collider2D col,
		float ballRadius, bool reflectVel, bool applyNoise, bool newHit)
	{
		// Returns the new reflectVel. Once one reflection has happened this step it comes back
		// false, so later hits in the same sweep only trigger and don't reflect again.
		LevelItem parent = li.parent;

		if (parent is LevelItemBrick) {
			LevelItemBrick castBrick = parent as LevelItemBrick;

			if (reflectVel) {
				// An invincible ball passes through bricks unless they are boundaries or shielded.
				// It still reaches the ballHitTrigger below.
				if (castBrick.isBoundary || !isInvincible () || castBrick.isShielded ()) {
					reflectVel = false;
					Vector3 hitNormal = hit.normal;
					if (forceSquaredSlideBounces) {
						// If the intended normal direction is only up/down/left/right, force
						// the ball to use that movement instead of computing the actual
						// could-be-diagonal normal. Let's the level designer get more precise bounces.
						if (col is BoxCollider2D) {
							// Snaps the normal to the box's dominant local axis. For example,
							// normal (0.8, 0.6) on an unrotated box has right 0.8 and up 0.6, so
							// the up part is removed and the normal becomes (1, 0).
							float castDotRight = Vector3.Dot (hit.normal, col.transform.right);
							float castDotUp = Vector3.Dot (hit.normal, col.transform.up);
							if (Mathf.Abs (castDotRight) > Mathf.Abs (castDotUp)) {
								hitNormal = (hitNormal - col.transform.up * castDotUp).normalized;
							} else {
								hitNormal = (hitNormal - col.transform.right * castDotRight).normalized;
							}
						}
					}
					if (applyNoise) {
						mRB.velocity = mRB.velocity.ReflectWithNoise (hitNormal, slideNoisePct);
					} else {
						mRB.velocity = mRB.velocity.ReflectSafe (hitNormal);
					}
					moveOutOfHitIfItHelps (hit, ballRadius);
				}
			}

			if (newHit) {
				// Notify our slide bounce delegate that we hit something
				castBrick.ballHitTrigger (this);
			}
		} else if (reflectVel && parent.endlessForceSwitch != colorType)
		{
			// A non-brick item is solid unless its endlessForceSwitch matches the ball's color.
			reflectVel = false;
			Vector3 hitNormal = hit.normal;
			if (forceSquaredSlideBounces) {
				// If the intended normal direction is only up/down/left/right, force
				// the ball to use that movement instead of computing the actual
				// could-be-diagonal normal. Let's the level designer get more precise bounces.
				if (col is BoxCollider2D) {
					float castDotRight = Vector3.Dot (hit.normal, col.transform.right);
					float castDotUp = Vector3.Dot (hit.normal, col.transform.up);
					if (Mathf.Abs (castDotRight) > Mathf.Abs (castDotUp)) {
						hitNormal = (hitNormal - col.transform.up * castDotUp).normalized;
					} else {
						hitNormal = (hitNormal - col.transform.right * castDotRight).normalized;
					}
				}
			}
			if (applyNoise) {
				mRB.velocity = mRB.velocity.ReflectWithNoise (hitNormal, slideNoisePct);
			} else {
				mRB.velocity = mRB.velocity.ReflectSafe (hitNormal);
			}
			moveOutOfHitIfItHelps (hit, ballRadius);
		}
		return reflectVel;
	}

	// Returns whether or not we should keep processing for remaining collisions
	private bool bounceOffCollider(RaycastHit2D hit, Collider2D col, float ballRadius, bool reflectVel, bool applyNoise)
	{
		Vector2 oldVel = mRB.velocity;
		if (applyNoise) {
			mRB.velocity = mRB.velocity.ReflectWithNoise (hit.normal, slideNoisePct);
		} else {
			mRB.velocity = mRB.velocity.ReflectSafe (hit.normal);
		}
		moveOutOfHitIfItHelps (hit, ballRadius);

		lastHitPos = hit.point;
		lastHitNorm = hit.normal;

		return false;
	}

	/// <summary>
	/// Places the centre one radius out along the hit normal. If the reflected velocity already
	/// points away from the surface, this only happens when the centre is behind the hit plane. If
	/// the velocity still points into the surface, it always happens. The return value is true only
	/// in the first case.
	/// </summary>
	private bool moveOutOfHitIfItHelps(RaycastHit2D hit, float ballRadius)
	{
		// Make sure we leave the hit
		float hitNormalDot = Vector3.Dot (hit.normal, mRB.velocity);
		if(hitNormalDot > 0){
			float normalDotHit = Vector3.Dot(hit.normal, hit.point);
			float normalDotWalkerPos = Vector3.Dot(hit.normal, mRB.position);
			if (normalDotHit > normalDotWalkerPos) {
				mRB.position = hit.point + hit.normal * ballRadius;
				return true;
			}
		} else {
			mRB.position = hit.point + hit.normal * ballRadius;
		}
		return false;
	}
	
	//------------------
	// Rolling state
	//------------------
	// Apply rolling speed in the current sliding direction
	public void stopRolling(Vector3 finalPos)
	{
		setState (BallState.Resting, false);
		snapToRestPosition = true;
		targetRestPosition = finalPos;
	}

	public void rollTo(Vector3 dir, float speed)
	{
		if (!setState(BallState.Rolling, false)) {
			return;
		}
		// If we were stuck to an obstacle, break free
		if (isStuckToObstacle) {
			mTransform.SetParent (null, true);
			lastPosition = mTransform.position;
			isStuckToObstacle = false;
			mRB.bodyType = RigidbodyType2D.Dynamic;
			mRB.simulated = true;
		}
		slideDir = dir;
		mRB.velocity = dir * speed;
		mRB.drag = rollingDrag;
	}

	public void startRollingBounce(float vel, float velMin, float grav, float bounciness)
	{
		rollingBounceVel = vel;
		rollingBounceVelMin = velMin;
		rollingBounceGrav = grav;
		rollingBounciness = bounciness;
		rollingBounceActive = true;
	}

	private void updateRollingRayAlignment()
	{
		// Make sure we are still aligning on one axis because our direction may have changed
		// due to collision.
		Vector3 moveDir = mRB.velocity;
		// Any change of heading, for example after a collision, ends the alignment for good.
		float rollDot = Vector3.Dot (rayToAlign.direction, moveDir.normalized);
		if (!Mathf.Approximately (rollDot, 1f)) {
			// We are now moving away from the straight line we started with
			// so we can disable the alignment code.
			alignToRay = false;
			return;
		}

		Vector3 curPos = mRB.position;
		Vector3 pred = rayToAlign.origin - curPos;
		float dotToRay = Vector3.Dot(pred, rayToAlign.direction);
		Vector3 offRay = pred - rayToAlign.direction * dotToRay;
		float offDist = offRay.magnitude;

		float offMin = rayAlignMoveMin * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
		if (offDist < offMin) {
			alignToRay = false;
		} else {
			float offMove = rayAlignSpeedMax * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
			if (offDist < offMove) {
				mRB.position = mRB.position + new Vector2(offRay.x, offRay.y);
				alignToRay = false;
			} else {
				Vector2 offMove3Rel = new Vector2(offRay.x, offRay.y);
				offMove3Rel.Normalize();
				mRB.position = mRB.position + offMove3Rel * offMove;
			}
		}
	}

	private void updateRollingMovement()
	{
		Vector3 newPos = mTransform.position;
		float curSpeed = mRB.velocity.magnitude;

		// See if we are still going fast enough, or in contact with another body to keep
		// going. Otherwise just detect our arrival and stop
		if (curSpeed <= rollingSpeedMin ) {
			// Below rollingSpeedMin the ball stops, the bounce height is cleared and the state
			// goes to Resting.
			newPos.z = 0;
			mTransform.position = newPos;
			mRB.velocity = Vector2.zero;
			setState (BallState.Resting, false);
		} else {
			// Align to the ray we are rolling along
			if (alignToRay) {
				updateRollingRayAlignment ();
			}

			// Process our bounce effect before physcis update
			if (rollingBounceActive) {
				float deltaTime = TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
				// The bounce runs on z, where negative is off the ground. Positive
				// rollingBounceGrav pulls z back toward 0.
				rollingBounceVel += rollingBounceGrav * deltaTime;
				newPos.z += rollingBounceVel * deltaTime;
				if (newPos.z > 0) {
					newPos.z = -newPos.z;
					rollingBounceVel = -rollingBounceVel * rollingBounciness;
					// Each landing keeps rollingBounciness of the speed. With 0.7 and a minimum of
					// 0.3, a landing at 3 goes 2.1, 1.47, 1.03, 0.72, 0.50, 0.35, then stops at
					// 0.245.
					if (Mathf.Abs (rollingBounceVel) < rollingBounceVelMin) {
						rollingBounceVel = 0;
						rollingBounceActive = false;
					}
				}
				mTransform.position = newPos;
			}

			if (shouldStickToObstacles) {
				// Find the direction of forward movement from the last update to this one
				Vector2 moveVec = mRB.position - lastPosition;
				float moveDist = moveVec.magnitude;
				Vector2 moveDir;
				if (moveDist < Mathf.Epsilon) {
					moveDir = mRB.velocity.normalized;
				} else {
					moveDir = moveVec / moveDist;
				}
				
				// Inset, so we aren't too strict about detecting misses
				float circSize = mCol.radius * mTransform.localScale.x;
				
				int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles) | LayerModel.MaskIn (LayerModel.Presets.Boundary);
				int resultsFound = Physics2D.CircleCastNonAlloc(lastPosition, circSize, moveDir.normalized, rayCastResults1, moveDist, mask);
				if (resultsFound > 0) {
					for (int i = 0; i < resultsFound; ++i) {
						RaycastHit2D res1 = rayCastResults1 [i];
						Collider2D c = res1.collider;
						ColorObstacle ob = c.GetComponent<ColorObstacle>();
						if(null != ob && ob.colorType == colorType)
						{
							// Only an obstacle of the ball's own color catches it.
							stickToObstacle(res1, ob);
							setState(BallState.Resting, false);
						}
					}
				}
			}
		}
	}

	private void stickToObstacle(RaycastHit2D hit, ColorObstacle ob)
	{
		float circSize = mCol.radius * mTransform.localScale.x;

		mRB.velocity = Vector2.zero;
		// The ball is parented with world position kept and taken out of simulation, so it rides
		// along with the obstacle.
		mRB.bodyType = RigidbodyType2D.Kinematic;
		mRB.simulated = false;
		mTransform.SetParent (ob.transform, true);
		mTransform.position = hit.point + hit.normal * circSize;
		// The normal is stored in the ball's local space, so getStuckNormal follows the obstacle's
		// later rotation.
		stuckNormal = mTransform.InverseTransformVector (hit.normal);
		isStuckToObstacle = true;
	}

	public Vector2 getStuckNormal()
	{
		return mTransform.TransformVector (stuckNormal);
	}

	//------------------
	// Walking state
	//------------------
	public void setWalkingDirection(bool newWalkRight)
	{
		if (walkingRight == newWalkRight) {
			return;
		}
		walkingRight = newWalkRight;
		Vector2 newVel = mRB.velocity;
		if (walkingRight) {
			newVel.x = walkSpeedCur;
		} else {
			newVel.x = -walkSpeedCur;
		}
		mRB.velocity = newVel;
	}

	public void setWalkingGravityFlip(bool flipped, bool clearVelocity=false)
	{
		if (walkingGravityFlip != flipped) {
			walkingGravityFlip = flipped;
	
			// Rest our whole jumping mechanic, so we can basically re-start
			// the game from a state causing an unexpected gravity flip change.
			walkingJumpFrames = 0;
			walkingCanJump = false;
			walkingOnGround = false;
			walkingAirJumpOnFall = false;
	
			// Put us in the air falling, to be in an unknown jumping state
			if (clearVelocity) {
				Vector2 newVel = mRB.velocity;
				newVel.y = 0;
				mRB.velocity = newVel;
			}
		}
	}


	public void setWalkingAirJump(bool isActive)
	{
		walkingCanAirJump = isActive;
		walkingCanJump = isActive;
	}

	public void startWalking(bool walkRight, IBallWalkingDelegate newDel)
	{
		if (!setState (BallState.Walking)) {
			return;
		}

		// Use our walking movement
		walkingGameDelegate = newDel;
		boostActive = false;
		walkingOnGround = false;
		walkingSpeedDisabled = false;
		walkingCanJump = true;
		walkingCanAirJump = false;
		walkingJumpFrames = 0;
		walkingAirJumpOnFall = false;
		walkingDisableGravityTime = 0;
		walkSpeedCur = walkSpeed;
		speedResetTime = 0;
		startSimulation ();
		mRB.velocity = Vector2.zero;
		// Velocity was just zeroed. If the direction is unchanged this returns early, and
		// updateWalkSpeed sets x on the next step.
		setWalkingDirection (walkRight);
	}

	public void disableGravity(float time)
	{
		walkingDisableGravityTime = time;
	}

	public void disableWalkSpeed()
	{
		walkingSpeedDisabled = true;
	}

	public void setWalkSpeedBoost(float newSpeed, float newTime, Anim.Modes boostMode, AnimationCurve boostCurve)
	{
		speedResetTimeMax = newTime;
		speedResetTime = newTime;
		walkSpeedBoostStart = newSpeed;
		speedDecayMode = boostMode;
		speedDecayCurve = boostCurve;
		// The boosted speed only takes effect after the next landing, when ground contact clears
		// this flag.
		walkingSpeedDisabled = true;
	}

	private void updateWalkSpin()
	{
		if (false == walkSpinBySpeed || TimeModel.Instance.isPaused(TimeModel.Channel.Player)) {
			return;
		}
		// Compute how long it would take you to roll along the ground
		// Circumf = 2*pi*rad
		float circSize = mCol.radius * mTransform.localScale.x;
		float circFull = circSize * 2 * Mathf.PI;
		// Get our movement speed this turn to control spin
		Vector2 worldMove = mRB.position - lastPosition;
		float deltaTime = TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
		float xSpeed = worldMove.x / deltaTime;
		// Gives the seconds per turn for rolling without slipping. For example, radius 0.5, scale
		// 1 and x speed 5 give about 0.63 s, which updateSpin turns into about 573 degrees per
		// second. Zero x speed gives an infinite cycle and so zero spin.
		spinCycle = circFull / xSpeed;
		if (!walkingOnGround) {
			spinCycle *= walkSpinScaleAir;
		} else {
			spinCycle *= walkSpinScaleGround;
		}
		// Flip spin to match our orientation
		if (walkingGravityFlip) {
			spinCycle = -spinCycle;
		}
	}

	private void handleCollisionEscape()
	{
		escapeInContact = inContactFrames;
	}

	/// <summary>
	/// Uses lastWalkVel from before the contact, because the physics response has already changed
	/// the current velocity. Only colliders with bounciness reverse the walk.
	/// </summary>
	private void handleCollisionWalking(Collision2D coll)
	{
		// Detect if we hit a bouncy object and turn around
		if (coll.collider.bounciness > 0 && coll.contacts.Length > 0) {
			// Get the direction we are hitting the object
			float dotHitAngle = Vector2.Dot (lastWalkVel, coll.contacts [0].normal);
			// Switch to walking in that direction
			if (dotHitAngle < 0) {
				setWalkingDirection (!walkingRight);
			}
		}
	}
	private void updateWalkSpeed()
	{
		// walkSpeedCur lerps between walkSpeed at pct 0 and walkSpeedBoostStart at pct 1. The pct
		// is taken from the remaining time.
		if (speedResetTime > 0) {
			speedResetTime -= TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
			if (speedDecayMode != Anim.Modes.None) {
				float animPct = Tether.Anim.getPct (speedResetTime, speedResetTimeMax, speedDecayMode, speedDecayCurve);
				walkSpeedCur = Mathf.Lerp (walkSpeed, walkSpeedBoostStart, animPct);
			}
			if (speedResetTime <= 0) {
				disableTrail ();
			
				// Fall back to the base speed
				walkSpeedCur = walkSpeed;
			}
		}

		// Update our walking speed to always be movement not directional control
		Vector2 newVel = mRB.velocity;
		// While locked, the magnitude of x comes from physics. Only its sign is forced below.
		if (false == walkingSpeedDisabled) {
			// Keep on walking
			newVel.x = walkSpeedCur;
		}

		// Reset the walking direction using our new speed, which might have gotten
		// messed up by recent collisions.
		if (walkingRight) {
			// Make sure we are walking right
			newVel.x = Mathf.Abs (newVel.x);
		} else {
			// Make sure we are walking left
			newVel.x = -Mathf.Abs (newVel.x);
		}
		mRB.velocity = newVel;
		// Rep the current velocity to detect collisions later.
		lastWalkVel = mRB.velocity;
	}

	private void updateWalkingGravity()
	{
		// Apply gravity to vertical speed
		Vector2 curVel = mRB.velocity;
		if (walkingDisableGravityTime > 0) {
			walkingDisableGravityTime -= TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
			mRB.gravityScale = 0;
		} else {
			if (curVel.y < 0) {
				// Apply different gravity by direction
				if (SettingsModel.Instance.screenshotMode)
					mRB.gravityScale = gravityDown * 0.01f;
				else
					mRB.gravityScale = gravityDown;
			} else {
				// Go up slowly
				mRB.gravityScale = gravityUp;
			}
			// Negating the scale makes the Rigidbody fall upward while flipped.
			if (walkingGravityFlip) {
				mRB.gravityScale = -mRB.gravityScale;
			}
		}
	}

	private void updateWalkingGroundContact()
	{
		// Add some loop back so we can jump a bit early
		float cast_dist;
		Vector2 cast_dir;
		// Casts further toward the ground while moving toward it, and only walkJumpRangeUp while
		// moving away. That lets a tap just before landing count.
		if (walkingGravityFlip) {
			cast_dir = Vector2.up;
			if (mRB.velocity.y >= 0) {
				cast_dist = walkJumpRange;
			} else {
				cast_dist = walkJumpRangeUp;
			}
		} else {
			cast_dir = Vector2.down;
			if (mRB.velocity.y <= 0) {
				cast_dist = walkJumpRange;
			} else {
				cast_dist = walkJumpRangeUp;
			}
		}
		Vector2 circCenter = mRB.position;
		float circSize = mCol.radius * mTransform.localScale.x;
		int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
		int resCount = Physics2D.CircleCastNonAlloc (circCenter, circSize, cast_dir, rayCastResults1, cast_dist, mask);
		bool debugHit = false;
		for (int i = 0; i < resCount; ++i) {
			RaycastHit2D res = rayCastResults1 [i];
			if (res.collider.isTrigger) {
				continue;
			}
			if (walkingGravityFlip) {
				if (res.normal.y > -walkJumpNormalMin) {
					continue;
				}
			} else {
				// 0.707 accepts surfaces up to about 45 degrees from flat. The test is mirrored
				// when gravity is flipped.
				if (res.normal.y < walkJumpNormalMin) {
					continue;
				}
			}
			// We found a true ground contact, now make sure it's not too 
			// late to allow user input to jump off it.
			ObstacleAnimMove move = res.transform.gameObject.GetComponent<ObstacleAnimMove> ();
			// On a moving platform, contact counts only if the ball isn't pulling away from it and
			// its bottom is within cast_dist of the platform's top.
			float velY = mRB.velocity.y;
			if (null != move) {
				float hitVel = move.getVelocity ().y;
				if (hitVel > 0) {
					if (velY <= 0) {
						continue;
					} else if (velY - hitVel > 0.00001f) {
						continue;
					}
					if (!walkingGravityFlip) {
						if (mCol.bounds.min.y > res.collider.bounds.max.y - cast_dist) {
							debugHit = true;
							break;
						}
					} else {
						if (mCol.bounds.max.y < res.collider.bounds.min.y + cast_dist) {
							debugHit = true;
							break;
						}
					}
				} else if (hitVel < 0) {
					if (velY >= 0) {
						continue;
					} else if (velY + hitVel > 0.00001f) {
						continue;
					}
					if (!walkingGravityFlip) {
						if (mCol.bounds.min.y > res.collider.bounds.max.y - cast_dist) {
							debugHit = true;
							break;
						}
					} else {
						if (mCol.bounds.max.y < res.collider.bounds.min.y + cast_dist) {
							debugHit = true;
							break;
						}
					}
				} else {
					// object thats not moving
					debugHit = true;
					break;
				}
			} else {
				// On a static obstacle, contact counts only when the ball isn't moving up.
				if (velY < Mathf.Epsilon) {
					debugHit = true;
					break;
				}
			}
		}
		// Actually update our state!
		if (debugHit) {
			// Landing ends any walk-speed lock, including the one setWalkSpeedBoost sets.
			walkingOnGround = true;

			// Once we leave the air, we can walk again.
			walkingSpeedDisabled = false;
		} else {
			walkingOnGround = false;
		}
	}

	private void drawGizmoWalking()
	{
		if (!debugWalkingJumps) {
			return;
		}
		float circSize = mCol.radius * mTransform.localScale.x;
		int mask = LayerModel.MaskIn (LayerModel.Presets.Obstacles);
		Vector2 cast_dir;
		if (walkingGravityFlip) {
			cast_dir = Vector2.up;
		} else {
			cast_dir = Vector2.down;
		}
		// Debug custom
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere ((Vector3)lastPosition, circSize);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere ((Vector3)mRB.position, circSize);
		Gizmos.color = Color.green;
		int resCount = Physics2D.CircleCastNonAlloc (lastPosition, circSize, cast_dir, rayCastResults1, walkJumpRange, mask);
		for (int i = 0; i < resCount; ++i) {
			RaycastHit2D res = rayCastResults1 [i];
			if (res.collider.isTrigger) {
				continue;
			}
			if (walkingGravityFlip) {
				if (res.normal.y > -walkJumpNormalMin) {
					continue;
				}
			} else {
				if (res.normal.y < walkJumpNormalMin) {
					continue;
				}
			}
			Gizmos.DrawLine (lastPosition, res.point);
			return;
		}

		// Draw the range we check for contact below us
		Gizmos.color = Color.red;
		Gizmos.DrawLine (lastPosition, lastPosition + cast_dir * walkJumpRange);
	}
	private void updateWalkingJump()
	{
		// Tests the value before the decrement. After a jump sets it to 4, four steps are blocked
		// (4, 3, 2, 1) and the fifth step is allowed.
		if (walkingBlockJump-- <= 0) {
			if (walkingCanAirJump) {
				walkingCanJump = true;
				if (debugWalkingJumps) {
					sprite.color = Color.yellow;
				}
			} else if (walkingOnGround) {
				walkingCanJump = true;
				if (debugWalkingJumps) {
					sprite.color = Color.green;
				}
			} else {
				if (debugWalkingJumps) {
					if (walkingCanJump) {
						sprite.color = Color.cyan;
					} else {
						sprite.color = Colors.orange (1f);
					}
				}
			}
		} else {
			walkingCanJump = false;
			if (debugWalkingJumps) {
				sprite.color = Color.magenta;
			}
		}

		// Perform any air jump effects
		bool jumpSuccess = false;
		if (walkingAirJumpOnFall) {
			Vector2 curVel = mRB.velocity;
			// Check if we are falling
			jumpSuccess = (walkingGravityFlip && curVel.y >= 0)
				|| (!walkingGravityFlip && curVel.y <= 0);
			// addForce goes through tapState, so this only jumps via the walking path when
			// tapState is Walking. Otherwise the ball leaves Walking.
			if (jumpSuccess) {
				// We are falling, fire the buffered jump
				walkingAirJumpOnFall = false;
				walkingCanJump = true;
				// On iOS, we always only use the tap jump size, instead of a sliced portion if
				// we overshoot a bit.
				addForce();
				if (null != walkingGameDelegate) {
					walkingGameDelegate.ballDidJump (this);
				}
				// Update our walking velocity to resist gravity
				curVel = mRB.velocity;
				if (walkingRight) {
					curVel.x = walkSpeedCur;
				} else {
					curVel.x = -walkSpeedCur;
				}
				mRB.velocity = curVel;
			}
		}
		// Perform any ground jump effects
		if (false == jumpSuccess) {
			// Perform any jump update
			if (walkingJumpFrames > 0) {
				// A tap that arrived while jumping was blocked waits here. It fires on the first
				// step within walkingAboutToLandJumpBuffer steps where a jump is allowed.
				walkingJumpFrames--;
				if (walkingCanJump) {
					// On iOS, we always only use the tap jump size, instead of a sliced portion if
					// we overshoot a bit.
					addForce();
					if (null != walkingGameDelegate) {
						walkingGameDelegate.ballDidJump (this);
					}
				}
			}
		}
	}

	private void updateStateWalking()
	{
		// The order matters: ground contact must be fresh before the jump decision. The walk speed
		// runs last, so it overrides the x a jump keeps.
		updateWalkingGravity ();

		updateWalkingGroundContact ();

		updateWalkingJump ();

		updateWalkSpeed ();

		updateWalkSpin ();
	}
	
	//------------------
	// Line Tracking state
	//------------------
	public void startTrackingLine(IBallLineMovementDelegate newMoveDelegate, ILevelItemLineDelegate newLineDelegate, float newLineDist)
	{
		if (!setState (BallState.LineTracking, false)) {
			return;
		}
		mRB.velocity = Vector2.zero;
		mRB.gravityScale = 0f;
		lineSpeed = 0f;
		linePos = newLineDist;
		lineDelegate = newLineDelegate;
		lineMovementDelegate = newMoveDelegate;
	}

	public float getLineDist()
	{
		return linePos;
	}

	private void updateStateLineTracking()
	{
		float gravBase = 0f;
		mRB.gravityScale = 0f;
		if (lineSpeed < 0) {
			if (SettingsModel.Instance.screenshotMode)
				gravBase = gravityDown * 0.01f;
			else
				gravBase = gravityDown;
		} else {
			gravBase = gravityUp;
		}
		float deltaTime = TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
		lineSpeed += gravBase * Physics2D.gravity.y * deltaTime;

		// Get the value we'd like to be at by the end of this frame
		Vector3 newPos = lineMovementDelegate.walkTheLine (lineSpeed * deltaTime, ref linePos, ref lineDelegate, true);

		// The velocity is set so physics reaches the delegate's point in one step. For example,
		// 0.2 units over 0.02 s gives 10. Physics2D.gravity.y is negative, so gravity reduces
		// lineSpeed.
		Vector2 frameMove = new Vector2(newPos.x, newPos.y) - mRB.position;
		if (deltaTime > 0.000001f) {
			mRB.velocity = frameMove / deltaTime;
		} else {
			mRB.velocity = Vector2.zero;
		}
	}

	//------------------
	// Simple positioning
	//------------------
	private void updateRestState()
	{
		if (snapToRestPosition) {
			Vector3 posVec = targetRestPosition - mTransform.position;
			float dist = posVec.magnitude;
			// Moves at resetPositionSnapSpeed per second and lands exactly once within one step.
			float min = resetPositionSnapSpeed * TimeModel.Instance.fixedDeltaTime (TimeModel.Channel.Player);
			if (dist < min) {
				snapToRestPosition = false;
				mTransform.position = targetRestPosition;
			} else {
				mTransform.position += posVec.normalized * min;
			}
		}
	}

	public void setResting()
	{
		setState (BallState.Resting);
	}

	public void setEscapeBallistic()
	{
		setState (BallState.EscapeBallistic);
	}

	public void setFloating()
	{
		setState (BallState.Floating);
	}

	public void setThrusting()
	{
		setState (BallState.Thrusting);
	}

	public void setAirJump(Action onJump=null)
	{
		// Arms an air jump for earlyJumpFrames airborne steps.
		earlyJump = earlyJumpFrames;
		onEarlyJump = onJump;
	}

	private Vector2 velocityOnSleep = Vector2.zero;
	public void pause(bool deactivate=false)
	{
		// The velocity is saved only while simulated, so pausing twice doesn't overwrite it with
		// zero.
		if (mRB.simulated) {
			velocityOnSleep = mRB.velocity;
		}
		mRB.Sleep ();
		mRB.simulated = false;
		if (deactivate) {
			isActive = false;
		}
	}

	public void unpause()
	{
		// The velocity is restored only when leaving a pause. teleport and startSimulation clear
		// the saved value so an old velocity isn't restored.
		if (!mRB.simulated) {
			mRB.velocity = velocityOnSleep;
		}
		mRB.WakeUp ();
		mRB.simulated = true;
	}

	public void startSimulation()
	{
		mRB.WakeUp ();
		isActive = true;
		mRB.simulated = true;
		velocityOnSleep = Vector2.zero;	// So we can reset simulation
	}
	
	//------------------
	// Rotation and Spin
	//------------------
	[Header ("Spin Controls")]
	public float spinCycle = 1.333f;
	public bool spinCCW = true;
	public bool blockSpin;

	private void updateSpin()
	{
		if (blockSpin) {
			return;
		}
		if (Mathf.Abs (spinCycle) < Mathf.Epsilon) {
			mRB.angularVelocity = 0;
		} else {
			// CCW is negative because it's clock-ish..
			if (spinCCW) {
				// angularVelocity is in degrees per second, so one full turn takes spinCycle
				// seconds.
				mRB.angularVelocity = -360 / spinCycle;
			}
			// CW is positive
			else {
				mRB.angularVelocity = 360 / spinCycle;
			}
		}

		if (null != modePS && modePS.isPlaying) {
			ParticleSystem.MainModule module = modePS.main;
			var rotX = module.startRotation;
			// Keeps new mode particles matching the ball's current rotation, in radians with the
			// opposite sign.
			float modeAngle = -mTransform.eulerAngles.z * Mathf.Deg2Rad; // Fixed direction from rotation
			rotX.constant = modeAngle;
			rotX.constantMin = modeAngle;
			rotX.constantMax = modeAngle;
			module.startRotation = rotX;
		}
	}
	public void stopSpin()
	{
		blockSpin = true;
		mTransform.eulerAngles = Vector3.zero;
		mRB.rotation = 0;
		mRB.angularVelocity = 0;
	}
	public void resumeSpin()
	{
		blockSpin = false;
	}
	
	//------------------
	// Control flags
	//------------------
	private void updateTeleport()
	{
		if (blockTeleportFrames > 0) {
			blockTeleportFrames--;
		}
	}

	private void updatePowerup()
	{
		powerupTimeRemain -= TimeModel.Instance.deltaTime (TimeModel.Channel.Player);
		// Only runs while the limit is positive, so the default -1 never times out.
		// powerupDelegate is required when a limit is given.
		if (powerupTimeRemain < 0) {
			powerupDelegate.powerupTimedOut (this, powerupType, powerupObject);
			clearPowerupObject ();
		}
	}

	//------------------
	// Physics Update
	//------------------
	public void ManagedFixedUpdate()
	{
		// Check our invincibility status
		if (isInvincible ()) {
			// While the setting or screenshot mode forces invincibility, this still runs every
			// step after the timer reaches zero, so the color is reapplied each step.
			updateInvincible ();
		}
		// Check our limited powerup timer
		if (powerupTimeRemain > 0) {
			updatePowerup ();
		}

		// The invincibility and powerup timers above still run while the body isn't simulated.
		// Spin, teleport blocking and all state movement stop.
		if (!mRB.simulated) {
			return;
		}

		// Keep us spinning!
		updateSpin ();
		updateTeleport ();

		switch (state) {
		case BallState.Rolling:
			updateRollingMovement ();
			break;
		case BallState.Sliding:
			updateSlideMovement ();
			updateSlideVel ();
			break;
		case BallState.Cruise:
			updateCruiseMovement ();
			break;
		case BallState.MovingToPoint:
			updateMoveTo ();
			break;
		case BallState.Ballistic:
			updateBallisticState ();
			break;
		case BallState.EscapeBallistic:
		case BallState.EscapeContact:
			updateEscapeBallisticState ();
			break;
		case BallState.BallisticCustomGrav:
			updateBallisticCustomGravState ();
			break;
		case BallState.Floating:
			updateFloatingState ();
			break;
		case BallState.Bouncing:
			updateStateBouncing ();
			break;
		case BallState.DragSlide:
			updateStateDragSlide ();
			break;
		case BallState.Thrusting:
			updateStateThrusting ();
			break;
		case BallState.Walking:
			updateStateWalking ();
			break;
		case BallState.LineTracking:
			updateStateLineTracking ();
			break;
		case BallState.Resting:
		default:
			updateRestState ();
			break;
		}
		// Recorded after the state update, so next step's circle casts sweep from here to wherever
		// physics moved the body. Moving this earlier would make every sweep zero length.
		lastPosition = mRB.position;
	}

	public void OnCollisionEnter2D (Collision2D coll)
	{
		// Perform any state-specific collision logic
		switch (state) {
		case BallState.Walking:
			handleCollisionWalking ( coll);
			break;
		case BallState.EscapeBallistic:
		case BallState.EscapeContact:
			handleCollisionEscape ();
			break;
		}
	}

	public void OnCollisionStay2D (Collision2D coll)
	{
		// Perform any state-specific collision logic
		switch (state) {
		case BallState.Walking:
			handleCollisionWalking (coll);
			break;
		case BallState.EscapeBallistic:
		case BallState.EscapeContact:
			handleCollisionEscape ();
			break;
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Colors.switchBlue(1);
		Vector3 pos1 = mTransform.position;
		Vector3 pos2 = pos1 + new Vector3(mRB.velocity.x, mRB.velocity.y);
		Gizmos.DrawLine(pos1, pos2);
		Gizmos.color = Colors.switchPurple(1);
		Gizmos.DrawLine(lastHitPos, lastHitPos+lastHitNorm);

		switch (state)
		{
		case BallState.Walking:
			drawGizmoWalking();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Values are explicit and serialized fields store them as numbers, so renumbering would change
	/// saved scene data.
	/// </summary>
	public enum BallState
	{
		Resting = 0,
		Ballistic = 1,
		MovingToPoint = 2,
		Sliding = 3,
		BallisticCustomGrav = 4,
		Floating = 5,
		Rolling = 6,
		Bouncing = 7,
		Thrusting = 8,
		DragSlide = 9,
		Walking = 10,
		LineTracking = 11,
		EscapeBallistic = 12,
		EscapeContact = 13,
		Cruise = 14,
	}
}
