/*
 * Moves a paddle sideways from drag input or from moveTo, bounces balls off it and recolors each
 * ball by which half it hit. Drag and moveTo calls clamp the target x into moveMin..moveMax.
 * updateMoveLimits derives those limits from the delegate's bounds and the current width. Each
 * move also records its step size in dragVel, which ManagedFixedUpdate decays every fixed step. On
 * a ball hit, bounceBall picks an outgoing angle from the hit offset, recolors the ball and
 * reports the side, both colors and a pass-through speed derived from dragVel to gameDelegate.
 * setDelegate has to run before any width change, drag start or bounce, since those call into
 * gameDelegate.
 */
using UnityEngine;
using System.Collections.Generic;

using Tether;

public class ColorPaddle : MonoBehaviour, IManagedFixedUpdate 
{
    [HeaderAttribute("Drag Input")]
    public float maxSpeed;
    public bool swapAnyBallColor = true;
    
    public ColorModel.Preset colorL;
    public ColorModel.Preset colorR;
    /// <summary>
    /// Captured in Awake and by setColors with assignStartColor; resetPowerups restores these.
    /// </summary>
    private ColorModel.Preset startColorL; //when resetting
    private ColorModel.Preset startColorR;

    public SpriteRenderer spriteL;
    public SpriteRenderer spriteR;
    public CapsuleCollider2D colCapFull;
    public Rigidbody2D mRB;
    public Transform mTransform;

    /// <summary>
    /// Rigidbody position before the latest move; setNewPosition measures the step from it.
    /// </summary>
    private Vector2 lastPosition = Vector2.zero;
    public float dragVelDampTime = 0.5f;
    public float dragVelMax = 100f;
    /// <summary>
    /// Decaying peak of the per-move horizontal distance, not a per-second speed: setNewPosition
    /// raises x to the latest step and updateDragVel damps it toward zero; y is never raised, so it
    /// stays at zero.
    /// </summary>
    private Vector2 dragVel;
    private Vector2 dragDampVel;

    public Tether.Anim.Modes bounceAngleFalloffMode = Anim.Modes.EaseIn;
    public AnimationCurve bounceAngleFalloffCurve;
    /// <summary>
    /// Outgoing angle in degrees from vertical: x applies at the paddle center, y at its edge.
    /// </summary>
    public Vector2 bounceAngleMinMax = new Vector2(0f,70f);
    public Vector2 moveMin = new Vector2(-5f,0f);
    public Vector2 moveMax = new Vector2(5f,0f);
    /// <summary>
    /// Overwritten from the delegate by updateMoveLimits as the full span, which is halved there.
    /// </summary>
    public Vector2 moveLimit = new Vector2(5f,0f);

    /// <summary>
    /// Pass-through speed range reported to the delegate: x at the low end of paddleSpeedPassLimit,
    /// y at its top.
    /// </summary>
    public Vector2 paddleSpeedPassthrough = new Vector2(0f,5f);
    /// <summary>
    /// Range of dragVel magnitude mapped onto 0..1 for paddleSpeedPassthrough; keep y different
    /// from x, since bounceBall divides by their difference.
    /// </summary>
    public Vector2 paddleSpeedPassLimit = new Vector2(0.5f,2f);

    public float currentWidth = 1f;
    public float currentHeight = 0.1f;
    /// <summary>
    /// Width at the start and end of the current resize animation; ManagedFixedUpdate interpolates
    /// between them.
    /// </summary>
    private float widthAnimStart = 2f;
    private float widthAnimEnd = 2f;
    public float widthAnimTimeMax = 1f;
    /// <summary>
    /// Seconds left in the resize animation, counting down from widthAnimTimeMax; zero means no
    /// animation is running.
    /// </summary>
    private float widthAnimTime;
    public Anim.Modes widthAnimMode = Anim.Modes.Spring;
    public AnimationCurve widthAnimCurve;
    /// <summary>
    /// Size step last returned by the delegate; the grow and shrink powerups step from it.
    /// </summary>
    private int currentSizeStep;
    
    public ICollideGameDelegate gameDelegate;

