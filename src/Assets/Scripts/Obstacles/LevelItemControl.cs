/*
 * A bottom-pivot item whose speed controls may update only while it has pending ticks, which
 * setUpdateTicks hands to every active instance. Each fixed update uses up one tick and sets
 * speedControlUpdateAllowed before the base fixed update runs. Reset rewinds the speed controls
 * and, when startFrame is nonzero, advances them by startFrame sixtieths of a second. Instances
 * join ActiveControlItems on enable and leave it on disable.
 */
using Tether;
using UnityEngine;
using System.Collections.Generic;
using System;
using Colors = ColorModel.Colors;
public class LevelItemControl : LevelItemBottomPivot {
    public static List<LevelItemControl> ActiveControlItems = new List<LevelItemControl>();
    private int updateTicks = 0;
	public int startFrame = 0;
	private bool paused = false;

    public override void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry)
    {
        // A null entry changes nothing, not even the base settings.
        if (entry == null) { return; }

        base.updateFromEntry(entry);
        if (entry.customParams == null) { return; }

		startFrame = Tether.Tools.getInt ("startFrame", entry.customParams, startFrame);
    }

	protected override void startInstance() {
		base.startInstance ();
		reset();
		// When no switch is assigned, the first child collectible of type Switch is used, so
		// hideSwitcher has a switch to consume.
		if (collectSwitch == null) {
			Collectible[] collectibles = gameObject.GetComponentsInChildren<Collectible>();
			for (int i = 0; i < collectibles.Length; i++) {
				if (collectibles[i].type == Collectible.Type.Switch) {
					collectSwitch = collectibles[i];
					break;
				}
			}
		}
	}

    protected override void enableInstance()
    {
        base.enableInstance();
        ActiveControlItems.Add(this);
    }

    protected override void disableInstance()
    {
        base.disableInstance();
        ActiveControlItems.Remove(this);
    }

    public static void respawnAll()
    {
        foreach (LevelItemControl item in ActiveControlItems)
        {
            item.reset();
        }
    }

    public override void reset()
    {
        base.reset();

        updateTicks = 0;
        speedControlUpdateAllowed = false;

		if (speedControls != null) {
			int count = speedControls.Count;
			if (startFrame == 0) {
				for (int i = 0; i < count; i++) {
					speedControls [i].reset ();
				}
			} else {
				// Frames are counted at 60 per second, so a startFrame of 30 advances each control
				// by 0.5 seconds after its reset.
				float time = ((float)startFrame) / 60f;
				for (int i = 0; i < count; i++) {
					speedControls [i].reset ();
					speedControls [i].advanceByTime (time);
				}
			}
		}
    }

	public override void pauseItem() {
		paused = true;
	}
	public override void unpauseItem() {
		paused = false;
	}

	public override void resetFromContinue() {
		reset();
	}

    /// <summary>
    /// Adds to each item's pending count rather than replacing it, so repeated calls accumulate.
    /// </summary>
    public static void setUpdateTicks(int ticks)
    {
        foreach (LevelItemControl item in ActiveControlItems)
        {
            item.updateTicks += ticks;
        }
    }

    public override void ManagedFixedUpdate()
    {
        // A paused item keeps its pending ticks for later.
        if (updateTicks > 0 && !paused)
        {
            updateTicks--;
            speedControlUpdateAllowed = true;
        }
        else
        {
            speedControlUpdateAllowed = false;
        }
        base.ManagedFixedUpdate();
    }

    public override void hideSwitcher()
    {
        base.hideSwitcher();
        if (collectSwitch != null)
        {
            collectSwitch.consumeItem();
        }
    }

}
