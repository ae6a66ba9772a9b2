/*
 * Rebuilds the Startup and Tracking scenes in code for Engine. Register hands both builders to
 * Engine by name. Each builder creates the objects, adds the components in scene order, and fills
 * in the fields and UI listeners the scripts read; prefab templates go under an inactive Prefabs
 * object. Small helpers such as Obj, Add, Button, Slider, Field, Toggle and Panel do the creating
 * and wiring. BuildTracking fills the shared actions dictionary that Host.HoldAction and the
 * desktop raycast read, so Tracking must be built before either uses it. BundleAvatar and
 * BundleScene register asset bundles at a given path.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VRM;
using uDesktopDuplication;

/// <summary>
/// The Startup and Tracking scenes as the Unity scenes hold them: the objects, components and
/// references the scripts use, prefabs under an inactive holder, and the UI events they rely on.
/// </summary>
public static class Scenes
{
    /** SteamVR boolean actions of the Tracking scene, by name, for the host's `vr` command */
    public static readonly Dictionary<string, SteamVR_Action_Boolean> actions = new Dictionary<string, SteamVR_Action_Boolean>();

    public static void Register()
    {
        // Only the builders are registered here; nothing is created until Engine loads a scene by
        // name.
        Engine.RegisterScene("Startup", BuildStartup);
        Engine.RegisterScene("Tracking", BuildTracking);
    }

    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        GameObject g = new GameObject(name);
        // Passing false keeps the local position, rotation and scale as set, so offsets assigned
        // later are relative to the parent.
        if (parent != null) g.transform.SetParent(parent.transform, false);
        // An inactive object makes its whole subtree inactive in the hierarchy; Prefabs, Info,
        // EyePoint and Monitors are created this way.
        g.SetActive(active);
        return g;
    }

    static T Add<T>(string name, GameObject parent) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    static Text Label(string name, GameObject parent, string text = "")
    {
        Text t = Add<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Button Button(string name, GameObject parent, UnityAction onClick)
    {
        Button b = Add<Button>(name, parent);
        // The label is a child named Text whose text is the button's own name.
        Label("Text", b.gameObject, name);
        b.onClick.AddListener(onClick);
        return b;
    }

    static Slider Slider(string name, GameObject parent, float min, float max, UnityAction<float> onChange)
    {
        Slider s = Add<Slider>(name, parent);
        s.minValue = min;
        s.maxValue = max;
        // The listener is added after the range is set, so any value change those assignments
        // cause is not sent to it.
        s.onValueChanged.AddListener(onChange);
        return s;
    }

    static InputField Field(string name, GameObject parent, UnityAction<string> onEndEdit)
    {
        InputField f = Add<InputField>(name, parent);
        // A null callback leaves the field with no end-edit listener, as the Name and Time fields
        // are.
        if (onEndEdit != null) f.onEndEdit.AddListener(onEndEdit);
        return f;
    }

    static Toggle Toggle(string name, GameObject parent, ToggleGroup group)
    {
        Toggle t = Add<Toggle>(name, parent);
        // A null group leaves the toggle independent of any other toggle.
        t.group = group;
        return t;
    }

    /// <summary>Sets a private [SerializeField] field, as the scene file would.</summary>
    static void SetSerialized(Component component, string field, object value)
    {
        // Looks only on the component's runtime type for a non-public instance field; if the type
        // has no such field, GetField returns null and the call throws.
        component.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(component, value);
    }

    static Material Material(string name)
    {
        // A new material that carries only its name.
        return new Material { name = name };
    }

    public static void BuildStartup()
    {
        GameObject camera = Obj("MainCamera");
        // Tagged so that lookups by the MainCamera tag find it.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Obj("EventSystem").AddComponent<EventSystem>();

        GameObject menu = Obj("Menu");
        SelectAvatar select = menu.AddComponent<SelectAvatar>();
        // The idle controller is an empty controller that carries only its name.
        select.idleController = new RuntimeAnimatorController { name = "Idle" };
        Button("Load", menu, select.OpenAvatar);
        select.startButton = Button("Start", menu, select.StartTracking);
        // The Start button begins non-interactable.
        select.startButton.interactable = false;
        Button("Quit", menu, select.Quit);
        GameObject info = Obj("Info", menu, false);
        // Eleven labels, named as listed and kept in this order, sit under the inactive Info
        // object.
        select.infoTexts = new[] { "Title", "Version", "Author", "Contact", "Reference", "AllowedUser", "Violent", "Sexual",
            "Commercial", "OtherLicense", "License" }.Select(n => Label(n, info)).ToArray();
    }

    public static void BuildTracking()
    {
        // The avatar is loaded first, in LoadAvatar's Awake, so every other Awake finds it.
        Obj("AvatarLoader").AddComponent<LoadAvatar>();

        // Prefabs is an inactive root, so the objects under it stay inactive and serve only as
        // templates handed to prefab fields.
        GameObject prefabs = Obj("Prefabs", null, false);
        GameObject canvas = Obj("Canvas");

        GameObject controller = Obj("GameController");
        // Tagged GameController so that lookups by tag find it.
        controller.tag = "GameController";
        ConfigSaver configSaver = controller.AddComponent<ConfigSaver>();
        Calibrator calibrator = controller.AddComponent<Calibrator>();
        CameraPositionManager cameraPositions = controller.AddComponent<CameraPositionManager>();
        // The hands' gestures are written before motion playback, so replayed hands win unless kept live.
        controller.AddComponent<HandPoseManager>();
        MotionManager motion = controller.AddComponent<MotionManager>();
        controller.AddComponent<BlendShapeManager>();
        controller.AddComponent<ExpressionManager>();
        ShortcutManager shortcuts = controller.AddComponent<ShortcutManager>();
        // Five actions are created anew on every build of Tracking, replacing any earlier entries
        // with the same names.
        foreach (string action in new[] { "Expression1", "Expression2", "Expression3", "Expression4", "InteractUI" })
            actions[action] = new SteamVR_Action_Boolean();
        // The first four values are the expression actions; InteractUI, added fifth, goes to the
        // desktop raycast instead.
        shortcuts.actions = actions.Values.Take(4).ToArray();
        shortcuts.playKey = KeyCode.P;
        shortcuts.stopKey = KeyCode.S;
        shortcuts.recordKey = KeyCode.R;
        shortcuts.stopRecordKey = KeyCode.E;
        shortcuts.calibrateKey = KeyCode.C;
        calibrator.TPoseAnimatorController = new RuntimeAnimatorController { name = "TPose" };
        // The T-pose controller carries one TPoseBehavior instance, and the gesture controller is
        // given two layers.
        calibrator.TPoseAnimatorController.behaviours.Add(ScriptableObject.CreateInstance<TPoseBehavior>());
        calibrator.gestureAnimationController = new RuntimeAnimatorController { name = "Gestures", layerCount = 2 };

        GameObject mainCamera = Obj("MainCamera");
        mainCamera.tag = "MainCamera";
        // Placed at height 1.2 and 2.5 ahead on z, then turned 180 degrees about y, so it looks
        // back along -z toward the origin.
        mainCamera.transform.position = new Vector3(0, 1.2f, 2.5f);
        mainCamera.transform.rotation = Quaternion.Euler(0, 180, 0);
        Camera camera = mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CameraControl>();
        BackgroundChange background = mainCamera.AddComponent<BackgroundChange>();
        // Renders into a 1920 by 1080 texture with a 24-bit depth buffer.
        mainCamera.AddComponent<CameraToTexture>().renderTexture = new RenderTexture(1920, 1080, 24);
        ExternalMode external = mainCamera.AddComponent<ExternalMode>();
        // MouseTarget is a child of the main camera and is given that same camera.
        Add<MouseFollow>("MouseTarget", mainCamera).mouseCamera = camera;
        cameraPositions.mainCamera = camera;

        GameObject sun = Obj("DirectionalLight");
        // The sun is pitched 50 degrees and turned 330 degrees about y.
        sun.transform.rotation = Quaternion.Euler(50, 330, 0);
        RenderSettings.sun = sun.AddComponent<Light>();
        // Ambient light starts as a grey of 0.2 on each channel.
        RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f);
        LightingControl lighting = sun.AddComponent<LightingControl>();

        Obj("EventSystem").AddComponent<EventSystem>();

        // Tracking space: the head and hands are the initial objects, the trackers the others.
        GameObject rig = Obj("[CameraRig]");
        TrackedManager tracked = rig.AddComponent<TrackedManager>();
        SizeManager size = rig.AddComponent<SizeManager>();
        GameObject head = TrackedObject("Head", rig);
        // The head's own camera, separate from the main camera, is the one ExternalMode holds as
        // its VR camera.
        external.vrCamera = head.AddComponent<Camera>();
        GameObject leftHand = TrackedObject("LeftHand", rig);
        GameObject rightHand = TrackedObject("RightHand", rig);
        SteamVR_Behaviour_Pose leftPose = Pose(leftHand, SteamVR_Input_Sources.LeftHand);
        SteamVR_Behaviour_Pose rightPose = Pose(rightHand, SteamVR_Input_Sources.RightHand);
        // The three initial objects are Head, LeftHand and RightHand, in that order.
        tracked.initialObjects = new[] { head, leftHand, rightHand };
        // Range(1, 5) yields 1 to 5, which gives Tracker1 to Tracker5.
        tracked.objects = Enumerable.Range(1, 5).Select(i => TrackedObject("Tracker" + i, rig)).ToArray();

        GameObject copy = Obj("Copy", prefabs);
        // Copy is a template under Prefabs and becomes ScaledArea's prefab.
        copy.AddComponent<MeshRenderer>();
        copy.AddComponent<CopyTransform>();
        ScaledArea scaledArea = Add<ScaledArea>("ScaledArea", rig);
        scaledArea.prefab = copy;
        scaledArea.transparentMaterial = Material("Transparent");
        // The ScaledArea transform goes to SizeManager here, and to ConfigSaver as lengthScaler
        // below, next to the rig as sizeScaler.
        size.scaledArea = scaledArea.transform;
        GameObject heightSlider = Obj("HeightSlider", rig);
        // Each slider object carries a LinearMapping beside its slider script, and each slider
        // script points back to the SizeManager.
        heightSlider.AddComponent<LinearMapping>();
        heightSlider.AddComponent<SizeSlider>().manager = size;
        GameObject lengthSlider = Obj("LengthSlider", rig);
        lengthSlider.AddComponent<LinearMapping>();
        lengthSlider.AddComponent<LengthSlider>().manager = size;
        size.heightSlider = heightSlider.transform;
        size.lengthSlider = lengthSlider.transform;
        Button("ResetHeight", rig, size.ResetHeight);
        Button("ResetLength", rig, size.ResetLength);
        configSaver.sizeScaler = rig.transform;
        configSaver.lengthScaler = scaledArea.transform;

        // Eyes: the target's parent is moved onto the avatar's head at start.
        GameObject eyePoint = Obj("EyePoint", null, false);
        // EyePoint is an inactive root placed at height 1.5 and one unit ahead on z.
        eyePoint.transform.position = new Vector3(0, 1.5f, 1);
        GameObject eyeRoot = Obj("EyeRoot");
        // The target's parent here is EyeRoot.
        EyeManagement eyes = Add<EyeManagement>("EyeTarget", eyeRoot);
        eyes.controlCamera = camera;
        eyes.point = eyePoint.transform;

        // Lip sync plays from the delayed source; the other source plays ahead.
        GameObject audio = Obj("Audio");
        // advancedSource sits on its own object, with no lip-sync component beside it.
        AudioSource advancedSource = audio.AddComponent<AudioSource>();
        GameObject lipSyncObject = Obj("LipSync");
        AudioSource lipSyncSource = lipSyncObject.AddComponent<AudioSource>();
        lipSyncObject.AddComponent<OVRLipSyncContextCanned>();
        // The microphone is off until the configuration turns it on.
        lipSyncObject.AddComponent<OVRLipSyncMicInput>().enabled = false;
        ExpressionLipSync lipSync = lipSyncObject.AddComponent<ExpressionLipSync>();
        // Fifteen viseme names, each turned into a BlendShapeKey.
        string[] visemes = { "sil", "PP", "FF", "TH", "DD", "kk", "CH", "SS", "nn", "RR", "aa", "E", "ih", "oh", "ou" };
        lipSync.defaultVisemes = visemes.Select(v => new BlendShapeKey(v)).ToArray();
        // One preset per viseme name above, at the same index: both lists hold 15 entries, and
        // "aa" at index 10 sits beside A.
        lipSync.onMissingVisemes = new[] { BlendShapePreset.Unknown, BlendShapePreset.U, BlendShapePreset.I, BlendShapePreset.E,
            BlendShapePreset.E, BlendShapePreset.A, BlendShapePreset.I, BlendShapePreset.I, BlendShapePreset.U, BlendShapePreset.O,
            BlendShapePreset.A, BlendShapePreset.E, BlendShapePreset.I, BlendShapePreset.O, BlendShapePreset.U };
        AudioShortcut audioShortcut = lipSyncObject.AddComponent<AudioShortcut>();
        // AudioShortcut gets both sources: the lip-synced one and the one that plays ahead.
        audioShortcut.audioSource = lipSyncSource;
        audioShortcut.audioSourceAdvanced = advancedSource;

        // The canvas receives the components built above, so it must be built after them.
        BuildCanvas(canvas, prefabs, calibrator, cameraPositions, motion, background, lighting, eyes, eyePoint, audioShortcut,
            external, advancedSource, lipSyncSource);

        // BuildDesktop reads actions["InteractUI"], which the loop above has filled; on a first
        // build, calling it before that loop would throw.
        BuildDesktop(leftPose, rightPose);

        GameObject gestureInput = Obj("GestureInput");
        GestureInputManager gestures = gestureInput.AddComponent<GestureInputManager>();
        // The gesture and height scripts read the SteamVR_TrackedObject components that
        // TrackedObject added to the head and hands.
        gestures.leftController = leftHand.GetComponent<SteamVR_TrackedObject>();
        gestures.rightController = rightHand.GetComponent<SteamVR_TrackedObject>();
        gestureInput.AddComponent<HeightControl>().trigger = head.GetComponent<SteamVR_TrackedObject>();
        Obj("DebugTools").AddComponent<DebugTools>();

        // Reference rig spawned by the calibrator: one point per body part.
        GameObject referenceRoot = Obj("ReferenceRoot", prefabs);
        foreach (ReferenceType type in System.Enum.GetValues(typeof(ReferenceType)))
            if (type != ReferenceType.None) Add<ReferencePoint>(type.ToString(), referenceRoot).type = type;
        // The root lives under Prefabs, so the calibrator gets an inactive template rather than a
        // live rig.
        calibrator.referenceRootPrefab = referenceRoot;
    }

    /// <summary>
    /// The editor's build step: a bundle at this path holding an avatar made for this program: humanoid
    /// Animator, a Face mesh, ExpressionInfo (Joy: 0, 80, -5; A: 100), LipSyncInfo (only "aa" named),
    /// IKTwist on both forearms, EyeTrack.
    /// </summary>
    public static void BundleAvatar(string path)
    {
        // The inactive holder is kept across scene loads, so the avatar stays registered after
        // later scene changes.
        GameObject holder = Obj("Bundle", null, false);
        Object.DontDestroyOnLoad(holder);
        GameObject root = Obj("BundleAvatar", holder);
        var human = new List<HumanBone>();
        // Each bone is a child placed at a local offset and mapped to the humanoid bone of the
        // same name.
        Transform Bone(string name, Transform parent, float x, float y, float z)
        {
            Transform t = Obj(name, parent.gameObject).transform;
            t.localPosition = new Vector3(x, y, z);
            human.Add(new HumanBone { boneName = name, humanName = name });
            return t;
        }
        // Hips sit at height 1; Spine, Chest, Neck and Head stack up to heights 1.1, 1.25, 1.45
        // and 1.55.
        Transform hips = Bone("Hips", root.transform, 0, 1, 0);
        Transform chest = Bone("Chest", Bone("Spine", hips, 0, 0.1f, 0), 0, 0.15f, 0);
        Transform head = Bone("Head", Bone("Neck", chest, 0, 0.2f, 0), 0, 0.1f, 0);
        // The eyes sit 0.03 to each side of the head, 0.08 above it and 0.05 ahead of it.
        Bone("LeftEye", head, 0.03f, 0.08f, 0.05f);
        Bone("RightEye", head, -0.03f, 0.08f, 0.05f);
        // s mirrors the x offsets: 1 for the left side and -1 for the right.
        foreach (var (side, s) in new[] { ("Left", 1f), ("Right", -1f) })
        {
            // The shoulder sits 0.05 out, then the upper arm 0.1, the lower arm 0.25 and the hand
            // 0.25 more, so the left hand ends at x = 0.65 and the arms stretch straight out along
            // x.
            Transform lower = Bone(side + "LowerArm", Bone(side + "UpperArm", Bone(side + "Shoulder", chest, s * 0.05f, 0.15f, 0), s * 0.1f, 0, 0), s * 0.25f, 0, 0);
            IKTwist twist = lower.gameObject.AddComponent<IKTwist>();
            twist.targetBone = Bone(side + "Hand", lower, s * 0.25f, 0, 0);
            twist.crossfade = 1;
            twist.amount = 0.4f;
            // Legs start 0.1 out and 0.05 below the hips, then drop 0.45 twice, so the foot is at
            // height 1 - 0.05 - 0.45 - 0.45 = 0.05, and the toes, 0.05 lower and 0.1 forward,
            // reach 0.
            Transform foot = Bone(side + "Foot", Bone(side + "LowerLeg", Bone(side + "UpperLeg", hips, s * 0.1f, -0.05f, 0), 0, -0.45f, 0), 0, -0.45f, 0);
            Bone(side + "Toes", foot, 0, -0.05f, 0.1f);
        }
        Animator animator = root.AddComponent<Animator>();
        // The humanoid avatar is built from the name pairs that the Bone calls collected.
        animator.avatar = AvatarBuilder.BuildHumanAvatar(root, new HumanDescription { human = human.ToArray() });
        Mesh mesh = new Mesh();
        // Three blend shapes in the order A, Joy, Angry, each with one frame at weight 100 and no
        // vertex changes.
        foreach (string shape in new[] { "A", "Joy", "Angry" }) mesh.AddBlendShapeFrame(shape, 100, null, null, null);
        Add<SkinnedMeshRenderer>("Face", root).sharedMesh = mesh;
        // Each weight list holds three numbers, as many as the Face mesh has blend shapes.
        root.AddComponent<ExpressionInfo>().expressions = new[] {
            new BlendExpression { name = "Joy", morphArrays = new[] { new MotionManager.BlendshapeData("Face", new[] { 0f, 80f, -5f }) } },
            new BlendExpression { name = "A", morphArrays = new[] { new MotionManager.BlendshapeData("Face", new[] { 100f, 0f, 0f }) } } };
        // Index 10 is where "aa" stands in the Tracking scene's viseme list; every other entry is
        // left as it is.
        root.AddComponent<LipSyncInfo>().blendshapeExpression[10] = "A";
        root.AddComponent<EyeTrack>();
        // The prefab is registered under a lowercase asset path inside the bundle.
        AssetBundle.Register(path, new Dictionary<string, Object> { ["assets/bundleavatar.prefab"] = root });
    }

    /// <summary>The editor's build step: a bundle at this path whose first scene holds one object, Room.</summary>
    public static void BundleScene(string path)
    {
        // Building this bundle also registers the Room scene, which creates a single Room root
        // when loaded.
        Engine.RegisterScene("Room", () => Obj("Room"));
        // The bundle holds no assets, only the scene name.
        AssetBundle.Register(path, null, "Room");
    }

    static GameObject TrackedObject(string name, GameObject rig)
    {
        GameObject g = Obj(name, rig);
        // TrackedPoint is what Host.ConnectDevice looks up when it places a device by index.
        g.AddComponent<TrackedPoint>();
        g.AddComponent<SteamVR_TrackedObject>();
        // The device's model, as SteamVR_RenderModel holds it once loaded.
        Add<SteamVR_RenderModel>("Model", g).gameObject.AddComponent<MeshRenderer>();
        return g;
    }

    static SteamVR_Behaviour_Pose Pose(GameObject hand, SteamVR_Input_Sources source)
    {
        SteamVR_Behaviour_Pose pose = hand.AddComponent<SteamVR_Behaviour_Pose>();
        pose.inputSource = source;
        // The Hand sits on the object named LeftHand or RightHand, which is the name Host.Grab
        // looks up.
        hand.AddComponent<Hand>();
        return pose;
    }

    static void BuildCanvas(GameObject canvas, GameObject prefabs, Calibrator calibrator, CameraPositionManager cameraPositions,
        MotionManager motion, BackgroundChange background, LightingControl lighting, EyeManagement eyes, GameObject eyePoint,
        AudioShortcut audioShortcut, ExternalMode external, AudioSource advancedSource, AudioSource lipSyncSource)
    {
        Add<BackgroundClick>("Background", canvas);
        calibrator.countdownText = Label("Countdown", canvas);
        Button calibrate = Button("CalibrateButton", canvas, () => calibrator.Calibrate(3));
        calibrate.gameObject.AddComponent<CalibrateButton>();
        calibrate.GetComponent<CalibrateButton>().calibrateText = "Calibrate";
        calibrate.GetComponent<CalibrateButton>().resetText = "Reset";
        calibrator.activableContainer = Obj("Activable", canvas);
        Label("Hint", calibrator.activableContainer, "Stand in T-pose and calibrate");

        GameObject panels = Obj("Panels", canvas);
        // ConfigPanel is created without the Panel helper, so unlike the other panels it has no
        // ShowHidePanel.
        Obj("ConfigPanel", panels).AddComponent<ConfigPanel>();

        GameObject colorPanel = Panel("ColorPanel", panels);
        colorPanel.AddComponent<ColorPanel>().backgroundChange = background;
        // One ColorComponent per CComponent value, each named after that value, with a 0 to 255
        // slider and a field both wired back to it.
        foreach (ColorComponent.CComponent channel in System.Enum.GetValues(typeof(ColorComponent.CComponent)))
        {
            ColorComponent component = Add<ColorComponent>(channel.ToString(), colorPanel);
            component.component = channel;
            component.slider = Slider("Slider", component.gameObject, 0, 255, component.ChangeSlider);
            component.field = Field("Field", component.gameObject, component.ChangeField);
        }

        GameObject lightingPanel = Panel("LightingPanel", panels);
        LightingPanel lightingSliders = lightingPanel.AddComponent<LightingPanel>();
        lightingSliders.lightingControl = lighting;
        // The array order is yaw, pitch, intensity, ambient, with ranges 0 to 360, 0 to 360, 0 to
        // 8 and 0 to 1.
        lightingSliders.sliders = new[] {
            Slider("Yaw", lightingPanel, 0, 360, lighting.SetSunYaw),
            Slider("Pitch", lightingPanel, 0, 360, lighting.SetSunPitch),
            Slider("Intensity", lightingPanel, 0, 8, lighting.SetSunIntensity),
            Slider("Ambient", lightingPanel, 0, 1, lighting.SetAmbientIntensity) };

        GameObject eyePanelObject = Panel("EyePanel", panels);
        EyePanel eyePanel = eyePanelObject.AddComponent<EyePanel>();
        ToggleGroup eyeGroup = eyePanelObject.AddComponent<ToggleGroup>();
        eyePanel.eyeManagement = eyes;
        eyePanel.eyePoint = eyePoint;
        // One toggle per EyeControlType value, all in the panel's ToggleGroup, each with an
        // EyeToggle that receives its value changes.
        eyePanel.toggles = System.Enum.GetValues(typeof(EyeManagement.EyeControlType)).Cast<EyeManagement.EyeControlType>().Select(type =>
        {
            Toggle toggle = Toggle(type.ToString(), eyePanelObject, eyeGroup);
            EyeToggle eyeToggle = toggle.gameObject.AddComponent<EyeToggle>();
            eyeToggle.typeToSet = type;
            eyeToggle.eyeManagement = eyes;
            toggle.onValueChanged.AddListener(eyeToggle.ValueChanged);
            return toggle;
        }).ToArray();

        GameObject expressionPanel = Panel("ExpressionPanel", panels);
        ExpressionPanel expressions = expressionPanel.AddComponent<ExpressionPanel>();
        expressions.container = Obj("Container", expressionPanel).transform;
        GameObject expressionController = Obj("ExpressionController", prefabs);
        ExpressionController expressionSlider = expressionController.AddComponent<ExpressionController>();
        // The template's children are Slider then Text, so child index 0 is the slider.
        Slider("Slider", expressionController, 0, 1, expressionSlider.ChangeValue);
        Label("Text", expressionController);
        expressions.controllerPrefab = expressionController;

        GameObject blendshapePanel = Panel("BlendshapePanel", panels);
        BlendshapePanel blendshapes = blendshapePanel.AddComponent<BlendshapePanel>();
        blendshapes.container = Obj("Container", blendshapePanel).transform;
        GameObject blendshapeController = Obj("BlendshapeController", prefabs);
        BlendshapeController blendshapeSlider = blendshapeController.AddComponent<BlendshapeController>();
        // Here the label comes before the slider, so index 0 is Text and index 1 is Slider, the
        // reverse of the expression template.
        blendshapeSlider.shapeName = Label("Text", blendshapeController);
        Slider("Slider", blendshapeController, 0, 100, blendshapeSlider.ChangeValue);
        blendshapes.controllerPrefab = blendshapeController;

        GameObject editorObject = Obj("ExpressionEditor", blendshapePanel);
        ExpressionEdit editor = editorObject.AddComponent<ExpressionEdit>();
        editor.nameField = Field("Name", editorObject, null);
        editor.timeField = Field("Time", editorObject, null);
        // Time starts at "0"; the field has no end-edit listener, so this sets only the text.
        editor.timeField.text = "0";
        // The editor gets the Key button's own label, the Text child that Button created.
        editor.keyButtonText = Button("Key", editorObject, editor.BindKey).GetComponentInChildren<Text>();
        Button("Add", editorObject, editor.Add);
        editor.replaceButton = Button("Replace", editorObject, editor.Replace).gameObject;
        editor.deleteButton = Button("Delete", editorObject, editor.Delete).gameObject;
        editor.container = Add<ToggleGroup>("Expressions", editorObject);
        GameObject expressionButton = Obj("ExpressionButton", prefabs);
        Toggle expressionToggle = expressionButton.AddComponent<Toggle>();
        // ExpressionButton is added after the Toggle, while the listener argument is evaluated.
        expressionToggle.onValueChanged.AddVoidPersistentListener(expressionButton.AddComponent<ExpressionButton>().OnClick);
        Label("Text", expressionButton);
        editor.expressionPrefab = expressionButton;

        GameObject gesturePanel = Panel("GesturePanel", panels);
        GestureEdit gestureEdit = gesturePanel.AddComponent<GestureEdit>();
        gestureEdit.container = Add<ToggleGroup>("Gestures", gesturePanel);
        gestureEdit.nameField = Field("Name", gesturePanel, null);
        // The Default toggle belongs to no group.
        gestureEdit.defaultToggle = Toggle("Default", gesturePanel, null);
        Button("Add", gesturePanel, gestureEdit.AddGesture);
        Button("Zero", gesturePanel, gestureEdit.ResetForm);
        Button("Flat", gesturePanel, gestureEdit.ResetFlat);
        // Replace and Delete sit under their own holder, which GestureEdit keeps as
        // editingButtons.
        gestureEdit.editingButtons = Obj("EditingButtons", gesturePanel);
        Button("Replace", gestureEdit.editingButtons, gestureEdit.ReplaceGesture);
        Button("Delete", gestureEdit.editingButtons, gestureEdit.DeleteGesture);
        GameObject gestureButton = Obj("GestureButton", prefabs);
        GestureButton gestureButtonScript = gestureButton.AddComponent<GestureButton>();
        gestureButton.AddComponent<Toggle>().onValueChanged.AddVoidPersistentListener(gestureButtonScript.OnClick);
        Label("Text", gestureButton);
        gestureEdit.buttonPrefab = gestureButton;
        HandGizmoContainer gizmos = Add<HandGizmoContainer>("HandGizmos", canvas);
        // Both gizmo templates live under Prefabs: the horizontal one has dof 1, the vertical one
        // dof 2.
        gizmos.horGizmo = Gizmo("HorGizmo", prefabs, 1);
        gizmos.verGizmo = Gizmo("VerGizmo", prefabs, 2);
        gestureEdit.gizmoContainer = gizmos.gameObject;

        GameObject cameraPanel = Panel("CameraPanel", panels);
        CameraPositionPanel slots = Add<CameraPositionPanel>("Slots", cameraPanel);
        Button("Save", cameraPanel, slots.ToggleSaveMode);
        Button("Reset", cameraPanel, cameraPositions.ResetPosition);
        GameObject slotButton = Obj("CameraPositionButton", prefabs);
        slotButton.AddComponent<Image>();
        CameraPositionButton slotScript = slotButton.AddComponent<CameraPositionButton>();
        // Each slot template has an Image, the slot script, and a Button whose click triggers the
        // slot's position.
        slotButton.AddComponent<Button>().onClick.AddListener(slotScript.TriggerPosition);
        Label("Text", slotButton);
        slots.buttonPrefab = slotButton;

        GameObject audioPanel = Panel("AudioPanel", panels);
        LoadAudio loadAudio = audioPanel.AddComponent<LoadAudio>();
        loadAudio.audioSource = advancedSource;
        loadAudio.secondAudioSource = lipSyncSource;
        loadAudio.fileNameText = Label("FileName", audioPanel);
        Button("Load", audioPanel, loadAudio.LoadAudioFile);
        Button("PlayPause", audioPanel, audioShortcut.PlayPause);
        Button("Stop", audioPanel, audioShortcut.Stop);
        InputField delay = Field("Delay", audioPanel, audioShortcut.SetDelay);
        // Every edit of the delay field goes to InputFieldPositive, and the finished value goes to
        // SetDelay.
        delay.onValueChanged.AddListener(delay.gameObject.AddComponent<InputFieldPositive>().Validate);

        GameObject motionPanel = Panel("MotionPanel", panels);
        // InteractPanel's private interactable field is set to true by reflection.
        SetSerialized(motionPanel.AddComponent<InteractPanel>(), "interactable", true);
        Button("Record", motionPanel, motion.StartRecording);
        Button("StopRecord", motionPanel, motion.StopRecording);
        Button("Play", motionPanel, motion.StartPlayback);
        Button("Stop", motionPanel, motion.StopPlayback);
        Button("Save", motionPanel, motion.SaveMotion);
        Button("Load", motionPanel, motion.LoadMotion);
        ReplayToggle("ReplayEyes", motionPanel, v => motion.replayEyes = v);
        ReplayToggle("ReplayHands", motionPanel, v => motion.replayHands = v);
        ReplayToggle("ReplayExpressions", motionPanel, v => motion.replayExpressions = v);

        GameObject otherPanel = Panel("OtherPanel", panels);
        // The LoadScene script sits on the panel itself, and the button calls it.
        Button("LoadScene", otherPanel, otherPanel.AddComponent<LoadScene>().DoLoadScene);
        Button("ExternalCamera", otherPanel, external.ActivateMode);
        Label("Advanced", otherPanel, "Advanced settings").gameObject.AddComponent<AdvancedOnly>();

        ErrorWindow error = Obj("ErrorWindow", canvas).AddComponent<ErrorWindow>();
        error.window = Obj("Window", error.gameObject);
        Label("Message", error.window);
        // OK hides only the inner Window; the ErrorWindow object itself stays active.
        Button("OK", error.window, () => error.window.SetActive(false));
    }

    /** A toggle shown on, as MotionManager starts replaying everything */
    static void ReplayToggle(string name, GameObject parent, UnityAction<bool> onChange)
    {
        Toggle toggle = Toggle(name, parent, null);
        // isOn is set before the listener is added, so starting in the on state does not call
        // onChange.
        toggle.isOn = true;
        toggle.onValueChanged.AddListener(onChange);
    }

    static GameObject Panel(string name, GameObject parent)
    {
        GameObject panel = Obj(name, parent);
        // Every panel made through this helper gets a ShowHidePanel.
        panel.AddComponent<ShowHidePanel>();
        return panel;
    }

    static GameObject Gizmo(string name, GameObject prefabs, int dof)
    {
        GameObject gizmo = Obj(name, prefabs);
        RotateGizmo rotate = gizmo.AddComponent<RotateGizmo>();
        rotate.dof = dof;
        // The sliders of both gizmos run from -1 to 1 and call SetValueHor.
        Slider("Slider", gizmo, -1, 1, rotate.SetValueHor);
        return gizmo;
    }

    static void BuildDesktop(SteamVR_Behaviour_Pose leftPose, SteamVR_Behaviour_Pose rightPose)
    {
        GameObject desktop = Obj("Desktop");
        // The desktop is placed at height 1 and one unit ahead on z.
        desktop.transform.position = new Vector3(0, 1, 1);
        DesktopControl control = desktop.AddComponent<DesktopControl>();
        control.meshRenderer = desktop.AddComponent<MeshRenderer>();
        control.activeMaterial = Material("DesktopActive");
        desktop.AddComponent<GrabInteract>();

        GameObject lockSwitch = Obj("LockSwitch", desktop);
        LockSwitch lockScript = lockSwitch.AddComponent<LockSwitch>();
        lockScript.meshRenderer = lockSwitch.AddComponent<MeshRenderer>();
        lockScript.activeMaterial = Material("Unlocked");

        GameObject monitors = Obj("Monitors", desktop, false);
        // Monitors starts inactive, 0.5 above and 1 ahead of the desktop, which puts it at (0,
        // 1.5, 2) in world space.
        monitors.transform.localPosition = new Vector3(0, 0.5f, 1);
        monitors.AddComponent<MultipleMonitorCreator>();
        DesktopRaycast raycast = monitors.AddComponent<DesktopRaycast>();
        // Both hand poses drive the raycast, and the InteractUI action is its click; the script
        // starts disabled.
        raycast.controllers = new[] { leftPose, rightPose };
        raycast.leftClickAction = actions["InteractUI"];
        raycast.enabled = false;
        monitors.AddComponent<LineRenderer>();
        control.monitorContainer = monitors;

        GameObject loupe = Obj("Loupe", monitors);
        // The loupe sits 0.6 above the monitors, at height 2.1.
        loupe.transform.localPosition = new Vector3(0, 0.6f, 0);
        loupe.AddComponent<Loupe>();
        loupe.AddComponent<MeshRenderer>();
        GetPixelsExample pixels = loupe.AddComponent<GetPixelsExample>();
        // uddTexture is private, so the loupe's Texture component is assigned to it by reflection.
        SetSerialized(pixels, "uddTexture", loupe.GetComponent<uDesktopDuplication.Texture>());
    }
}
