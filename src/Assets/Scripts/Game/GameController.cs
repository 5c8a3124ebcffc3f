/*
 * Base Unity controller for a game scene that gates player input, reacts to the app leaving and
 * returning to the foreground, and provides overridable game-event hooks. Unity's
 * OnApplicationPause drives appPaused and appResumed. These use the shared
 * GameSession.appInForeground flag so each transition runs once. Input counts as active only while
 * inputActive is set and level time has reached inputDelayTime. The delegate request methods route
 * to the same inputDelay, inputPause and inputStart steps.
 */
using UnityEngine;
using System.Collections;
using Tether;

public class GameController : MonoBehaviour, IGameControllerDelegate
{
    /// <summary>
    /// Set in Awake, so it refers to whichever controller awoke most recently.
    /// </summary>
    public static GameController activeGameController;
	public AudioPanel audioPanel;


	public bool timeFlowing;

	public float inputDelayTime;
	public bool inputActive;

	public bool inputResumeOnForeground;

	/// <summary>
	/// Set when the app pauses; openFacebookPage clears it first and checks it a second later to
	/// tell whether the native link left the app.
	/// </summary>
	bool    didLeaveApp;

	protected bool layoutTall = true;

	void Awake()
    {
        GameController.activeGameController = this;
	}

	protected virtual void appPaused()
	{
		if(GameSession.appInForeground == true)
		{
			GameSession.appInForeground = false;

			// save state of input
			inputResumeOnForeground = inputActive;
			inputPause();

			TransitionView.saveIfNeeded();
		}
	}

	protected virtual void appResumed()
	{
		if(GameSession.appInForeground == false)
		{
			GameSession.appInForeground = true;
			if(inputResumeOnForeground == true)
			{
				inputStart();
			}
		}
	}
	#region input controls

	public bool isInputActive()
	{
		// Example: calling inputDelay(2) at 5 seconds sets inputDelayTime to 7, so this returns
		// false until the level has run 7 seconds.
		return inputActive && Time.timeSinceLevelLoad >= inputDelayTime;
	}

	protected virtual void inputDelay(float time)
	{
		inputDelayTime = time + Time.timeSinceLevelLoad;
	}

	protected virtual void inputPause()
	{
		inputActive = false;
	}

	protected virtual void inputStart()
	{
		// Zeroing the delay cancels any pending inputDelay, so resumed input opens at once.
		inputDelayTime = 0;
		inputActive = true;
	}
    #endregion
    #region From game delegate
	public void requestInputDelay(float time)
	{
		inputDelay(time);
	}

	public void requestInputPause()
	{
		inputPause();
	}

	public void requestInputResume()
	{
		inputStart();
	}

    #endregion
    #region from Unity events
	void OnApplicationPause(bool status)
	{
		if(status == true)
		{
			this.appPaused();
			didLeaveApp = true;
		}
		else
		{
			this.appResumed();
		}
	}
    #endregion

    protected virtual void setupAudio()
	{
		AudioModel.loadSettings();

		if(audioPanel == null)
		{
			// Searched for only when no panel was assigned; if nothing is tagged, setup ends after
			// loading settings.
			GameObject foundAudioPanel = GameObject.FindGameObjectWithTag("audio panel");
			if(foundAudioPanel != null)
			{
                audioPanel = foundAudioPanel.GetComponent<AudioPanel>();
            }
        }
		if(audioPanel != null)
		{
			audioPanel.init(null, true);
		}
	}

    #region save/new game
    public virtual void exitGame(bool returnToLevels)
    {
        TransitionView.LoadScene(AppModel.HomeScene, true);
    }

    /// <summary>
    /// The base version does nothing; subclasses override the hooks they need.
    /// </summary>
    public virtual void restartGame()
    {

    }

    public virtual void newGame()
    {

    }

    public virtual void newSolvableGame()
    {

    }
    public virtual void saveGame()
    {

    }
    public virtual void nextLevel()
    {

    }
    public virtual void levelFailed()
    {

    }
    public virtual void levelComplete(ColorBall ball,
                                      float summaryDelayTime,
                                      TriggerEndGoal trigger)
    {

    }
    public virtual void hitObstacle(ColorBall ball,
                                    LevelItem obstacle)
    {

    }
    public virtual void hitKill(ColorBall ball,
                                GameObject killObject)
    {

    }
    public virtual void ballSwitchedColor(ColorBall ball)
    {

    }

    #endregion

    public void rateApp()
    {
        MasterAudioModel.playButtonTap();
        string url = AppModel.AppTrackingLink();
        Application.OpenURL(url);
    }

    public void viewSocial()
    {
        MasterAudioModel.playButtonTap();
        StartCoroutine(openInstagramPage());
    }

    public void viewMerch()
    {
        MasterAudioModel.playButtonTap();
        Analytics.track("GameViewMerch");
        Application.OpenURL(AppModel.MerchUrl());
    }
    IEnumerator openFacebookPage()
    {
        didLeaveApp = false;
        Application.OpenURL(AppModel.FacebookNativeUrl());

        // If the app did not pause within this second, the native link is assumed not to have
        // opened.
        yield return new WaitForSeconds(1.0f);
        if (didLeaveApp == false)
        { // open Facebook in browser
            Application.OpenURL(AppModel.FacebookHttpUrl());
        }
    }
    IEnumerator openInstagramPage()
    {
        Application.OpenURL( AppModel.InstagramUrl() );
        yield return null;
    }
}
