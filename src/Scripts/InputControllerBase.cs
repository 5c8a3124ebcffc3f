/*
 * Shared base for the input controllers that reports whether a screen point lies over UI of the
 * current EventSystem. It reuses one PointerEventData and one result list, both allocated by init.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Tether;

public class InputControllerBase : MonoBehaviour {
	
	public Camera mainCam;
	private PointerEventData pointerEventData;
	private List<RaycastResult> raycastResults;
	
	protected virtual void init()
	{
		if (pointerEventData == null) {
			pointerEventData = new PointerEventData(EventSystem.current);
		}
		if (raycastResults == null) {
			raycastResults = new List<RaycastResult>();
		}
	}

	protected bool checkGameObjectPointer(Vector2 checkPos)
	{
		// Checks the mouse pointer and the first touch first, then raycasts every event-system
		// raycaster at the given point, which needs init to have run.
		if (EventSystem.current.IsPointerOverGameObject() || (Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))) {
			return true;
		}
		
		pointerEventData.position = checkPos;
		
		raycastResults.Clear();
		
		EventSystem.current.RaycastAll(pointerEventData, raycastResults);
		
		if (raycastResults.Count > 0) {
			return true;
		}
		
		return false;
	}
}
