/*
 * Lets a pickup change its type and sprite at runtime.
 */
using UnityEngine;
using Tether;
public class CollectiblePowerup : Collectible
{
	public void setPowerup(Collectible.Type newType, Sprite newSprite)
	{
		type = newType;
		if(sprite != null) sprite.sprite = newSprite;
	}
}
