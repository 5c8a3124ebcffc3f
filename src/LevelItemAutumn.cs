/*
 * Reuses LevelItemLeftPivot behaviour unchanged under its own type.
 */
using UnityEngine;
using Tether;

public class LevelItemAutumn : LevelItemLeftPivot
{

}
