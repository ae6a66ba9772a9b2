/*
 * Spawns RotateGizmo handles on the left hand's finger bones from the handBones table, setting
 * each gizmo's bone and, for the thumb, its dof.
 */
using UnityEngine;

public class HandGizmoContainer : MonoBehaviour {

    public GameObject horGizmo, verGizmo;

    // Finger, Proximal/Intermediate/Distal
    HumanBodyBones[ , ] handBones = {
        { HumanBodyBones.LeftThumbProximal,    HumanBodyBones.LeftThumbIntermediate,    HumanBodyBones.LeftThumbDistal},
        { HumanBodyBones.LeftIndexProximal,    HumanBodyBones.LeftIndexIntermediate,    HumanBodyBones.LeftIndexDistal},
        { HumanBodyBones.LeftMiddleProximal,   HumanBodyBones.LeftMiddleIntermediate,   HumanBodyBones.LeftMiddleDistal},
        { HumanBodyBones.LeftRingProximal,     HumanBodyBones.LeftRingIntermediate,     HumanBodyBones.LeftRingDistal},
        { HumanBodyBones.LeftLittleProximal,   HumanBodyBones.LeftLittleIntermediate,   HumanBodyBones.LeftLittleDistal}
    };

    /// <summary>
    /// Creates 20 gizmos in this order: four for the thumb, then four for each of the other four
    /// fingers.
    /// </summary>
    void Start() {
        // Thumb
        RotateGizmo wrist = Instantiate(verGizmo, transform).GetComponent<RotateGizmo>();
        // The thumb gets one vertical gizmo on its proximal bone with dof 1, then one horizontal
        // gizmo with dof 2 on each of its three joints.
        wrist.bodyBone = handBones [0, 0];
        wrist.dof = 1;
        for (int i = 0; i < handBones.GetLength(1); i++) {
            RotateGizmo spread = Instantiate(horGizmo, transform).GetComponent<RotateGizmo>();
            spread.bodyBone = handBones[0, i];
            spread.dof = 2;
        }
        // Index to little finger: a horizontal gizmo on the proximal bone, then a vertical gizmo
        // on each joint. All keep the prefab's dof.
        for (int i = 1; i < handBones.GetLength(0); i++) {
            RotateGizmo spread = Instantiate(horGizmo, transform).GetComponent<RotateGizmo>();
            spread.bodyBone = handBones[i, 0];
            for (int j = 0; j < handBones.GetLength(1); j++) {
                RotateGizmo gizmo = Instantiate(verGizmo, transform).GetComponent<RotateGizmo>();
                gizmo.bodyBone = handBones[i, j];
            }
        }
    }

    void Update() {
        
    }
}
