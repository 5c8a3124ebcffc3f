/*
 * Turns touch or left-mouse input, polled on each managed fixed update, into drag start, update
 * and stop calls on a game delegate. startDrag rejects presses over UI, takes any 2D collider
 * under the pointer as the focus object and asks the delegate to accept. Any refusal sets
 * dragDisabled, which blocks new drags until all input is released. Pointer positions are
 * projected onto a camera-facing plane through the focus object or this transform, and the
 * delegate gets both world and screen positions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Tether;

public class DragDropInputController : InputControllerBase, IManagedFixedUpdate {
	
	private GameObject focusObject;
	private IDragDropGameController gameDelegate;
	public bool focusObjectRequired = false;
	public bool dragRequiresMovement = false;
	public float raycastSize = 0.1f;
	public float raycastDistLimit = 100;
	public float dragTimeForTap = 0.2f;
	
	private bool dragActive;
	private bool dragDisabled;
	private Vector3 dragPos2D;
	private Vector3 dragStartPos2D;
	private Vector3 dragPos;
	private Vector3 dragStartPos;
	
	public void setDelegate(IDragDropGameController del)
	{
		gameDelegate = del;
	}

	void OnEnable() {
		ManagedUpdateController.registerFixedUpdate(this);
		// init runs on every enable, but the base class allocates its UI raycast objects only
		// once.
		init();
	}
	
	void OnDisable() {
		ManagedUpdateController.unregisterFixedUpdate(this);
	}

	public void ManagedFixedUpdate()
	{
		if(gameDelegate != null) {
			updateInput();
		}
	}
	
	private void updateInput()
	{
		if (gameDelegate.isDragInputActive()) {
			if (!dragDisabled) {
				if (dragActive) {
					DeviceMonitor.highFPS();
					// The first touch takes priority over the mouse, and when neither is held the
					// drag ends.
					if (Input.touchCount > 0) {
						updateDrag(Input.GetTouch(0).position);
					}
					else if (Input.GetMouseButton(0)) {
						updateDrag(Input.mousePosition);
					}
					else {
						stopDrag();
					}
				}
				else {
					if (Input.touchCount > 0) {
						Vector2 touchPos = Input.GetTouch(0).position;
						startDrag(touchPos);
					}
					else if (Input.GetMouseButton(0)) {
						startDrag(Input.mousePosition);
					}
				}
			}
			else {
				// if we disabled this drag due to a bad start, ensure we wait for end of input before trying again
				if (Input.touchCount <= 0 && !Input.GetMouseButton(0)) {
					dragDisabled = false;
				}
			}
		}
		else {
			// While drag input is paused, a held press stays disabled if the delegate forbids
			// resuming mid-press, and any active drag is stopped.
			if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
				dragDisabled = !gameDelegate.allowInputResume();
			}
			else if (dragDisabled) {
				dragDisabled = false;
			}
			stopDrag();
		}
	}
	
	private void startDrag(Vector2 inputPos) {
		
		// check if we're over a UI target
		if (checkGameObjectPointer(inputPos)) {
			dragActive = false;
			focusObject = null;
			dragDisabled = true;
			return;
		}
		
		if (!dragActive) {
		
			Vector3 worldPos = convertToWorld(inputPos);
			
			int layer = LayerModel.All;
			
			Collider2D colliderHit = Physics2D.OverlapCircle(worldPos, raycastSize, layer);
			
			if(colliderHit != null) {
				// ray hit something on selected layer
				dragActive = true;
				focusObject = colliderHit.gameObject;
			}
			else if (!focusObjectRequired) {
				dragActive = true;
				focusObject = null;
			}
			else {
				dragActive = false;
			}
			
			dragStartPos2D = inputPos;
			dragPos2D = dragStartPos2D;
			
			dragStartPos = convertToWorld(inputPos);
			dragPos = dragStartPos;
			
			// The delegate can refuse the drag, and a refusal disables input until release, the
			// same as a press on UI.
			if (dragActive && gameDelegate.startDrag(focusObject, dragPos, dragPos2D)) {
				DeviceMonitor.highFPS();
			}
			else {
				dragActive = false;
				focusObject = null;
				dragDisabled = true;
			}
		}
	}
	
	private void stopDrag(bool forced = false) {
		if (dragActive) {
			dragActive = false;
			// The controller's state is reset before the delegate is called, yet the delegate
			// still receives the object that was dragged.
			GameObject tempFocusObject = focusObject;
			focusObject = null;
			gameDelegate.stopDrag(tempFocusObject, dragPos, dragPos2D);
		}
	}

	private Vector3 convertToWorld(Vector2 inputPos)
	{
		// Falls back to Camera.main when no camera has been assigned.
		if (mainCam == null) {
			mainCam = Camera.main;
		}

		Vector3 worldPos;
		// Convert TouchPosition to WorldSpace
		Ray ray = mainCam.ScreenPointToRay(inputPos);
		Plane objPlane;
		if (focusObject != null) {
			objPlane = new Plane(Vector3.back, focusObject.transform.position);
		}
		else {
			objPlane = new Plane(Vector3.back, this.transform.position);
		}
		float dist = 0.0f;
		if (objPlane.Raycast(ray, out dist)) {
			worldPos = ray.GetPoint(dist);
		}
		else {
			// Used when the ray misses the plane, for example when it runs parallel to it: the
			// point along the ray at the camera-to-this-transform distance.
			worldPos = ray.GetPoint((this.transform.position - mainCam.transform.position).magnitude);
		}
		return worldPos;
	}

	private void updateDrag(Vector2 inputPos) {
		
		Vector3 worldPos = convertToWorld(inputPos);
		Vector3 delta = worldPos - dragPos;
		
		dragPos = worldPos;
		dragPos2D = inputPos;
		
		// With dragRequiresMovement set, updates that moved no more than Mathf.Epsilon in squared
		// world distance are not sent to the delegate, though the stored positions still change.
		if (!dragRequiresMovement || delta.sqrMagnitude > Mathf.Epsilon) {
			if (!gameDelegate.updateDrag(focusObject, dragPos, dragPos2D)) {
				// A false return cancels the drag without calling the delegate's stopDrag.
				dragActive = false;
				focusObject = null;
				dragDisabled = true;
			}
		}
	}
}
