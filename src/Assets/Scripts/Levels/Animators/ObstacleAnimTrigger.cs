/*
 * Serializable entry pairing an obstacle animator and an Animator with two state names and an
 * offset.
 */
using UnityEngine;

[System.Serializable]
public class TriggerTableEntry {
	public ObstacleAnimBase obstacle;
	public Animator animator;
	public string idleState;
	public string triggerState;
	public float offset;
}
