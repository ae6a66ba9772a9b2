/*
 * Builds one BlendshapeController row for each blend shape of each skinned mesh under the
 * calibrated avatar's VRIK root, and can zero them all. Rows are appended renderer by renderer in
 * shape index order, so each renderer's rows sit together in the list.
 * ExpressionEdit.BuildExpression depends on that grouping.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlendshapePanel : MonoBehaviour {
    public GameObject controllerPrefab;
    public Transform container;

    List<BlendshapeController> controllers = new List<BlendshapeController>();

    public List<BlendshapeController> GetAllControllers() {
        return controllers;
    }

    void Start() {
        GameObject gameController = GameObject.FindGameObjectWithTag("GameController");
        // The avatar comes from the Calibrator on the object tagged GameController.
        RootMotion.FinalIK.VRIK ik = gameController.GetComponent<Calibrator>().ik;
        // With no avatar the list stays empty.
        if (ik != null) {
            controllers = new List<BlendshapeController>();
            var skinnedMeshRenderers = ik.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer meshRenderer in skinnedMeshRenderers) {
                Mesh mesh = meshRenderer.sharedMesh;
                for (int i = 0; i < mesh.blendShapeCount; i++) {
                    GameObject controllerGameObject = Instantiate(controllerPrefab, container);
                    BlendshapeController controller = controllerGameObject.GetComponent<BlendshapeController>();
                    controller.meshRenderer = meshRenderer;
                    // The index is set before the row's Start runs, so the row can label itself
                    // from it.
                    controller.shapeIndex = i;
                    controllers.Add(controller);
                }
            }
        }
    }

    public void ResetSliders() {
        foreach (BlendshapeController controller in controllers) {
            // Writes 0 to both the slider and the mesh weight.
            controller.SetSliderToValue(0);
        }
    }
}
