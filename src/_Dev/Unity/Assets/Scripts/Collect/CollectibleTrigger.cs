/*
 * Forwards trigger contacts on a child collider to its owning Collectible along with this
 * collider; Collectible.setupTriggers assigns parent.
 */
using UnityEngine;

namespace Tether
{
    public class CollectibleTrigger : MonoBehaviour
    {
        public Collectible parent;
        Collider2D mCol;

        void Start()
        {
            mCol = GetComponent<Collider2D>();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if(parent != null)
            {
                parent.triggerEntered(other, mCol);
            }
        }
    }
}