    public enum PaddleState
    {
        Resting = 0,
        Moving = 1
    };
    
    private PaddleState state = PaddleState.Resting;
    
    [TooltipAttribute("Only bounce the ball when its moving in this direction -1=down, 0=any, 1=up")]
    public int bounceDirOnly = -1;

    [HideInInspector]
    public Vector2 dragTarget;
    
    private List<Collectible.Type> activePowerups;
    /// <summary>
    /// Reused buffer for GetContacts so collisions don't allocate; it holds up to 8 contacts.
    /// </summary>
    private ContactPoint2D[] localContactPts;

    // Use this for initialization
    void Awake () 
    {
        // Falls back to component lookups only when the inspector left the references empty;
        // setState below needs mRB.
        if (mRB == null)
        {
            mRB = GetComponent<Rigidbody2D>();
        }
        // Forced so the Resting branch runs even though state already starts as Resting, which
        // zeroes the body's velocity.
        setState(PaddleState.Resting, true);
        if (mTransform == null)
        {
            mTransform = transform;
        }
        
        
        activePowerups = new List<Collectible.Type>();
        
        // Keeps the inspector colors as the target that resetPowerups restores.
        setStartColors();
        
        localContactPts = new ContactPoint2D[8];
    }
    
    private void setStartColors()
    {
        startColorL = colorL;
        startColorR = colorR;
    }
    
    void Start()
    {
        // Pushes the stored colors onto both sprites.
        setColors(colorL, colorR, false);
    }
    
    public void setDelegate(ICollideGameDelegate newDel)
    {
        gameDelegate = newDel;
        
        // Width and move limits depend on the delegate, so they are applied only once it exists; a
        // non-animated change to step 0 sets the size immediately.
        updateWidth(0, false);
        
        setColors(colorL, colorR, false);
    }
    
    public PaddleState getState()
    {
        return state;
    }
    
    /// <summary>
    /// Returns true once the paddle is in newState. Without forced, asking for the current state
    /// changes nothing; otherwise entering Moving refreshes the move limits and entering Resting
    /// zeroes the body's velocity.
    /// </summary>
    private bool setState(PaddleState newState, bool forced = false)
    {
        if (!forced && (state==newState))
        {
            if (state==newState)
            {
                return true;
            }
            return false;
        }
        switch (newState)
        {
            case PaddleState.Moving:
            {
                updateMoveLimits();
            }
            break;

            case PaddleState.Resting:
            {
                mRB.velocity = Vector3.zero;
            }
            break;
        }
        state = newState;
        return true;
    }
    
    private void updateWidth(int step, bool animated)
    {
        // The delegate turns the requested step into the step that is stored and whose width is
        // used.
        currentSizeStep = gameDelegate.getPaddleSizeStep(step);
        // An animated change only sets the start, the end and the timer; ManagedFixedUpdate
        // applies the size over time.
        if (animated)
        {
            widthAnimStart = currentWidth;
            widthAnimEnd = gameDelegate.getPaddleWidth(currentSizeStep);
            widthAnimTime = widthAnimTimeMax;
        } else {
            applyNewSize(gameDelegate.getPaddleWidth(currentSizeStep));
        }
    }

    /// <summary>
    /// Each sprite covers half the width, so the two halves together span it; the capsule keeps its
    /// height and takes the full width.
    /// </summary>
    private void applyNewSize(float newSize)
    {
        currentWidth = newSize;
        
        float halfW = currentWidth * 0.5f;
        
        Vector2 assignSz = new Vector2(halfW, spriteR.size.y);
        spriteR.size = assignSz;
        spriteL.size = assignSz;
        
        //collision stuff
        currentHeight = colCapFull.size.y;
        colCapFull.size = new Vector2(currentWidth, currentHeight);
        // The limits shrink as the paddle grows, so its edges stay inside the delegate's bounds.
        updateMoveLimits();
    }
    
    /// <summary>
    /// Example: limits (10,0) and width 2 give moveMax (5,0), minus 1 in x, so (4,0), and moveMin
    /// (-4,0); the paddle center stays within ±4 and its edges within ±5.
    /// </summary>
    private void updateMoveLimits()
    {
        moveLimit = gameDelegate.getMoveLimits();
        moveMax = moveLimit * 0.5f;
        moveMax.x -= currentWidth * 0.5f;
        moveMin = -moveMax;
    }
    
