using UnityEngine;
using Tether;
/// <summary>
/// Takes all of its behavior from GameModeControllerLiteBrite and adds nothing.
/// </summary>
public class GameModeControllerHoliday : GameModeControllerLiteBrite {
    public GameModeControllerHoliday() {
    }
}
