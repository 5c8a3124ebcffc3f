/*
 * Passes 2D collision and trigger entries on to the parent level item, but only while
 * overrideBallTriggers is set and a parent is assigned.
 */
using UnityEngine;

public class LevelItemCollider : MonoBehaviour {

    public bool overrideBallTriggers;
    public Tether.LevelItem parent;
    private Collider2D mCol;

    void Start()
    {
        mCol = GetComponent<Collider2D>();
    }

    public void OnCollisionEnter2D(Collision2D coll)
    {
        if (!overrideBallTriggers)
        {
            return;
        }
        if (parent != null)
        {
            parent.collisionEnter(coll, gameObject);
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (!overrideBallTriggers)
        {
            return;
        }
        if (parent != null)
        {
            // The collider cached in Start is passed rather than this GameObject, unlike the
            // collision path.
            parent.triggerEnter(other,mCol);
        }
        
    }
}
