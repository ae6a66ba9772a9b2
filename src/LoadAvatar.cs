/*
 * On Awake, loads the avatar from a static path, falling back to a DebugTools object in the scene
 * when no path is set. A .vrm file goes through the VRM importer, and any other extension is
 * opened as an AssetBundle. Both loaders add a VRIK through AddIK. That stores it in the static
 * avatarIk, which other components read to reach the avatar. Each loader then points eye tracking
 * at EyeManagement, adds TwistRelaxers, and connects ExpressionLipSync to a VRMBlendShapeProxy.
 * Each returns true on failure. Awake then loads the Startup scene; otherwise it lets skinned
 * meshes update while off screen.
 */
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VRM;

public class LoadAvatar : MonoBehaviour
{
    /** Path to the avatarbundle */
    public static string avatarFilePath;
    /** The IK of the avatar */
    public static VRIK avatarIk;
    /** Whether the avatar is VRM */
    public static bool isVRM;

    private void Awake()
    {
        bool quit = true;
        // When nothing has set the static path, a DebugTools object in the scene can supply one.
        if (avatarFilePath == null)
        {
            DebugTools debug = FindObjectOfType<DebugTools>();
            if (debug != null)
                avatarFilePath = debug.avatarPath;
        }

        var extension = Path.GetExtension(avatarFilePath);

        // Path.GetExtension returns null for a null path, which skips both loaders; a file without
        // an extension gives an empty string and goes to LoadBundle.
        if (extension != null && extension.ToLower() == ".vrm")
        { quit = LoadVRM(); }
        else if (extension != null)
        { quit = LoadBundle(); }
        // Without a path, or on any loading failure, the app goes back to the Startup scene.
        if(quit)
        {
            SceneManager.LoadScene("Startup");
            // Returning here skips the mesh setup, which would need an avatarIk that failed to
            // load.
            return;
        }

        // Enables shape morphing when the model is off screen
        SkinnedMeshRenderer[] meshes = avatarIk.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var mesh in meshes)
        {
            mesh.updateWhenOffscreen = true;
        }

    }

    /// <summary>
    /// Adds IK to the model
    /// </summary>
    /// <param name="avatarInstance"></param>
    private void AddIK(GameObject avatarInstance)
    {
        // AutoDetectReferences fills the bone references from the model's humanoid rig, and later
        // code in both loaders depends on them.
        VRIK ik = avatarInstance.AddComponent<VRIK>();

        ik.AutoDetectReferences();
        ik.solver.leftArm.stretchCurve = new AnimationCurve();
        ik.solver.rightArm.stretchCurve = new AnimationCurve();

        ik.solver.DefaultAnimationCurves();
        // The IK starts with zero position weight, so it does not move the body when added.
        ik.solver.IKPositionWeight = 0;
        // Dirty hack: The IK doesn't work well with the stock euroman animation
        ik.solver.spine.minHeadHeight = 0f;
        // Fix for insane step distance for short avatars leading to crazy arm postions
        ik.solver.locomotion.footDistance = 0.15f;
        ik.solver.locomotion.stepThreshold = 0.16f;
        ik.solver.locomotion.stepSpeed = 1.5f;

        // Both loaders read avatarIk right after this call, so AddIK must run before their setup
        // steps.
        avatarIk = ik;
    }

    /// <summary>
    /// Loads a VRM model
    /// </summary>
    /// <returns></returns>
    private bool LoadVRM()
    {
        // The flag is set before the import, so it is already true if the import then fails.
        isVRM = true;
        VRMImporterContext context = new VRMImporterContext();
        context.Load(avatarFilePath);
        GameObject avatarInstance = context.Root;

        if (avatarInstance != null)
        {
            // Every imported renderer is switched on so the model is visible.
            Array.ForEach(avatarInstance.GetComponentsInChildren<Renderer>(), (r) => { r.enabled = true; });

            AddIK(avatarInstance);

            // Manage the blendshape
            VRMLookAtHead lookAtHead = avatarInstance.GetComponent<VRMLookAtHead>();
            if (lookAtHead != null)
            {
                // Expects an EyeManagement object in the scene; the head then looks at it in
                // LateUpdate.
                lookAtHead.Target = FindObjectOfType<EyeManagement>().transform;
                lookAtHead.UpdateType = UpdateType.LateUpdate;
            }

            if (avatarIk.references.leftForearm != null)
            {
                // VRM models carry no IKTwist data, so each forearm gets fixed values: hand as the
                // fixed child, crossfade 1, weight 0.5.
                TwistRelaxer twistRelaxerLeft = avatarIk.references.leftForearm.gameObject.AddComponent<TwistRelaxer>();
                twistRelaxerLeft.ik = avatarIk;
                twistRelaxerLeft.fixedChild = avatarIk.references.leftHand;
                twistRelaxerLeft.parentChildCrossfade = 1;
                twistRelaxerLeft.weight = 0.5f;
            }
            if (avatarIk.references.rightForearm != null)
            {
                TwistRelaxer twistRelaxerRight = avatarIk.references.rightForearm.gameObject.AddComponent<TwistRelaxer>();
                twistRelaxerRight.ik = avatarIk;
                twistRelaxerRight.fixedChild = avatarIk.references.rightHand;
                twistRelaxerRight.parentChildCrossfade = 1;
                twistRelaxerRight.weight = 0.5f;
            }

            // Expects an ExpressionLipSync in the scene, which then drives the model's own blend
            // shape proxy.
            ExpressionLipSync lipSync = FindObjectOfType<ExpressionLipSync>();
            lipSync.blendShapeProxy = avatarInstance.GetComponent<VRMBlendShapeProxy>();

            // False means success to Awake.
            return false;
        }
        else
        {
            Debug.LogError("Can't import");
            return true;
        }
    }

    /// <summary>
    /// Load the AssetBundle
    /// </summary>
    /// <returns></returns>
    private bool LoadBundle()
    {
        isVRM = false;
        AssetBundle bundle = AssetBundle.LoadFromFile(avatarFilePath);
        if (bundle != null)
        {
            string[] allAssetNames = bundle.GetAllAssetNames();
            // Only the first asset in the bundle is used as the avatar prefab.
            GameObject parentAvatar = bundle.LoadAsset<GameObject>(allAssetNames[0]);
            // The loaded asset stays; the bundle is released so the same file can be loaded again.
            bundle.Unload(false);

            if (parentAvatar != null)
            {
                // Instantiated at the origin, and renamed because Instantiate adds "(Clone)" to
                // the name.
                GameObject avatarInstance = Instantiate(parentAvatar, Vector3.zero, Quaternion.identity);
                avatarInstance.name = parentAvatar.name;
                AddIK(avatarInstance);

                EyeTrack eyeTrack = avatarInstance.GetComponent<EyeTrack>();
                if (eyeTrack)
                {
                    eyeTrack.target = FindObjectOfType<EyeManagement>().transform;
                }

                // IKTwist components placed in the prefab carry the twist settings, which are
                // copied into runtime TwistRelaxers.
                var twists = avatarInstance.GetComponentsInChildren<IKTwist>();
                foreach (var twist in twists)
                {
                    TwistRelaxer twistRelaxer = twist.gameObject.AddComponent<TwistRelaxer>();
                    twistRelaxer.ik = avatarIk;
                    twistRelaxer.fixedChild = twist.targetBone;
                    twistRelaxer.parentChildCrossfade = twist.crossfade;
                    twistRelaxer.weight = twist.amount;
                }

                // Manage the blendshape
                ExpressionInfo expressionInfo = avatarIk.GetComponent<ExpressionInfo>();
                if (expressionInfo != null)
                {
                    var blendProxy = avatarInstance.AddComponent<VRMBlendShapeProxy>();
                    BlendShapeAvatar blendAvatar = ScriptableObject.CreateInstance<BlendShapeAvatar>();
                    blendProxy.BlendShapeAvatar = blendAvatar;
                    blendAvatar.Clips = new List<BlendShapeClip>();
                    // Each expression becomes one BlendShapeClip with a binding for every positive
                    // morph value. Values [0, 80, 0] on renderer "Body" give one binding: Index 1,
                    // Weight 80.
                    for (int i = 0; i < expressionInfo.expressions.Length; i++)
                    {
                        BlendExpression bExpression = expressionInfo.expressions[i];
                        BlendShapeClip curClip = ScriptableObject.CreateInstance<BlendShapeClip>();
                        curClip.BlendShapeName = bExpression.name;
                        var blendShapes = new List<BlendShapeBinding>();
                        for (int j = 0; j < bExpression.morphArrays.Length; j++)
                        {
                            for (int k = 0; k < bExpression.morphArrays[j].morphValues.Length; k++)
                            {
                                if (bExpression.morphArrays[j].morphValues[k] > 0)
                                {
                                    BlendShapeBinding binding = new BlendShapeBinding();
                                    binding.Index = k;
                                    binding.RelativePath = bExpression.morphArrays[j].renderer;
                                    binding.Weight = bExpression.morphArrays[j].morphValues[k];
                                    blendShapes.Add(binding);
                                }
                            }
                        }
                        curClip.Values = blendShapes.ToArray();
                        blendAvatar.Clips.Add(curClip);
                    }

                    LipSyncInfo lipSync = avatarIk.GetComponent<LipSyncInfo>();
                    if (lipSync != null)
                    {
                        ExpressionLipSync vrmOculusLipSync = FindObjectOfType<ExpressionLipSync>();
                        vrmOculusLipSync.blendShapeProxy = blendProxy;
                        // There are 15 viseme slots; each non-null expression name becomes a key,
                        // and a null entry leaves its slot unassigned.
                        vrmOculusLipSync.visemeKeys = new BlendShapeKey[15];
                        for (int i = 0; i < 15; i++)
                        {
                            if (lipSync.blendshapeExpression[i] != null)
                                vrmOculusLipSync.visemeKeys[i] = new BlendShapeKey(lipSync.blendshapeExpression[i]);
                        }
                    }
                }

                // The avatar is set up, so Awake does not quit.
                return false;
            }
            else
            {
                Debug.LogError("No assets");
                return true;
            }
        }
        else
        {
            // LoadFromFile returned null, so the file could not be opened as a bundle.
            Debug.LogError("Not found");
            return true;
        }
    }

    public void Quit()
    {
        // Exits the player.
        Application.Quit();
    }
}
