/*
 * Moves this transform, the eyes' look target, every frame according to the chosen control mode.
 * Changing the mode through the eyeControl property also shows or hides the point marker and saves
 * the config. Start loads the mode and point position from the saved config or writes the defaults
 * into it. It then moves this transform's parent under the avatar's head and, when the avatar has
 * both eye bones, places that parent one unit forward of the point between the eyes.
 */
using UnityEngine;

public class EyeManagement : MonoBehaviour
{
    public enum EyeControlType { None, Camera, Mouse, Point}
    public Camera controlCamera;

    public Transform point;

    private EyeControlType controlType; 

    public EyeControlType eyeControl
    {
        get { return controlType;  }
        // The point marker is active only in Point mode. Start sets the backing field directly, so
        // loading does not save the config or change the marker's visibility.
        set { controlType = value; point.gameObject.SetActive(controlType == EyeControlType.Point);

            ConfigSaver.instance.configuration.eyeControlType = controlType;
            ConfigSaver.instance.SaveConfig(); }
    }

    void Start()
    {
        controlType = EyeControlType.None;

        if (ConfigSaver.instance.ConfigExists)
        {
            controlType = ConfigSaver.instance.configuration.eyeControlType;
            point.position = ConfigSaver.instance.configuration.eyeTargetPosition; 
        }
        else
        {
            // First run: the defaults go into the configuration here, but nothing is saved until
            // the mode is set through eyeControl.
            ConfigSaver.instance.configuration.eyeControlType = controlType;
            ConfigSaver.instance.configuration.eyeTargetPosition = point.position; 
        }

        //We don't have scaling in this node, so ignore that
        transform.parent.parent = LoadAvatar.avatarIk.references.head;
        // LoadAvatar.avatarIk must already be set when this Start runs.
        Animator animator = LoadAvatar.avatarIk.GetComponent<Animator>();

        //Set the position to be right above the point between the eyes, when the avatar has them.
        if (animator.GetBoneTransform(HumanBodyBones.LeftEye) != null && animator.GetBoneTransform(HumanBodyBones.RightEye) != null)
            transform.parent.position = (animator.GetBoneTransform(HumanBodyBones.LeftEye).position + animator.GetBoneTransform(HumanBodyBones.RightEye).position) / 2
                                         + Vector3.forward;


    }

    // Update is called once per frame
    void Update()
    {
        switch (controlType)
        {
            case EyeControlType.None:
                // The target rests at its parent's origin, in front of the eyes.
                transform.localPosition = Vector3.zero;
                break;
            case EyeControlType.Camera:
                transform.position = controlCamera.transform.position;
                break;
            case EyeControlType.Mouse:
                // Maps the cursor from 0 to the screen width onto -3 to 3 local units. Example:
                // the screen centre gives 0 and the right edge gives 3. Being unclamped, a cursor
                // outside the window goes past ±3.
                float xPos = Mathf.LerpUnclamped(-3, 3, (Input.mousePosition.x / Screen.width));
                float yPos = Mathf.LerpUnclamped(-3, 3, (Input.mousePosition.y / Screen.height));

                
                transform.localPosition = new Vector3(xPos, yPos, 0);
                break;
            case EyeControlType.Point:
                // Follows the point marker in world space.
                transform.position = point.position;
                break;
        }
    }
}
