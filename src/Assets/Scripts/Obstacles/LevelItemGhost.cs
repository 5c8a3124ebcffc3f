/*
 * A plain LevelItem that adds no behaviour of its own.
 */
using UnityEngine;

public class LevelItemGhost : Tether.LevelItem {

}
