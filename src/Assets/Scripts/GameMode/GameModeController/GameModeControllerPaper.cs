/*
 * Runs a paper mode that plays its own tap, finish and death sounds, swaps the pause button
 * sprite, and scrolls a looping column of backgrounds. Activate and reset stack the backgrounds
 * upward from 0. Each managed update compares the top of the current background with the x of the
 * camera's visible bounds, and once that top is within backgroundBuffer, it steps to the next
 * index and restacks every background from there.
 */
using UnityEngine;
using Tether;

public class GameModeControllerPaper: GameModeController, IManagedUpdate
{
	[Header("Background Prefabs")]
	public GameObject[] activeBackgrounds;
	/// <summary>
	/// One height per background, in the same order as activeBackgrounds.
	/// </summary>
	public float[] backgroundSizes;
	public float backgroundBuffer = 5f;


	private int activeBG;
	/// <summary>
	/// Top edge of the current background, computed as its y plus its size.
	/// </summary>
	private float activeBGPos;
	private float activeBGSize;
	public Sprite pauseBtnSprite;

	[Header("Audio")]
	public ModeAudioModelPaper audioModel;

	public override bool tapStart(Vector2 inputPos)
	{
		if (base.tapStart(inputPos))
		{
			audioModel.Play(audioModel.tapBall, 0.0f);
			return true;
		}
		return false;
	}


	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		base.activate(newDel, cam);
		setupBackgrounds();
		setupUI();
	}

	public override void reset()
	{
		base.reset();
		setupBackgrounds();
	}

	private void setupUI()
	{
		if (pauseBtnSprite != null)
		{
			Transform uiParent = getUIParent(false);
			if (uiParent != null)
			{

				SpriteByMode spriteBox = uiParent.GetComponentInChildren<SpriteByMode> ();
				if (spriteBox != null) {
					Tools.setSprite (spriteBox, pauseBtnSprite);
				}
			}
		}

	}

	private void setupBackgrounds()
	{


		// THIS ONLY WORKS FOR SAME HEIGHT PRODUCTS!!!
		if (backgroundSizes.Length != activeBackgrounds.Length) {
			Debug.LogFormat ("ERROR: Mismatches background sizes Background[{0}] vs Sizes[{1}]", activeBackgrounds.Length, backgroundSizes.Length);
		}
		activeBG = 0;


		placeBackgrounds(activeBG, 0.0f);
		return;
	}

	private void updateBackgrounds()
	{
		Vector2 bounds = gameCamera.getVisibleBounds();

		if (activeBGPos <= bounds.x + backgroundBuffer)
		{
			// Wraps around: with three backgrounds, index 2 steps to 0.
			activeBG = (activeBG + 1)%(activeBackgrounds.Length);

			// we're just using relative stepping right now, so can use activeBG
			// but if we ever dynamically grow our list we need the absolute level
			placeBackgrounds(activeBG, activeBGPos);
		}
		return;
	}

	private void placeBackgrounds(int startIndex, float startPos)
	{
		int ct = activeBackgrounds.Length;
		float pos = startPos;
		for (int i = 0; i < ct; i++)
		{
			// Backgrounds are laid end to end from startPos in ring order; starting at 1 of 3
			// places 1, then 2, then 0, each at the previous position plus the previous size.
			int index = (startIndex + i) % (ct);

			activeBackgrounds[index].transform.position = Vector3.up * pos;
			pos += backgroundSizes[index];
		}
		activeBGSize = backgroundSizes[startIndex];
		activeBGPos = activeBackgrounds[startIndex].transform.position.y + activeBGSize;
	}

	private void OnEnable()
	{
		ManagedUpdateController.registerUpdate(this);

	}

	private void OnDisable()
	{
		ManagedUpdateController.unregisterUpdate(this);
	}
	public void ManagedUpdate()
	{
		updateBackgrounds();
	}

	public override AudioSource getModeMusic()
	{
		return audioModel.modeMusic; 
	}

	public override AudioSource getModeFinishSound(AudioSource defaultSound)
	{
		// Falls back to the caller's sound when the mode has none of its own.
		if (audioModel.musicBoxFinishLine == null) {
			return defaultSound;
		}
		return audioModel.musicBoxFinishLine;

	}

	public override AudioSource getModeHitObstacleSound(AudioSource defaultSound)
	{
		if (audioModel.musicBoxDeath == null) {
			return defaultSound;
		}
		return audioModel.musicBoxDeath;


	}


}
