using UnityEngine;
using Tether;

// The start of a BlackWhite level: its art takes the colour that stands out from the background,
// and it says whether the first obstacle's switcher is hidden.
public class LevelItemStartBlackWhite : LevelItemStart
{
    public bool hideFirstSwitcher = true;
    public SpriteRenderer[] sprites = new SpriteRenderer[0];

    public void setColor(Color c)
    {
        foreach (SpriteRenderer sprite in sprites)
        {
            sprite.color = c;
        }
    }
}