    /// <summary>
    /// assignStartColor makes the new pair the colors that resetPowerups restores.
    /// </summary>
    public void setColors(ColorModel.Preset newColorL, ColorModel.Preset newColorR, bool assignStartColor=false)
    {
        colorL = newColorL;
        spriteL.color = ColorModel.getColor(colorL);
        colorR = newColorR;
        spriteR.color = ColorModel.getColor(colorR);
        
        if (assignStartColor)
        {
            startColorL = colorL;
            startColorR = colorR;
        }
    }
    
    /// <summary>
    /// Stops coroutines, rests the paddle, places body and transform at pos, clears the drag
    /// velocity and clears powerups, which restores base width and start colors.
    /// </summary>
    public void teleport(Vector3 pos)
    {
        StopAllCoroutines();
        setState(PaddleState.Resting, true);
        mRB.position = new Vector2(pos.x, pos.y);
        // Setting lastPosition to the new spot keeps the jump out of the next step measurement.
        lastPosition = mRB.position;
        mTransform.position = pos; 
        setNewPosition(mRB.position, true);
        resetPowerups();
    }

    /// <summary>
    /// Sleeping the body and turning off its simulation freezes it; unpause reverses both.
    /// </summary>
    public void pause()
    {
        mRB.Sleep();
        mRB.simulated = false;
    }

    public void unpause()
    {
        mRB.WakeUp();
        mRB.simulated = true;
    }

    /// <summary>
    /// With resetVel both drag velocities go to zero; otherwise only dragVel.x rises to the
    /// absolute x step from lastPosition and never falls here. Example: lastPosition x 1, newPos x
    /// 3 and dragVel.x 0.5 give 2.
    /// </summary>
    private void setNewPosition(Vector2 newPos, bool resetVel)
    {
        if (resetVel)
        {
            dragVel = Vector2.zero;
            dragDampVel = Vector2.zero;
        } else {
            Vector2 diff = newPos - lastPosition;
            float diffX = Mathf.Abs( diff.x );
            if (dragVel.x < diffX)
            {
                dragVel.x = diffX;
            }
        }
    }
    
    private void setLastPosition(Vector2 newPos)
    {
        lastPosition = newPos;   
    }
    
