using UnityEngine;

// An obstacle moved by physics, that balls knock about (and that may collect items).
public class PhysicalObstacle : MonoBehaviour {
}
