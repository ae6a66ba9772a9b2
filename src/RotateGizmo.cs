using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Draggable gizmo for adjusting humanoid bones.
/// </summary>
public class RotateGizmo : MonoBehaviour, IPointerDownHandler
{
	// The bone & rotation axis the gizmo controls
	public HumanBodyBones bodyBone;
	/// <summary>
	/// Selects which muscle of the bone this gizmo drives, via HumanTrait.MuscleFromBone.
	/// </summary>
	public int dof; // Range: 0..2
	bool pointerDown;
	Vector2 directionVector;
	Vector2 lastMousePosition;

	int muscle;

	// Auxiliary components
	HandPoseManager poseManager;
	GestureEdit gestureEdit;

	bool rotationSet = false;
	Transform boneTransform;
	Slider slider;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			pointerDown = true;
			directionVector = transform.up;
			lastMousePosition = eventData.position;
		}
	}

	// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time
	void Start()
	{
		muscle = HumanTrait.MuscleFromBone((int)bodyBone, dof);
		poseManager = FindObjectOfType<HandPoseManager>();
		boneTransform = poseManager.GetBone(bodyBone);
		
		gestureEdit = FindObjectOfType<GestureEdit>();

		rotationSet = false;
		slider = GetComponentInChildren<Slider>();
	}

	// Update is called every frame, if the Behaviour is enabled
	void Update()
	{
		if (pointerDown)
		{
			if (!Input.GetMouseButton(0))
			{
				pointerDown = false;
			}
			else
			{
				Vector2 currentMousePosition = Input.mousePosition;
				Vector2 delta = currentMousePosition - lastMousePosition;
				float dot = Vector2.Dot(delta, directionVector);
				// Drag is projected on the gizmo's up axis at press time; 30 pixels along it
				// change the muscle by 1.
				float mod = dot / 30f;

				// Subtracting 55 converts the full muscle index into GestureEdit's hand-muscle
				// index, so only hand bones give valid indices.
				gestureEdit.SetGestureMuscle(muscle - 55, gestureEdit.GetGestureMuscle(muscle - 55) + mod);
				lastMousePosition = currentMousePosition;
			}
		}
	}

	public void SetValueHor(float value)
	{
		gestureEdit.SetGestureMuscle(muscle - 55, value);
	}
}
