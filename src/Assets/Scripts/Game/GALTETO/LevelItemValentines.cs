using Tether;

// An item of a Valentines level (a ball's spawn point and its frame).
public class LevelItemValentines : LevelItem {
}
