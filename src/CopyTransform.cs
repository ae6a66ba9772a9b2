/*
 * Shows a transparent copy of a tracked SteamVR device model that follows the original's local
 * pose each frame. When a render model under original loads, the old copy is destroyed and a new
 * instance is made with every material replaced by transparentMaterial. The material's _Alpha
 * rises with how far sizeManager.Length is from 1.
 */
using UnityEngine;
using Valve.VR;

public class CopyTransform : MonoBehaviour
{
    public Transform original;
    private GameObject model;
    public Material transparentMaterial;
    public SizeManager sizeManager;
    public float previousLength;
    private void Start()
    {
        SteamVR_Events.RenderModelLoaded.AddListener(UpdateModel);
        SteamVR_RenderModel renderModel = original.GetComponentInChildren<SteamVR_RenderModel>();
        if (renderModel.renderModelName != null)
        {
            UpdateModel(renderModel, true);
        }
    }

    private void OnDestroy()
    {
        SteamVR_Events.RenderModelLoaded.RemoveListener(UpdateModel);
    }

    private void Update()
    {
        // Subtracting the parent's local position offsets the copy by where its own parent sits.
        transform.localPosition = original.localPosition - transform.parent.localPosition;
        transform.localRotation = original.localRotation;

        if(sizeManager.Length != previousLength)
        {
            // Alpha is the distance from length 1 divided by 10, clamped to 0 to 1; for example,
            // length 4 gives 0.3.
            transparentMaterial.SetFloat("_Alpha", Mathf.Clamp01(Mathf.Abs(sizeManager.Length - 1) / 10));
            previousLength = sizeManager.Length;
        }
    }

    private void UpdateModel(SteamVR_RenderModel renderModel, bool success)
    {
        // Ignores models loaded for other devices.
        if (renderModel.transform.parent != original) return;

        if (model != null)
            Destroy(model);

        // On failure the old copy is still removed, leaving none.
        if (!success) return;

        if (renderModel != null)
        {
            model = Instantiate(renderModel.gameObject);
            model.transform.parent = transform;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            model.transform.localScale = Vector3.one;

            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>())
            {
                Material[] materials = renderer.materials;
                for (int i = 0; i < materials.Length; i++)
                    materials[i] = transparentMaterial;
                renderer.materials = materials;
            }
        }
    }
}
