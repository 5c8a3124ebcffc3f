/*
 * A level item tagged with an escape-mode kind whose reset also rewinds every speed control.
 */
using UnityEngine;
using System;

public class LevelItemEscape : Tether.LevelItem {

    [Header("Custom for Escape Mode")]
    public EscapeModeObstacleKind kind = EscapeModeObstacleKind.Outside;

    public override void reset()
    {
        base.reset();
		if (speedControls != null) {
			for (int i = speedControls.Count, j = 0; j < i; j++) {
				speedControls [j].reset ();
			}
		}
    }

}
