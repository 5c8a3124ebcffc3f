// One game of Color Switch.
public class GameSessionColorSwitch : GameSession {
}
