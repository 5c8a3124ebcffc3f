/*
 * Adds nothing of its own; every behaviour comes from GameModeControllerBrick.
 */
using UnityEngine;
using Tether;

public class GameModeControllerBrick2 : GameModeControllerBrick
{
 
}
