/*
 * Plays the themed modes in their own game scenes and checks what each adds to plain climbing:
 * projectiles, mode sounds, turning pages, a glow in the dark and the Phoenix power-up. Play here
 * turns audio on before loading and runs three frames; Taps stops early once the game is done.
 * Field reads a named instance field whether it is public or not. Some tests call collectItem or
 * hitObstacle on the controller directly instead of steering the ball there.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

// Halloween, Retro, Spring, Paper, LiteBrite, Holiday, Firefly and Phoenix, each in its game scene as the player builds it.
public class ThemedModesTests
{
	static GameControllerColorSwitch Play(AppModel.Mode mode)
	{
		Host.Reset();
		// Audio is switched on before the scene loads, since several tests assert that an
		// AudioSource is playing.
		PlayerPrefs.SetInt("AudioEnabled", 1);
		AppModel.ActiveMode = mode;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.GameSceneForMode(mode));
		for (int i = 0; i < 3; i++) Host.Frame();
		return GameControllerColorSwitch.instance;
	}

	static void Taps(GameControllerColorSwitch game, int taps)
	{
		for (int i = 0; i < taps && !game.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}
	}

	static bool LevelDone(AppModel.Mode mode) => ProgressModel.Instance.getLevelDone(mode, GameModeModel.LevelDifficulty.Easy, 0);

	/// <summary>
	/// If no field has that name, GetField returns null and GetValue throws, so a missing field
	/// fails the test with a NullReferenceException.
	/// </summary>
	static T Field<T>(object o, string name) =>
		(T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);

	[Fact]
	public void HalloweenIsClimbedWhileBatsFlyAcrossTheView()
	{
		var game = Play(AppModel.Mode.Halloween);

		Taps(game, 20);
		Program.Run("wait 4");

		Assert.True(LevelDone(AppModel.Mode.Halloween));
		var bat = GameObject.Find("Bats").GetComponentsInChildren<Rigidbody2D>().First();
		Assert.Equal(4f, bat.velocity.magnitude, 3);
	}

	[Fact]
	public void HalloweenEndlessBarsCarryTheirColoursSwitcherTheBallTakesOnItsWayToTheStars()
	{
		var game = GameScene.Play(AppModel.Mode.HalloweenEndless);
		var ball = game.gameMode.activeBall;
		var first = ball.colorType;

		Taps(game, 10);

		Assert.False(game.gameMode.gameDone);
		// Ten taps must carry the ball through at least one switcher, changing its colour, and
		// past more than one star.
		Assert.NotEqual(first, ball.colorType);
		Assert.True(game.game.score > 1);
	}

	[Theory]
	[InlineData(FireAngle.Left, 1, 0)]
	[InlineData(FireAngle.Top, 0, -1)]
	public void AProjectileEntersFromItsEdgeAndGoesBackToThePool(FireAngle angle, int dx, int dy)
	{
		Play(AppModel.Mode.Halloween).gameMode.StopAllCoroutines(); // no bats of the mode's own meanwhile
		var spawner = GameObject.Find("Bats").GetComponent<ProjectileSpawner>();
		var cam = ColorSwitchCamera.instance;

		spawner.spawnFromScreen(angle);
		var bat = spawner.GetComponentsInChildren<Rigidbody2D>().Last();

		Vector2 v = cam.getVisibleBounds(), h = cam.getVisibleBoundsHorizontal();
		Vector3 p = bat.transform.position;
		// A projectile from the left starts left of the horizontal bound h.x; one from the top
		// starts above the vertical bound v.y.
		Assert.True(dx > 0 ? p.x < h.x : p.y > v.y);
		// Velocity is the direction times the spawner's speed: from the left with speed s it is
		// (s, 0).
		Assert.Equal(new Vector2(dx, dy) * spawner.speed, bat.velocity);
		// Just past lifeTime the projectile must be inactive again, back in the pool.
		Program.Run("wait " + (spawner.lifeTime + 0.1f));
		Assert.False(bat.gameObject.activeSelf);
	}

	[Theory]
	[InlineData(AppModel.Mode.Retro)]
	[InlineData(AppModel.Mode.Spring)]
	[InlineData(AppModel.Mode.LiteBrite)]
	[InlineData(AppModel.Mode.Holiday)]
	public void TheLevelIsClimbedToTheModesOwnTapSound(AppModel.Mode mode)
	{
		var game = Play(mode);
		var audio = game.gameMode.GetComponent<ModeAudioModel>();
		var tap = Field<AudioSource>(audio, "tapBall");

		Program.Run("tap");
		Assert.True(tap.isPlaying);
		Taps(game, 20);

		Assert.True(LevelDone(mode));
	}

	[Fact]
	public void HolidayPlaysItsBellForAStar()
	{
		var game = Play(AppModel.Mode.Holiday);
		var star = LevelLayoutModel.Instance.GetComponentsInChildren<Collectible>().First(c => c.type == Collectible.Type.Star);

		game.collectItem(star, game.gameMode.activeBall, null);

		// Holiday's star sound is the collectStar source on a ModeAudioModelLiteBrite component.
		Assert.True(game.gameMode.GetComponent<ModeAudioModelLiteBrite>().collectStar.isPlaying);
		Assert.Equal(1, game.game.score);
	}

	[Fact]
	public void PaperTurnsItsPagesAsTheBallClimbsAndFinishesToTheMusicBox()
	{
		var game = Play(AppModel.Mode.Paper);
		var paper = (GameModeControllerPaper)game.gameMode;
		var first = paper.activeBackgrounds[0].transform;
		// The first page starts at y 0; after the climb it must lie above the second page.
		Assert.Equal(0f, first.position.y);

		Taps(game, 20);
		Assert.True(first.position.y > paper.activeBackgrounds[1].transform.position.y);

		Assert.True(LevelDone(AppModel.Mode.Paper));
		Assert.True(paper.audioModel.musicBoxFinishLine.isPlaying);
	}

	[Fact]
	public void PaperDiesToTheMusicBox()
	{
		var game = Play(AppModel.Mode.Paper);

		game.hitObstacle(game.gameMode.activeBall, null);

		Assert.True(game.gameMode.gameDone);
		Assert.True(((GameModeControllerPaper)game.gameMode).audioModel.musicBoxDeath.isPlaying);
		// Paper's death plays the music box, and the controller's usual hit sound stays silent.
		Assert.False(game.audioModel.hitObstacle.isPlaying);
	}

	[Fact]
	public void FireflyDarknessFollowsTheCameraAndAStarBrightensTheGlow()
	{
		var game = Play(AppModel.Mode.Firefly);
		var cam = ColorSwitchCamera.instance;
		var glow = game.gameMode.activeBall.GetComponentInChildren<ObstacleAnimScale>();
		Assert.True(cam.spriteLighting);

		var star = LevelLayoutModel.Instance.GetComponentsInChildren<Collectible>().First(c => c.type == Collectible.Type.Star);
		game.collectItem(star, game.gameMode.activeBall, null);
		// One frame after the star, the glow's animMax.x is above 2; half a second later it is
		// back at exactly 2.
		Host.Frame();
		Assert.True(glow.animMax.x > 2f);
		Program.Run("wait 0.5");
		Assert.Equal(2f, glow.animMax.x);

		Taps(game, 20);
		Program.Run("wait 1");
		Assert.True(LevelDone(AppModel.Mode.Firefly));
		// Darkness must sit at the camera's height, compared to one decimal.
		Assert.Equal(cam.transform.position.y, GameObject.Find("Darkness").transform.position.y, 1);
	}

	[Fact]
	public void PhoenixMeterIsOnTheGameCanvas()
	{
		GameScene.Play(AppModel.Mode.Phoenix);

		// ?. yields a null name if the meter has no parent, so the assert fails instead of
		// throwing.
		Assert.Equal("Smart Canvas", Object.FindObjectOfType<GameTimerViewPhoenix>().transform.parent?.name);
	}

	[Fact]
	public void PhoenixThrowsFireballsOverTheMiddleOnceTheBallClimbs()
	{
		var game = Play(AppModel.Mode.Phoenix);
		var spawner = game.gameMode.GetComponentInChildren<BallisticSpawner>();
		Assert.False(spawner.isActive());

		Taps(game, 8);

		Assert.True(spawner.isActive());
		var fireball = spawner.GetComponentInChildren<Collectible>();
		Assert.Equal(Collectible.Type.PhoenixFireball, fireball.type);
		Assert.True(((GameModeControllerPhoenix)game.gameMode).audioModel.fireballShoot.isPlaying);
		var rb = fireball.GetComponent<Rigidbody2D>();
		// The fireball rises and heads toward x 0: one at x 2 must have a negative x speed, and
		// one at x -2 a positive one.
		Assert.True(rb.velocity.y > 0f && Mathf.Sign(rb.velocity.x) == -Mathf.Sign(rb.position.x));
	}

	[Fact]
	public void TwoFireballsMakeAnInvinciblePhoenixThatFliesUpAndScoresDouble()
	{
		var game = Play(AppModel.Mode.Phoenix);
		var phoenix = (GameModeControllerPhoenix)game.gameMode;
		var ball = phoenix.activeBall;
		Taps(game, 8);
		var spawner = phoenix.GetComponentInChildren<BallisticSpawner>();
		var fireball = spawner.GetComponentInChildren<Collectible>();
		var meter = Object.FindObjectOfType<GameTimerViewPhoenix>();

		game.collectItem(fireball, ball, null);
		Taps(game, 2);
		Assert.False(game.gameMode.gameDone);
		// One fireball fills the meter to a height of 150 but gives no power: the ball is not
		// invincible and the spawner has stopped.
		Assert.Equal(150f, meter.powerSlider.rectTransform.sizeDelta.y, 1);
		Assert.False(ball.isInvincible());
		Assert.False(spawner.isActive());

		float y = ball.transform.position.y;
		int score = game.game.score;
		// The same fireball is collected a second time, and the star taken next scores 2 instead
		// of 1.
		game.collectItem(fireball, ball, null);
		var star = LevelLayoutModel.Instance.GetComponentsInChildren<Collectible>().First(c => c.type == Collectible.Type.Star && c.isAvailable());
		game.collectItem(star, ball, null);
		Assert.True(ball.isInvincible());
		Assert.Equal(score + 2, game.game.score);
		Assert.True(meter.phoenixActive.gameObject.activeSelf);

		// 2.8 seconds later the ball has flown more than 5 units up and the power has run out.
		Program.Run("wait 2.8");
		Assert.True(ball.transform.position.y > y + 5f);
		Assert.False(ball.isInvincible());
		Assert.False(meter.phoenixActive.gameObject.activeSelf);
	}
}
