/*
 * Steers a paddle as an AI opponent on each managed update. updateDifficulty sets a 0..1
 * difficulty; on separate countdowns pickTarget chooses a ball and predictTargetPosition traces
 * that ball's path. updateMovement then moves a smoothed tracking point toward a blend of the two
 * targets and hands it to the paddle's moveTo. currentTarget, predictedTarget and targetMovingAway
 * are the state these steps share, and trigger hits can reset currentTarget to center. setup must
 * run before any update, since reset reads the paddle, and setOpponent must supply the player
 * paddle before predictions run.
 */
using UnityEngine;
using System.Collections.Generic;

using Tether;

public partial class ColorPaddleAI : MonoBehaviour, IManagedUpdate
{
    private ColorPaddle paddle;
    private ColorPaddle playerPaddle;
    private IMultiBallGameDelegate ballDelegate;

    /// <summary>
    /// Smoothed point the paddle follows; only its x matters, since moveTo keeps the paddle's own
    /// y.
    /// </summary>
    private Vector3 trackPos;
    private Vector3 trackVel;
    
    [HeaderAttribute("Ball-Tracking and movement parameters")]
    [TooltipAttribute("This is the speed at which the interpolation will keep up, fed into Vector3.SmoothDamp")]
    public Vector2 trackingTimeEasy = new Vector2(0.1f, 0.3f);
    /// <summary>
    /// x is used while the target ball approaches and y while it moves away; the same split applies
    /// to the speeds.
    /// </summary>
    public Vector2 trackingTimeHard = new Vector2(0.1f, 0.3f);
    private Vector2 currentTrackingTimes;

    [TooltipAttribute("This is the speed at which the paddle can move")]
    public Vector2 trackingSpeedEasy = new Vector2(5f, 1f);
    public Vector2 trackingSpeedHard = new Vector2(5f, 1f);
    private Vector2 currentTrackingSpeeds;

    /// <summary>
    /// Lowest and highest difficulty that the cycle swings between, set by setDifficultyRange.
    /// </summary>
    private Vector2 difficultyRange;
    
    public float difficultyCycleTime = 10f;
    public float tiredDifficultyMax = 0.2f;
    /// <summary>
    /// Seconds since round start over which tiredness ramps from none up to tiredDifficultyMax.
    /// </summary>
    public Vector2 tiredDifficultyTimeMinMax = new Vector2(20f, 60f);

    private float difficultyCycleTimeNow;
    private float difficultyNow;
    private float roundStartTime;
    
    /// <summary>
    /// Counted in ManagedUpdate calls between predictions; there are fewer at hard difficulty.
    /// </summary>
    public Vector2 framesToPredictEasyHard = new Vector2(15f, 5f);
    /// <summary>
    /// Starts at 15, so the first prediction waits that many updates.
    /// </summary>
    private int remainToPredict = 15;
    public Vector2 framesToTrackBallEasyHard = new Vector2(5f, 3f);
    private int remainToTrackBall;
    
    [TooltipAttribute("The maximum distance along the paddle the AI will try to hit at Easy, Hard and on the First hit. Lower = more central, Higher = wider")]
    public Vector3 sideOffsetEasyHardStart = new Vector3(1.2f, 0.9f, 0.25f);
    private bool targetMovingAway;
    private Vector3 currentTarget;
    private Vector3 predictedTarget;
    private ColorBall targetBall;
    /// <summary>
    /// World radius of the targeted ball, used for gizmo sizes.
    /// </summary>
    private float targetRadius = 1f;
    /// <summary>
    /// Reused buffer for circle casts; only the first result is read.
    /// </summary>
    private RaycastHit2D[] rayCastResults;
    public bool recenterAfterHit = true;

    /// <summary>
    /// Percent weight of predictedTarget against currentTarget, from easy to hard.
    /// </summary>
    public Vector2 predictionBlendEasyHard = new Vector2(50f, 70f);
    private float predictionBlend = 50f;
    public int predictionSteps = 3;
    /// <summary>
    /// Random fraction of half the paddle width, drawn as the purple gizmo.
    /// </summary>
    private float sideOffset;
    
