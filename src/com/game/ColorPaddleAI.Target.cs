using UnityEngine;

public partial class ColorPaddleAI
{
    // aim the paddle so the ball meets it at the chosen side offset from its middle; only x moves
    private void setTargetPosition(float x, ref Vector3 whichTarget)
    {
        whichTarget.x = x + paddle.currentWidth * 0.5f * sideOffset;
    }
}
