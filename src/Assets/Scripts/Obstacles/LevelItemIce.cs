/*
 * A left-pivot item that adds only a platformHeight value.
 */
using UnityEngine;
using Colors = ColorModel.Colors;
using Directions = Tether._Direction;

public class LevelItemIce : LevelItemLeftPivot
{
    public float platformHeight;
}
