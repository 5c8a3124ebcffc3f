/// <summary>
/// Level layout of escape levels: items stacked upward, each straight on the last.
/// </summary>
public class LevelLayoutDelegateEscape : LevelLayoutDelegateStackVertNoGap {
}
