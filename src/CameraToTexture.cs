/*
 * After the camera renders, copies into renderTexture when one is assigned, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraToTexture : MonoBehaviour
{
    public RenderTexture renderTexture;

    private void OnPostRender()
    {
        if (renderTexture != null)
        {
            Graphics.Blit(null, renderTexture);
        }
    }
}
