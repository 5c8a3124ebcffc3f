/*
 * Steps colour presets across ColorObstacle targets and starburst effects as the animation time
 * advances. getCurrentIndex turns the base animator's time into an index into colors. applyUpdate
 * pushes colours only when that index changes, shifting each target by its own offset. With
 * targetChildren set, init first appends direct children's obstacles and starbursts that aren't
 * listed yet.
 */
using System.Collections.Generic;
using UnityEngine;
using Tether;
using System.Linq;

/// <summary>
/// The offset shifts this obstacle's place in the colour list: with 3 colours, index 2 and offset
/// 2, it shows colors[(2 + 2) % 3], which is colors[1].
/// </summary>
[System.Serializable]
public class ColorCycleTarget {
	public Tether.ColorObstacle obstacle;
	public int offset;
}

[System.Serializable]
public class StarburstFxTarget {
	public ObstacleAnimStarburst starburst;
	public int offset;
}

public class ObstacleAnimColorCycle : ObstacleAnimBase {

	[Header("Color Cycle")]
	public ColorCycleTarget[] targets;
	public StarburstFxTarget[] starburstTargets;
	public ColorModel.Preset[] colors;
    [Tooltip("If enabled, adds ColorObstacles and Starbursts on direct children to the target lists")]
    public bool targetChildren;

	/// <summary>
	/// -1 matches no real index, so the first applyUpdate always applies colours.
	/// </summary>
	private int activeColor = -1;

	public override string typeName() {
		return "colorCycle";
	}

	protected override void init() {
		base.init();
		if( targetChildren ) {
			extendObstacleTargetList();
			extendStarburstTargetList();
		}
	}

	private void extendStarburstTargetList() {
		// Listed entries come first, and direct children whose starburst isn't already listed are
		// appended with offset 0; grandchildren are not searched.
		var list = new List<StarburstFxTarget>();
		foreach( var t in starburstTargets ) { list.Add(t); }
		for( int i = 0, l = transform.childCount; i < l; i++ ) {
			Transform child = transform.GetChild(i);
			ObstacleAnimStarburst oas = child.GetComponent<ObstacleAnimStarburst>();
			if( oas != null ) {
				bool exists = starburstTargets.Any(x => x.starburst == oas);
				if( !exists ) {
					StarburstFxTarget newTarget = new StarburstFxTarget();
					newTarget.offset = 0;
					newTarget.starburst = oas;
					list.Add(newTarget);
				}
			}
		}
		starburstTargets = list.ToArray();
	}

    private void extendObstacleTargetList() {
    	var list = new List<ColorCycleTarget>();
    	foreach( var t in targets ) { list.Add(t); }
    	for( int i = 0, l = transform.childCount; i < l; i++ ) {
    		Transform child = transform.GetChild(i);
    		Tether.ColorObstacle co = child.GetComponent<Tether.ColorObstacle>();
    		if( co != null ) {
    			bool exists = targets.Any(x => x.obstacle == co);
    			if( !exists ) {
    				ColorCycleTarget newTarget = new ColorCycleTarget();
    				newTarget.offset = 0;
    				newTarget.obstacle = co;
    				list.Add(newTarget);
    			}
    		}
    	}
    	targets = list.ToArray();
    }

	protected override void applyUpdate() {
		int colorIndex = getCurrentIndex();
		if( activeColor != colorIndex ) {
			activeColor = colorIndex;
			foreach( var target in targets ) {
				int offsetIndex = (colorIndex + target.offset) % colors.Length;
				var newColor = colors[offsetIndex];
				// The Kill preset deactivates the obstacle instead of colouring it, and a later
				// colour other than Kill reactivates it.
				if( newColor == ColorModel.Preset.Kill ) {
					target.obstacle.gameObject.Deactivate();
				}
				else {
					target.obstacle.gameObject.Activate();
					target.obstacle.colorType = colors[offsetIndex];
					target.obstacle.updateColor();
				}
			}
			foreach( var target in starburstTargets ) {
				if( target.starburst != null ) {
					int offsetIndex = (colorIndex + target.offset) % colors.Length;
					target.starburst.setBurstFxColor(colors[offsetIndex]);
				}
			}
		}
	}

	private int getCurrentIndex() {
		float localTime = curLocalTime + cycleTimeOffset; // track time
		float mAdjustedTime = adjustedTime( localTime, true ); // ease/loop time
		float pct;
		if( animReflected ) {
			// In reflected mode, odd whole periods run time backwards, so the cycle plays forward
			// and then back.
			int floor = Mathf.FloorToInt( localTime / 1f );
			if( ( floor & 1 ) == 1 ) {
				pct = Tether.Anim.getPct( 1.0f - mAdjustedTime, 1f, animMode, animationCurve );
			}
			else {
				pct = Tether.Anim.getPct( mAdjustedTime, 1f, animMode, animationCurve );
			}
		}
		else {
			pct = Tether.Anim.getPct( mAdjustedTime, 1f, animMode, animationCurve );
		}
		// Clamping below 1 keeps the index in range: with 4 colours, a pct of 1 becomes 0.9999,
		// and the floor of 3.9996 is 3.
		pct = Mathf.Clamp( pct, 0f, 0.9999f );
		return Mathf.FloorToInt( colors.Length * pct );
	}

}
