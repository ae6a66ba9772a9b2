/*
 * Creates one ExpressionController row for each blend shape clip of the loaded VRM avatar. Each
 * row's key is set from the clip's name and preset before the row's Start labels it.
 */
using System.Collections.Generic;
using UnityEngine;
using VRM;

public class ExpressionPanel : MonoBehaviour {
    public GameObject controllerPrefab;
    public Transform container;

    private List<ExpressionController> controllers;

    void Start() {
        VRMBlendShapeProxy blendShapeProxy = LoadAvatar.avatarIk.GetComponent<VRMBlendShapeProxy>();
        foreach (BlendShapeClip bsClip in blendShapeProxy.BlendShapeAvatar.Clips) {
            GameObject controllerGameObject = Instantiate(controllerPrefab, container);
            ExpressionController controller = controllerGameObject.GetComponent<ExpressionController>();
            controller.bsKey = new BlendShapeKey(bsClip.BlendShapeName, bsClip.Preset);
        }
    }
 
    void Update() {
        
    }
}
