using System;
using UnityEngine;

/// <summary>
/// Displays resized debug avatar.
/// </summary>
public class ScaledArea : MonoBehaviour
{
	// Prefab for avatar instance
	public GameObject prefab;

	// Transparent material
	public Material transparentMaterial;

	// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time
	void Start()
	{
		// Initial objects come first, then objects; each gets one scaled copy in that order.
		GameObject[] trackedObjects = new GameObject[TrackedManager.instance.initialObjects.Length + TrackedManager.instance.objects.Length];
		Array.Copy(TrackedManager.instance.initialObjects, trackedObjects, TrackedManager.instance.initialObjects.Length);
		Array.Copy(TrackedManager.instance.objects, 0, trackedObjects, TrackedManager.instance.initialObjects.Length, TrackedManager.instance.objects.Length);
		SizeManager sizeManager = GetComponentInParent<SizeManager>();
		for (int i = 0; i < trackedObjects.Length; i++)
		{
			GameObject go = Instantiate(prefab, transform);
			go.name = "Copy " + trackedObjects[i].name;
			CopyTransform copy = go.GetComponent<CopyTransform>();
			copy.original = trackedObjects[i].transform;
			// Each copy gets its own material instance so changes to one copy's material do not
			// affect the others.
			copy.transparentMaterial = Instantiate(transparentMaterial);
			copy.sizeManager = sizeManager;
			TrackedPoint point = trackedObjects[i].GetComponent<TrackedPoint>();
			point.scaledObject = go;
			// Copies of points not connected yet start hidden.
			if(!point.IsConnected()) {
				go.SetActive(false);
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		transform.position = LoadAvatar.avatarIk.references.head.position;
	}
}
