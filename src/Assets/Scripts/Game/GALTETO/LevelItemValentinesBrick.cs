using Tether;

// A Valentines brick: the spawn points give the ball its colour while it stands.
public class LevelItemValentinesBrick : LevelItemBrick {
	public bool destroyed;

	public void brickDestroyed() {
		destroyed = true;
	}

	public override void reset() {
		base.reset();
		destroyed = false;
	}
}
