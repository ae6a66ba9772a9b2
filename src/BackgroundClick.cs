/*
 * Forwards pointer presses and scroll input on the background to the scene's CameraControl,
 * passing the mouse button as an integer and only the vertical scroll delta.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BackgroundClick : MonoBehaviour, IPointerDownHandler, IScrollHandler {
    CameraControl cameraControl;

    void Start () {
        cameraControl = FindObjectOfType<CameraControl>();
    }

    public void OnPointerDown(PointerEventData eventData) {
        cameraControl.StartControl((int)eventData.button);
    }

    public void OnScroll(PointerEventData eventData) {
        cameraControl.Scroll(eventData.scrollDelta.y);
    }

    void Update () {
        
    }
}
