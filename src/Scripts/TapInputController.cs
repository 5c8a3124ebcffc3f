/*
 * Reports taps to a game delegate by comparing the touch count with the count from the previous
 * fixed update. A rise starts a tap at the newest touch, and a drop to zero releases it. With
 * tapAnywhere the delegate gets only the screen position; otherwise a 2D collider must lie under
 * the touch, and the delegate gets that object with world and screen positions. Presses on UI,
 * misses and delegate refusals set tapDisabled, which ignores input until every finger lifts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Tether;

public class TapInputController : InputControllerBase, IManagedFixedUpdate {

	public bool tapAnywhere = true;
	public float raycastSize = 0.1f;
	public float raycastDistLimit = 100;

	private GameObject focusObject;
	private ITapGameController gameDelegate;

	private bool tapActive;
	private bool tapDisabled;
	/// <summary>
	/// Touch count from the previous pass, so a held touch is not counted as a new tap again.
	/// </summary>
	private int tapCount;
	private Vector3 tapPos2D;
	private Vector3 tapStartPos2D;
	private Vector3 tapPos;
	private Vector3 tapStartPos;
	
	public void setDelegate(ITapGameController del)
	{
		gameDelegate = del;
	}
	
	void Start() {
		init();
	}

	void OnEnable() {
		ManagedUpdateController.registerFixedUpdate(this);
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
		bool useTouch = true;
		int touchCount = Input.touchCount;

		if (gameDelegate.isTapInputActive()) {
			if (tapDisabled) {
				if (touchCount == 0) {
					tapDisabled = false;
				}
			}
			else if (tapCount < touchCount) {
				// new tap
				if (useTouch) {
					// The newest touch has the last index, so a finger added while another is held
					// starts its own tap.
					startTap(Input.GetTouch(Input.touchCount-1).position); // multitap support
				}
				else {
					startTap(Input.mousePosition);
				}
			}
			else if (touchCount == 0) {
				// release
				releaseTap();
			}
		}
		else {
			// While tap input is paused, a held touch stays disabled if the delegate forbids
			// resuming mid-touch.
			if (touchCount > 0) {
				tapDisabled = !gameDelegate.allowInputResume();
			}
			else if (tapDisabled) {
				tapDisabled = false;				
			}
			releaseTap();
		}
		
		// update the count for next pass
		tapCount = touchCount;
	}
	
	private void startTap(Vector2 inputPos) {
		
		// check if we're over a UI target
		if (checkGameObjectPointer(inputPos)) {
			tapActive = false;
			focusObject = null;
			tapDisabled = true;
			return;
		}
		
		tapActive = true;
		
		if (tapAnywhere) {
			if (gameDelegate.tapStart(inputPos)) {
				// A tap counts toward the tap statistic only when the delegate accepts it.
				AchieveStats.Instance.increment(AchieveStatsKey.Tap, 1);
			}
			else {
				tapActive = false;
				tapDisabled = true;
			}
		}
		else {
			Vector3 worldPos = convertToWorld(inputPos);

			int layer = LayerModel.All;

			Collider2D colliderHit = Physics2D.OverlapCircle(worldPos, raycastSize, layer);
			// With tapAnywhere off, a tap that hits no collider is rejected and disables input
			// until release.
			if (colliderHit != null) {
				// ray hit something on selected layer
				
				focusObject = colliderHit.gameObject;
				tapActive = true;
				
				tapStartPos2D = inputPos;
				tapPos2D = tapStartPos2D;
				
				tapStartPos = convertToWorld(inputPos);
				tapPos = tapStartPos;

				if (gameDelegate.tapStart(focusObject, tapPos, tapPos2D)) {
					AchieveStats.Instance.increment(AchieveStatsKey.Tap, 1);
					DeviceMonitor.highFPS();
				}
				else {
					tapActive = false;
					focusObject = null;
					tapDisabled = true;
				}
			}
			else {
				tapActive = false;
				focusObject = null;
				tapDisabled = true;
			}
		}
	}
	
	private void releaseTap(bool forced = false) {
		if (tapActive) {
			tapActive = false;
		}
	}
	
	/// <summary>
	/// Projects onto a camera-facing plane through the focus object or this transform. If the ray
	/// misses the plane, it uses the point at the camera-to-transform distance along the ray.
	/// </summary>
	private Vector3 convertToWorld(Vector2 inputPos)
	{
		Vector3 worldPos = Vector3.zero;
		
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
			worldPos = ray.GetPoint((this.transform.position - mainCam.transform.position).magnitude);
		}
		return worldPos;
	}
}
