using UnityEngine;

/// <summary>
/// Controls where mouse-controlled objects are. Used by TrackingCalibration.
/// </summary>
public class MouseFollow : MonoBehaviour
{
	public Camera mouseCamera;
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		// Maps the cursor across the screen to -1.5..1.5; unclamped, so a cursor outside the
		// window goes beyond that range.
		float x = Mathf.LerpUnclamped(-1.5f, 1.5f, Input.mousePosition.x / Screen.width);
		float y = Mathf.LerpUnclamped(-1.5f, 1.5f, Input.mousePosition.y / Screen.height);
		
		transform.localPosition = new Vector3(x, y, 0);
	}
}