    private void updateDragVel()
    {
        // SmoothDamp toward zero over dragVelDampTime, capped at dragVelMax, using the player
        // channel's fixed step.
        dragVel = Vector2.SmoothDamp(dragVel, Vector2.zero, ref dragDampVel, dragVelDampTime, dragVelMax, TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player));
    }

    void OnDrawGizmosSelected () 
    {
        // Draws dragVel as a line from the paddle in the editor.
        Gizmos.color = Colors.switchPink(1.0f);
        Vector3 pos = mTransform.position;
        Vector3 velDir = pos + new Vector3(dragVel.x, dragVel.y, 0f);
        Gizmos.DrawLine(pos, velDir);
    }

    void OnEnable()
    {
        // Registration makes the controller call ManagedFixedUpdate; OnDisable undoes it.
        ManagedUpdateController.registerFixedUpdate(this);
    }

    void OnDisable()
    {
        ManagedUpdateController.unregisterFixedUpdate(this);
    }

    public void ManagedFixedUpdate()
    {
        // Example: widthAnimTimeMax 1 with 0.25 left feeds an elapsed time of 0.75 to Anim.getPct;
        // LerpUnclamped lets eased values beyond 0..1 carry the width past its endpoints.
        if (widthAnimTime>0f)
        {
            widthAnimTime -= TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
            // Clamping to zero makes the last frame apply exactly the full elapsed time.
            if (widthAnimTime<0f)
            {
                widthAnimTime = 0f;
            }
            
            float widthAnimPct = Anim.getPct(widthAnimTimeMax - widthAnimTime, widthAnimTimeMax, widthAnimMode, widthAnimCurve);
            
            float newW = Mathf.LerpUnclamped(widthAnimStart, widthAnimEnd, widthAnimPct);
            applyNewSize(newW);
        }
        
        // Decays every fixed step, whether or not the paddle is being dragged.
        updateDragVel();
    }

    public bool dragStart(Vector2 inputPos)
    {
        // Not forced, so a repeated start while already Moving skips the limit refresh.
        setState(PaddleState.Moving);
		
        // Measured from the body's current position so the step covers only this move.
        lastPosition = mRB.position;
        // Input converted to world space; only x is used, and y stays at the paddle's height.
        Vector3 wPos = ColorSwitchCamera.instance.worldPos(inputPos);
        Vector2 goal = new Vector2( Mathf.Clamp(wPos.x, moveMin.x, moveMax.x), lastPosition.y);

        // MovePosition moves the body during the physics step rather than setting its position
        // directly.
        mRB.MovePosition(goal);
        
        dragTarget = goal;
        
        setNewPosition(goal, false);
        return true;
    }

    public bool dragUpdate(Vector2 inputPos)
    {
        // Same steps as dragStart, without the state change.
        lastPosition = mRB.position;

        Vector3 wPos = ColorSwitchCamera.instance.worldPos(inputPos);
        Vector2 goal = new Vector2( Mathf.Clamp(wPos.x, moveMin.x, moveMax.x), lastPosition.y);

        mRB.MovePosition(goal);
        
        dragTarget = goal;

        setNewPosition(goal, false);
        return true;
    }

    public void dragEnd(Vector2 inputPos)
    {
        setState(PaddleState.Resting);
    }
    
    // for AI movement etc.
    public void moveTo(Vector3 worldPos)
    {
        // Takes a world position directly; ColorPaddleAI calls it on each ManagedUpdate with its
        // tracking point.
        lastPosition = mRB.position;
        Vector2 goal = new Vector2( Mathf.Clamp(worldPos.x, moveMin.x, moveMax.x), lastPosition.y);

        mRB.MovePosition(goal);
        
        dragTarget = goal;
        
        setNewPosition(goal, false);
    }

    public void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject != null)
        {
            ColorBall ball = coll.gameObject.GetComponent<ColorBall>();
            if (ball != null)
            {
                // Fills the shared buffer; a hit with more than one contact point only logs and
                // does not bounce.
                int count = coll.GetContacts(localContactPts);
                if (count > 1)
                {
                    Debug.LogFormat("Um .. ball and paddle hit {0}", count);
                } else {
                    bounceBall(ball);
                }
            }
        }
    }
    
    public void OnTriggerEnter2D(Collider2D col)
    {
        // Trigger colliders bounce the ball on entry without any contact count check.
        ColorBall ball = col.GetComponent<ColorBall>();
        if (ball != null)
        {
            bounceBall(ball);
        }
    }

    private void bounceBall(ColorBall ball)
    {   
        Vector3 ballVec = ball.mTransform.position - mTransform.position;
        
        Vector3 paddleBounceDir = mTransform.right;// always in 2D
        // Projection on the paddle's right axis: the signed distance along the paddle from its
        // center.
        float dotBounce = Vector3.Dot(paddleBounceDir, ballVec);
        
        // Normalised to -1..1 by the half-width. Example: width 2 and a ball 0.5 right of center
        // give 0.5; a ball 1.5 right clamps to 1.
        float bounceangle = Mathf.Clamp( 
            (dotBounce / (currentWidth * 0.5f) ), -1f, 1f);

        // The velocity test reads the ball's velocity before this method changes it; with the
        // default -1 only a falling ball is redirected.
        if ((bounceDirOnly==0) /* any*/ || ((bounceDirOnly<0) && (ball.mRB.velocity.y<0f)) /* bounce down specifically */ || 
            ((bounceDirOnly>0) && (ball.mRB.velocity.y>0f)))/* bounce up specifically */
        {
            // Eases the unsigned offset through the falloff mode or curve, so the angle can grow
            // non-linearly toward the edge.
            float absAngle = Anim.getPct(
                Mathf.Abs(bounceangle),
                1f,
                bounceAngleFalloffMode,
                bounceAngleFalloffCurve
            );

            // Example: an eased value of 0.5 with range 0..70 gives 35 degrees; the sign of the
            // offset then picks left or right.
            float realAngle = 
                Mathf.LerpUnclamped(bounceAngleMinMax.x, bounceAngleMinMax.y, absAngle) * Mathf.Deg2Rad;
            if (bounceangle<0f)
            {
                realAngle = -realAngle;
            }

            float speed = ball.mRB.velocity.magnitude;
            // The angle is measured from vertical: sin gives x, cos gives an upward y, and the
            // ball keeps its speed.
            Vector2 vel = new Vector2(Mathf.Sin(realAngle), Mathf.Cos(realAngle)) * speed;
            // The default -1 sends the ball up and 1 sends it down; 0 sends it away from the
            // paddle's center line, so downward when the ball is below it.
            if (bounceDirOnly==0)
            {
                //push the ball in the direction away from the paddle
                if (ballVec.y < 0f)
                {
                    vel.y = -vel.y;
                }
            } else if (bounceDirOnly>0) {
                vel.y = -vel.y;
            }
            ball.mRB.velocity = vel;
            ball.resetSlideNoise();
        }

        // An offset of zero counts as the right half. The recolor and the report run even when the
        // direction test skipped the bounce.
        bool sideR = dotBounce>=0f;
        // Captured before updateBallColor so the delegate receives the incoming color.
        ColorModel.Preset hittingColor = ball.colorType;
        updateBallColor(ball, sideR);
        
        //powerup stuff
        float dragVelMag = dragVel.magnitude;
        // Example: limit (0.5,2) and a dragVel magnitude of 1.25 give 0.5, so with passthrough
        // (0,5) the reported speed is 2.5; magnitudes at or below 0.5 report 0.
        float paddleSpeedViaDrag = Mathf.Clamp01( (dragVelMag-paddleSpeedPassLimit.x) / (paddleSpeedPassLimit.y-paddleSpeedPassLimit.x) );
        float ballSpeedPassThrough = 0f;
        if (paddleSpeedViaDrag>0f)
        {
            ballSpeedPassThrough = Mathf.Lerp(paddleSpeedPassthrough.x, paddleSpeedPassthrough.y, paddleSpeedViaDrag);
        }
        
        ColorModel.Preset hitPaddleSide = sideR ? colorR : colorL;
        gameDelegate.ballHitPaddle(ball, this, sideR, hitPaddleSide, hittingColor, ballSpeedPassThrough);
    }
    
    private void updateBallColor(ColorBall ball, bool sideR)
    {
        // swapAnyBallColor short-circuits, so the delegate is asked only when it is false.
        if (swapAnyBallColor || gameDelegate.canRecolorBall(this, ball))
        {
            if (sideR)
            {
                ball.setColor(colorR);
                ball.updateTrailColor();
                
            } else {
                ball.setColor(colorL);
                ball.updateTrailColor();
            }
        }
    }
    
    //POWERUPS
    public void resetPowerups()
    {
        // Returns the width to step 0 at once, restores the start colors and forgets the magnet.
        updateWidth(0, false);
        setColors(startColorL, startColorR, false);
        activePowerups.Clear();
    }
    
    public void addPowerupGrow()
    {
        // Animated one-step change; the delegate decides the resulting step.
        updateWidth(currentSizeStep + 1, true);
    }
    
    public void addPowerupShrink()
    {
        updateWidth(currentSizeStep - 1, true);
    }
    
    public void addPowerupMagnet()
    {
        // The magnet is kept in the list at most once.
        if (!activePowerups.Contains(Collectible.Type.BrickPowerupMagnet))
        {
            activePowerups.Add(Collectible.Type.BrickPowerupMagnet);
        }
    }
    
    public void addPowerupSwitch()
    {
        // Swaps the two sides' colors.
        setColors(colorR, colorL, false);
    }
    
    public void addPowerupRocket(GameObject obj)
    {
        // Attaches the object under the paddle so it moves with it.
        obj.Activate();
        obj.transform.SetParent(mTransform);
    }
};
