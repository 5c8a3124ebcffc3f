// Stand-in for the Unity engine's 3D Rigidbody, which the game's obstacles may carry: moving it places its object.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public void MovePosition(Vector3 p) => transform.position = p;
	}
}
