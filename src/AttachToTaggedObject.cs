//	MonoBehaviour to attach transform to a target object that is initally tagged.

using UnityEngine;

public class AttachToTaggedObject : MonoBehaviour
{
	public string targetTag = string.Empty;
	public bool keepStartPosition;

	/// <summary>
	/// Runs once. If no object has the tag, this stays where it is. keepStartPosition keeps the
	/// world pose when true.
	/// </summary>
	void Start () 
	{
		//	When this object is first activated,			
		//	look for an object tagged the way we've been told to look
		GameObject target = GameObject.FindGameObjectWithTag(targetTag);

		//	If we found one...
		if (target != null)
		{
			//	...attach to it.
			this.transform.SetParent(target.transform, keepStartPosition);
		}
	}
}
