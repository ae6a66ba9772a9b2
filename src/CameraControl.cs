/*
 * Moves the camera with the mouse while the button given to StartControl is held: left rotates in
 * place, right pans, middle orbits the avatar's pelvis, and left and right together move forward
 * or back. The cursor stays hidden and locked until that starting button is released. Scroll zooms
 * by changing the field of view.
 */
using UnityEngine;

public class CameraControl : MonoBehaviour
{
    private int currentButton;
    private Camera cam;

    public void StartControl(int button)
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        currentButton = button;
    }

    private void Start()
    {
        // -1 means no control is active.
        currentButton = -1;
        cam = GetComponent<Camera>();
    }

    private void Update()
    {
        if (currentButton != -1)
        {
            if (Input.GetMouseButtonUp(currentButton))
            {
                currentButton = -1;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            else if ((currentButton == 0 && Input.GetMouseButton(1)) || (currentButton == 1 && Input.GetMouseButton(0)))
            {
                transform.position += transform.forward * Input.GetAxis("Mouse Y") * 0.1f;
            }
            else
            {
                switch (currentButton)
                {
                    case 0:
                        Vector3 offsetY = transform.rotation.eulerAngles + new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")) * 2;
                        // Euler angles come back in 0 to 360, so pitch above 180 is made negative
                        // before clamping to ±90; for example 350 becomes -10.
                        if (offsetY.x > 180) offsetY.x -= 360;
                        offsetY.x = Mathf.Clamp(offsetY.x, -90, 90);
                        transform.rotation = Quaternion.Euler(offsetY);
                        break;
                    case 1:
                        Vector3 offsetX = transform.rotation * new Vector3(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                        transform.position += offsetX * 0.1f;
                        break;
                    case 2:
                        Vector3 offsetXY = new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X")) * 2;
                        transform.RotateAround(LoadAvatar.avatarIk.references.pelvis.position, transform.TransformDirection(offsetXY), offsetXY.magnitude);
                        // Drops the roll left by the orbit so the horizon stays level.
                        transform.rotation = Quaternion.Euler(Vector3.Scale(transform.rotation.eulerAngles, new Vector3(1, 1, 0)));
                        break;
                }
            }
        }
    }

    public void Scroll(float scrollDelta)
    {
        // Each scroll unit changes the angle by 1.5 degrees, kept between 1 and 180.
        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - scrollDelta * 1.5f, 1, 180);
    }
}