    /// <summary>
    /// Path points of the latest prediction for gizmo drawing: the start plus one per step, so
    /// predictionSteps must stay at most 15 to fit.
    /// </summary>
    private Vector2[] predictHits = new Vector2[16];
    private int predictHitsrecorded;
    
    /// <summary>
    /// Added to the difficulty until the AI paddle first touches a ball.
    /// </summary>
    public float firstHitDifficultyBoost = 0.5f;
    private bool firstHitMade;

    void Awake()
    {
        rayCastResults = new RaycastHit2D[8];
    }

    public void setup(IMultiBallGameDelegate newDel)
    {
        // The AI needs a ColorPaddle on the same object.
        paddle = gameObject.GetComponent<ColorPaddle>();
        ballDelegate = newDel;
        reset();
    }

    public void reset()
    {
        targetBall = null;
        trackVel = Vector3.zero;
        // Tracking starts at the paddle's height but centered at x 0, with both targets placed
        // there too.
        trackPos = paddle.mTransform.position;
        trackPos.x = 0f;
        currentTarget = trackPos;
        predictedTarget = trackPos;
        firstHitMade = false;
        // Level-channel time at round start, the baseline for tiredness.
        roundStartTime = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level);
        recalculateSideBias(true);
    }
    
    public void setOpponent(ColorPaddle pad)
    {
        playerPaddle = pad;
    }
    
    public void setDifficultyRange(Vector2 range)
    {
        difficultyRange = range;
    }
    
    void OnEnable()
    {
        ManagedUpdateController.registerUpdate(this);
    }

    void OnDisable()
    {
        ManagedUpdateController.unregisterUpdate(this);
    }
    
    public void ManagedUpdate()
    {
        updateDifficulty();
        
        // Countdowns drop by one per call, and each pick or prediction resets its own countdown
        // from the difficulty; with no target ball, predictTargetPosition returns before
        // resetting, so it retries on every update.
        remainToTrackBall-=1;
        if (remainToTrackBall<=0)
        {
            pickTarget();
        }

        remainToPredict-=1;
        if (remainToPredict<=0)
        {
            predictTargetPosition();
        }
    
        updateMovement();
    }

    private void updateDifficulty()
    {
        // The cycle position wraps modulo difficultyCycleTime, which must be nonzero.
        difficultyCycleTimeNow = ((difficultyCycleTimeNow) + TimeModel.Instance.deltaTime(TimeModel.Channel.Level)) % difficultyCycleTime;

        // The lerp weight is 0.5 plus half of the sine-mode fraction for the cycle position.
        float cycleDifficultyPct = 0.5f + 0.5f * Anim.getPct(difficultyCycleTimeNow, difficultyCycleTime, Anim.Modes.Sine);
        difficultyNow = Mathf.Lerp(difficultyRange.x, difficultyRange.y, cycleDifficultyPct);

        float timeSinceStart = TimeModel.Instance.timeSinceLoad(TimeModel.Channel.Level) - roundStartTime;
        // Example: window (20,60) and max 0.2 at 40 seconds give pct 0.5 and subtract 0.1; when y
        // is not above x, the else branch ramps linearly from 0 to x seconds.
        if (tiredDifficultyTimeMinMax.y>tiredDifficultyTimeMinMax.x)
        {
            float pct = Mathf.Clamp01(
                    (timeSinceStart - tiredDifficultyTimeMinMax.x) / (tiredDifficultyTimeMinMax.y - tiredDifficultyTimeMinMax.x)
                );
            difficultyNow = Mathf.Clamp01(difficultyNow - pct * tiredDifficultyMax);
        } else if (tiredDifficultyTimeMinMax.x>0f) {
            float pct = Mathf.Clamp01(timeSinceStart / tiredDifficultyTimeMinMax.x);
            difficultyNow = Mathf.Clamp01(difficultyNow - pct * tiredDifficultyMax);
        }
        // Example: difficulty 0.3 plus the 0.5 boost gives 0.8 until the first hit.
        if (!firstHitMade)
        {
            difficultyNow = Mathf.Clamp01(difficultyNow + firstHitDifficultyBoost);
        }
        
        // Hard values apply at difficulty 1 and easy values at 0.
        currentTrackingTimes = Vector2.Lerp(trackingTimeEasy, trackingTimeHard, difficultyNow);
        currentTrackingSpeeds = Vector2.Lerp(trackingSpeedEasy, trackingSpeedHard, difficultyNow);
    }

    private void pickTarget()
    {
        // Example: frames (5,3) at difficulty 0.5 give 4 updates until the next pick.
        remainToTrackBall = Mathf.RoundToInt(
            Mathf.Lerp(framesToTrackBallEasyHard.x, framesToTrackBallEasyHard.y, difficultyNow)
        );

        if (ballDelegate==null)
        {
            return;
        }
        List<ColorBall> balls = ballDelegate.getActiveBalls();
        
        float backwardMultiplier = 2f;// lower values will target the ball moving away more
        float perfectHeight = float.MaxValue;
        bool movingAway = false;
        int found = -1;
        for (int i=0;i<balls.Count;++i)
        {
            if (balls[i] != null)
            {
                ColorBall ball = balls[i];
                
                // Positive when the ball is below the paddle; balls at or above its height are
                // skipped.
                float dyPaddleToBall = paddle.mRB.position.y - ball.mRB.position.y;
                // Keeps the nearest ball below. A velocity y at or below zero counts as moving
                // away, and doubling the stored distance lets later balls replace that ball more
                // easily. Example: a receding ball at 1 sets the bar to 2, so an approaching ball
                // later in the list at 1.5 wins. Balls earlier in the list are not rechecked.
                if ((perfectHeight > dyPaddleToBall) && (0f < dyPaddleToBall))
                {
                    perfectHeight = dyPaddleToBall;
                    found = i;
                    movingAway = ball.mRB.velocity.y <= 0f;
                    // to give an additional "bias" to attacking the balls traveling toward it
                    // increase the difference in dy for balls moving backwards.

                    if (movingAway)
                    {
                        perfectHeight *= backwardMultiplier;
                    }
                }
            }
        }
        
        // With no ball below, the previous target stays.
        if (found>=0)
        {
            setTargetBall(balls[found], movingAway);
        }
    }
    
    private void setTargetBall(ColorBall ball, bool movingAway)
    {
        // Balls missing a transform or collider are ignored, keeping the prior target.
        if ((ball==null) || (ball.mTransform == null) || (ball.mCol==null))
        {
            return;
        }
        targetBall = ball;
        
        // The overloads pass on only the x of the ball's position.
        setTargetPosition(targetBall.mTransform.position, ref currentTarget);
        targetMovingAway = movingAway;

        targetRadius = ball.mCol.radius * ball.mTransform.localScale.x;
    }
    
    //overload vector3 and v2
    private void setTargetPosition(Vector3 pos, ref Vector3 whichTarget)
    {
        setTargetPosition(pos.x, ref whichTarget);
        // because of the futzery with targetMovingAway (which is set rather than compared)
        // the x value and y won't snap simultaneously, which could make for a jerky approach
        // to the target... helpfully the currentTarget and predictedTarget should have similarly
        // smooth x movement.
    }
    
    private void setTargetPosition(Vector2 pos, ref Vector3 whichTarget)
    {
        setTargetPosition(pos.x, ref whichTarget);
    }
    
    
    //take where the ball is, and where it will go
    //with max speed to figure out that prediction
    //moving the paddle towards that, rather than towards the ball itself
    private void predictTargetPosition()
    {
        if (targetBall==null)
        {
            return;
        }
        // The countdown is reset only once a target exists.
        remainToPredict = Mathf.RoundToInt(
            Mathf.Lerp(framesToPredictEasyHard.x, framesToPredictEasyHard.y, difficultyNow)
        );
        
        float frames = 2f;
        // The collider radius is scaled by localScale.x alone.
        float radius = targetBall.mCol.radius * targetBall.mTransform.localScale.x;

        float velMag = targetBall.mRB.velocity.magnitude;
        Vector2 velDir = targetBall.mRB.velocity / velMag;

        // The cast distance per step is twice the speed magnitude.
        float xSpd = (velMag * frames);
        Vector2 endPt = targetBall.mRB.position;
        
        // A stationary ball is predicted where it stands.
        if (xSpd < Mathf.Epsilon)
        {
            setTargetPosition(endPt, ref predictedTarget);   
        } else {
            bool hitSlotFound = false;
            int steps = predictionSteps;
            
            //recalculate hits now
            predictHitsrecorded = 0;
            // The current position is the first path point; each step appends one more.
            predictHits[predictHitsrecorded++] = endPt; 
            do
            {
                int predictBallCastMask = LayerModel.MaskIn(LayerModel.Presets.Obstacles) | LayerModel.MaskIn(LayerModel.Presets.Boundary);

                int count = Physics2D.CircleCastNonAlloc(endPt, radius, velDir, rayCastResults, xSpd, predictBallCastMask);
                
                Vector2 prevEndPt = endPt;
                Vector2 prevVelDir = velDir;
                if ((count>0))
                {
                    RaycastHit2D hit = rayCastResults[0];
                    // Moves the circle center to the touch point plus the radius along the normal,
                    // then reflects the direction for the next cast.
                    endPt = hit.point + (hit.normal * radius);
                    
                    velDir = velDir.ReflectSafe(hit.normal);
                } else {
                    endPt = endPt + velDir * xSpd;
                }
                
                predictHits[predictHitsrecorded++] = endPt;
                
                // Reaching this paddle's height ends the trace: the step's ray before reflection
                // is intersected with a horizontal plane through the paddle, falling back to endPt
                // when the ray never meets it.
                if (endPt.y >= paddle.mTransform.position.y)
                {
                    Plane paddlePlane = new Plane(Vector3.down, paddle.mTransform.position);
                    Ray predictedRay = new Ray(prevEndPt, prevVelDir);// the actual CCast quantity, not the reflected one

                    float predictedRayEndDist;
                    if (paddlePlane.Raycast(predictedRay, out predictedRayEndDist))
                    {
                        setTargetPosition(predictedRay.GetPoint(predictedRayEndDist), ref predictedTarget);
                    } else {
                        setTargetPosition(endPt, ref predictedTarget);
                    }
                    hitSlotFound = true;
                    
                } else if (endPt.y <= playerPaddle.mTransform.position.y) {
                    
                    Plane paddlePlane = new Plane(Vector3.up, playerPaddle.mTransform.position);
                    Ray predictedRay = new Ray(prevEndPt, prevVelDir);// the actual CCast quantity, not the reflected one

                    float predictedRayEndDist;
                    if (paddlePlane.Raycast(predictedRay, out predictedRayEndDist))
                    {
                        setTargetPosition(predictedRay.GetPoint(predictedRayEndDist), ref predictedTarget);
                    } else {
                        setTargetPosition(endPt, ref predictedTarget);
                    }
                    hitSlotFound = true;

                } else {
                    // Mid-field points overwrite the target each step, so the last step's point
                    // remains if no paddle line is reached.
                    setTargetPosition(endPt, ref predictedTarget);
                    // no break so check trajectory per ray cast
                    // until steps out
                }

                if (hitSlotFound)
                {
                    break;
                }
                // At most predictionSteps casts are made.
                steps-=1;
            } while(steps>0);
        }
    }
    
    private void updateMovement()
    {
        // Example: blend range (50,70) at difficulty 0.5 gives 60, placing the aim 60% of the way
        // from currentTarget to predictedTarget.
        predictionBlend = Mathf.Lerp(predictionBlendEasyHard.x, predictionBlendEasyHard.y, difficultyNow);
        Vector3 predictedPos = Vector3.Lerp(currentTarget, predictedTarget, predictionBlend * 0.01f);
        
        // Approaching balls use the x tracking time and speed and receding ones the y values; with
        // the defaults that is 0.1 s and 5 against 0.3 s and 1, so the paddle lags more on balls
        // moving away.
        if (!targetMovingAway)
        {
            trackPos = Vector3.SmoothDamp(trackPos, predictedPos, ref trackVel, currentTrackingTimes.x, currentTrackingSpeeds.x, TimeModel.Instance.deltaTime(TimeModel.Channel.Level) );
        } else {
            trackPos = Vector3.SmoothDamp(trackPos, predictedPos, ref trackVel, currentTrackingTimes.y, currentTrackingSpeeds.y, TimeModel.Instance.deltaTime(TimeModel.Channel.Level) );
        }

        // moveTo clamps x to the paddle's limits.
        paddle.moveTo(trackPos);
    }

    private void recalculateSideBias(bool firstShot)
    {
        float sideOffsetBaseAI = 0f;
        
        if (firstShot)
        {
            sideOffsetBaseAI = sideOffsetEasyHardStart.z;
        } else {
            sideOffsetBaseAI = Mathf.Lerp(sideOffsetEasyHardStart.x, sideOffsetEasyHardStart.y, difficultyNow);
        }

        // Uniform draw between minus and plus the base; on the first shot the base is
        // sideOffsetEasyHardStart.z.
        sideOffset = RandomModel.Range(-sideOffsetBaseAI, sideOffsetBaseAI);
    }

    /// <summary>
    /// Runs when a ball enters this object's trigger, alongside the paddle's own bounce on the same
    /// object.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D col)
    {
        ColorBall ball = col.GetComponent<ColorBall>();
        if (ball != null)
        {
            if (recenterAfterHit)
            {
                // snap back to center after hitting
                setTargetPosition(0f, ref currentTarget);
                // Marking the target as moving away switches movement to the slower y parameters
                // until setTargetBall sets the flag again.
                targetMovingAway = true;
            }
            // Ends the first-hit difficulty boost and rerolls the side offset at the current
            // difficulty.
            firstHitMade = true;
            recalculateSideBias(false);
        }
    }
    
    
    // debug stuff
    void OnDrawGizmos()
    {
        // Blue, red and green mark currentTarget, predictedTarget and trackPos.
        Gizmos.color = Colors.blue(1f);
        Gizmos.DrawWireSphere(currentTarget, targetRadius * 2f);
        
        Gizmos.color = Colors.red(1f);
        Gizmos.DrawWireSphere(predictedTarget, targetRadius * 2f);
        
        Gizmos.color = Colors.green(1f);
        Gizmos.DrawWireSphere(trackPos, targetRadius * 2f);
        
        Vector3 pos = paddle.mTransform.position;
        Gizmos.color = Colors.purple(1f);
        float half = paddle.currentWidth * 0.5f;
        // sideOffset scales half the paddle width.
        float sideOff = half * sideOffset;
        Gizmos.DrawWireSphere(pos - Vector3.right * sideOff, targetRadius * 1f);
        
        // draw a diff meter 
        Gizmos.color = Colors.switchGrayLt(1f);

        // The gray bar is the full scale; the orange bar's height is difficultyNow times barH.
        float barH = 0.8f;
        Vector3 drawStart = pos + paddle.currentHeight * 0.5f * Vector3.up;
        Gizmos.DrawCube(drawStart + Vector3.up * 0.5f, new Vector3(0.1f, barH, 0.01f));
        
        Gizmos.color = Colors.orange(1f);
        Gizmos.DrawCube(drawStart + Vector3.up * difficultyNow * 0.5f, new Vector3(0.1f,difficultyNow*barH,0.01f));
        
        Gizmos.color = Colors.switchBlue(1f);
        
        // Traces the last predicted path.
        for (int i=0;i<predictHitsrecorded-1;++i)
        {
            Gizmos.DrawLine(predictHits[i], predictHits[i+1]);
        }
    }
}
