using Tether;

// An item of a launch level: tilted by the launch layout as it places it.
public class LevelItemLaunch : LevelItem {
}
