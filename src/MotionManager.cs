/*
 * Records an avatar's motion at fixed time steps, replays it with interpolation, and saves or
 * loads it as a binary file. LateUpdate drives both modes through the shared startTime,
 * currentFrame and savedMotion fields. While recording it stores, per step, the humanoid muscles,
 * local transforms of selected bones, the root transform and every renderer's blendshape weights.
 * While playing it applies the current frame's muscles and blends transforms and blendshapes
 * toward the next frame. Start must run before any other public call, because it builds the pose
 * handler, the bone lists and the renderer table used everywhere else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales.FB;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Record and replay motion data.
/// </summary>
public class MotionManager: MonoBehaviour
{
	/// <summary>
	/// Bones that will be recorded (other bones are not manipulated by the tracking).
	/// </summary>
	public static HumanBodyBones[] bonesToRecord = {
		HumanBodyBones.Hips,
		HumanBodyBones.Spine,
		HumanBodyBones.Chest,
		HumanBodyBones.Head,

		HumanBodyBones.LeftUpperLeg,
		HumanBodyBones.LeftLowerLeg,
		HumanBodyBones.LeftFoot,
		HumanBodyBones.LeftToes,

		HumanBodyBones.RightUpperLeg,
		HumanBodyBones.RightLowerLeg,
		HumanBodyBones.RightFoot,
		HumanBodyBones.RightToes,

		HumanBodyBones.LeftShoulder,
		HumanBodyBones.LeftUpperArm,
		HumanBodyBones.LeftLowerArm,
		HumanBodyBones.LeftHand,

		HumanBodyBones.RightShoulder,
		HumanBodyBones.RightUpperArm,
		HumanBodyBones.RightLowerArm,
		HumanBodyBones.RightHand,
	};

	/// <summary>
	/// Local position and rotation of a transform.
	/// </summary>
	[Serializable]
	public struct TransformData
	{
		public SerializedConfig.SerialVector3 position;
		public SerializedConfig.SerialQuaternion rotation;

		/// <summary>
		/// Relies on implicit conversions between the Unity types and the serial types, which also
		/// let playback pass these fields straight to Vector3.Lerp and Quaternion.Slerp.
		/// </summary>
		public TransformData(Vector3 _position, Quaternion _rotation)
		{
			position = _position;
			rotation = _rotation;
		}

		public TransformData(Transform _transform)
		{
			position = _transform.localPosition;
			rotation = _transform.localRotation;
		}

		/// <summary>
		/// Writes seven floats (28 bytes): position x, y, z, then rotation x, y, z, w. Deserialize
		/// must read in exactly this order.
		/// </summary>
		public void Serialize(BinaryWriter stream) 
		{
			stream.Write(position.x);
			stream.Write(position.y);
			stream.Write(position.z);
			
			stream.Write(rotation.x);
			stream.Write(rotation.y);
			stream.Write(rotation.z);
			stream.Write(rotation.w);
		}

		/// <summary>
		/// C# evaluates arguments left to right, so the reads consume the floats in the order
		/// Serialize wrote them.
		/// </summary>
		public static TransformData Deserialize(BinaryReader stream)
		{
			return new TransformData() {
				position = new SerializedConfig.SerialVector3(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()),
				rotation = new SerializedConfig.SerialQuaternion(stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle(), stream.ReadSingle()),
			};
		}
	}

	/// <summary>
	/// Blendshape values for a single renderer.
	/// </summary>
	[Serializable]
	public struct BlendshapeData
	{
		/// <summary>
		/// Used as the key into the renderers dictionary built in Start, so it must match a path
		/// found on the current avatar.
		/// </summary>
		public string renderer; // Path in hierarchy
		public float[] morphValues; // Blendshape values
		
		public BlendshapeData(string rendererName, float[] morphValues)
		{
			renderer = rendererName;
			this.morphValues = morphValues;
		}

		/// <summary>
		/// Captures one weight per blendshape of the shared mesh; index i in morphValues is the
		/// blendshape index used again by SetBlendshapeData.
		/// </summary>
		public BlendshapeData(SkinnedMeshRenderer renderer, string rendererName)
		{
			this.renderer = rendererName;
			morphValues = new float[renderer.sharedMesh.blendShapeCount];
			for(int i = 0; i < morphValues.Length; i++) {
				morphValues[i] = renderer.GetBlendShapeWeight(i);
			}
		}

		/// <summary>
		/// The renderer is stored as an integer from the index table SaveMotion writes first. A
		/// path missing from renderIndexes throws KeyNotFoundException.
		/// </summary>
		public void Serialize(BinaryWriter stream, Dictionary<string, int> renderIndexes)
		{
			stream.Write(renderIndexes[renderer]);
			
			stream.Write(morphValues.Length);
			Array.ForEach(morphValues, (f) => {
				stream.Write(f);
			});
		}

		/// <summary>
		/// An index absent from the table read by LoadMotion throws KeyNotFoundException. That is
		/// not an end-of-stream error, so LoadMotion reports it in its error window.
		/// </summary>
		public static BlendshapeData Deserialize(BinaryReader stream, Dictionary<int, string> renderIndexes)
		{
			BlendshapeData result = new BlendshapeData();

			result.renderer = renderIndexes[stream.ReadInt32()];

			result.morphValues = new float[stream.ReadInt32()];
			for(int i = 0; i < result.morphValues.Length; i++) {
				result.morphValues[i] = stream.ReadSingle();
			}
			return result;
		}
	}
	
	/// <summary>
	/// Bundle of data for a single frame.
	/// </summary>
	[Serializable]
	public struct MotionFrame
	{
		/// <summary>
		/// Not written by Serialize, so frames read from a file keep the default 0.
		/// </summary>
		public int number; // Frame number
		public float[] poseMuscles; // Source for humanoid bones
		public TransformData[] boneData; // Dynamic bones
		public TransformData rootData; // Avatar root
		public BlendshapeData[] blendshapeData; // Blendshapes
		
		/// <summary>
		/// Muscles are copied so later changes to the pose's array cannot alter the stored frame.
		/// The other arrays are kept by reference.
		/// </summary>
		public MotionFrame(int number, HumanPose pose, TransformData[] boneData, TransformData rootData, BlendshapeData[] blendshapeData)
		{
			this.number = number;
			poseMuscles = new float[pose.muscles.Length];
			Array.Copy(pose.muscles, poseMuscles, pose.muscles.Length);
			this.boneData = boneData;
			this.rootData = rootData;
			this.blendshapeData = blendshapeData;
		}

		/// <summary>
		/// Layout: muscle count and floats, bone count and transforms, root transform, then
		/// blendshape entry count and entries. There is no frame number and no end marker.
		/// </summary>
		public void Serialize(BinaryWriter stream, Dictionary<string, int> renderIndexes)
		{
			stream.Write(poseMuscles.Length);
			Array.ForEach(poseMuscles, (f) => {
				stream.Write(f);
			});
			
			stream.Write(boneData.Length);
			Array.ForEach(boneData, (td) => {
				td.Serialize(stream);
			});

			rootData.Serialize(stream);
			
			stream.Write(blendshapeData.Length);
			Array.ForEach(blendshapeData, (bd) => {
				bd.Serialize(stream, renderIndexes);
			});
		}
		
		/// <summary>
		/// If the stream ends partway through a frame, the exception escapes before the frame is
		/// returned, so LoadMotion drops that partial frame.
		/// </summary>
		public static MotionFrame Deserialize(BinaryReader stream, Dictionary<int, string> renderIndexes)
		{
			MotionFrame result = new MotionFrame();

			result.poseMuscles = new float[stream.ReadInt32()];
			for (int i = 0; i < result.poseMuscles.Length; i++)
			{
				result.poseMuscles[i] = stream.ReadSingle();
			}

			result.boneData = new TransformData[stream.ReadInt32()];
			for (int i = 0; i < result.boneData.Length; i++)
			{
				result.boneData[i] = TransformData.Deserialize(stream);
			}

			result.rootData = TransformData.Deserialize(stream);

			result.blendshapeData = new BlendshapeData[stream.ReadInt32()];
			for(int i = 0; i < result.blendshapeData.Length; i++) {
				result.blendshapeData[i] = BlendshapeData.Deserialize(stream, renderIndexes);
			}
			return result;
		}
	}

	// Current recording
	List<MotionFrame> savedMotion;
	bool recording = false;
	
	// Current playback
	bool playback = false;
	float startTime;
	/// <summary>
	/// Frame index derived from elapsed time. Recording starts it at -1 and playback at 0.
	/// </summary>
	int currentFrame;

	// Required components
	Transform avatarRoot;
	Animator animator;
	HumanPoseHandler handler;
	Transform rootTransform;
	DynamicBone[] dynamicBones;
	VRM.VRMSpringBone[] springBones;
	
    /// <summary>
    /// Sorted by object name so their order, and therefore their slots after the humanoid bones in
    /// boneData, is repeatable for the same avatar.
    /// </summary>
    Transform[] additionalTransforms; // Transforms in humanoid metarig the animator doesn't record
    Dictionary<string, SkinnedMeshRenderer> renderers; // Renderers (blendshapes)

	// Controls which parts get replayed
	public bool replayEyes { set; get; }
	public bool replayHands { set; get; }
	public bool replayExpressions { set; get; }

	// Delay per frame (60 fps)
	public float frameDelay = 1f / 60f;

	// Event called when playback stops automatically
	public UnityEvent onPlayStopEvent;
	
	// Called when motion is loaded from file
	public UnityEvent onLoadMotionEvent;

	// Whether we started playing the motion
	public bool playing
	{
		get
		{
			return playback;
		}
	}

	// Awake is called when the script instance is being loaded
	void Awake()
	{
		// Assigning new events here drops any listeners set in the inspector; listeners must be
		// added in code after Awake.
		onPlayStopEvent = new UnityEvent();
		onLoadMotionEvent = new UnityEvent();
	}
	
	// Start is called on the frame when a script is enabled just before any of the Update methods are called the first time
	void Start()
	{
		// Requires LoadAvatar.avatarIk to exist and carry an Animator before this component
		// starts.
		animator = LoadAvatar.avatarIk.GetComponent<Animator>();
		
		handler = new HumanPoseHandler(animator.avatar, animator.transform);
		rootTransform = LoadAvatar.avatarIk.references.root;
		dynamicBones = animator.GetComponentsInChildren<DynamicBone>();
		springBones = animator.GetComponentsInChildren<VRM.VRMSpringBone>();

		replayEyes = true;
		replayHands = true;
		replayExpressions = true;

		additionalTransforms = LoadAvatar.avatarIk.GetComponentsInChildren<RootMotion.FinalIK.TwistRelaxer>()
			.Select(t => t.transform)
			.OrderBy(t => t.gameObject.name)
			.ToArray();

		avatarRoot = LoadAvatar.avatarIk.transform;
		SkinnedMeshRenderer[] renderers = LoadAvatar.avatarIk.GetComponentsInChildren<SkinnedMeshRenderer>();
		this.renderers = new Dictionary<string, SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer renderer in renderers) {
			// Keys are paths relative to the avatar root; a second renderer with the same path
			// replaces the first.
			this.renderers[GeneralUtil.GetObjectPath(renderer.transform, avatarRoot)] = renderer;
		}
	}

	// Util to retrieve all transforms for humanoid bones
	TransformData[] GetHumanoidTransforms()
	{
		// The first bonesToRecord.Length slots follow that array's order; the rest hold the
		// additional transforms. A bone the avatar lacks leaves its slot as a default
		// TransformData.
		TransformData[] result = new TransformData[bonesToRecord.Length + additionalTransforms.Length];
		for (int i = 0; i < result.Length; i++)
		{
			Transform t;
			if (i < bonesToRecord.Length)
			{
				t = animator.GetBoneTransform(bonesToRecord[i]);
			} else
			{
				t = additionalTransforms[i - bonesToRecord.Length];
			}
			if (t != null)
			{
				result[i] = new TransformData(t.localPosition, t.localRotation);
			}
		}
		return result;
	}

	// Sets humanoid bones' transforms (for use when muscles aren't available)
	void SetHumanoidTransforms(TransformData[] transformData, TransformData[] transformDataNext, float rate)
	{
		// Uses the same slot mapping as GetHumanoidTransforms, so both arrays must come from that
		// layout with at least as many entries as transformData.
		for (int i = 0; i < transformData.Length; i++)
		{
			Transform b;
			if (i < bonesToRecord.Length)
			{
				b = animator.GetBoneTransform(bonesToRecord[i]);
			}
			else
			{
				b = additionalTransforms[i - bonesToRecord.Length];
			}
			if (b != null)
			{
				// rate 0 gives the current frame and 1 gives the next; for example, rate 0.25
				// moves a quarter of the way.
				b.localPosition = Vector3.Lerp(transformData[i].position, transformDataNext[i].position, rate);
				b.localRotation = Quaternion.Slerp(transformData[i].rotation, transformDataNext[i].rotation, rate);
			}
		}
	}
	
	// Util to retrieve blendshape data
	BlendshapeData[] GetBlendshapeData()
	{
		// Order follows dictionary enumeration. SetBlendshapeData pairs entries by position across
		// two frames, so it depends on that order staying the same.
		BlendshapeData[] result = new BlendshapeData[renderers.Count];
		int counter = 0;
		foreach(KeyValuePair<string, SkinnedMeshRenderer> entry in renderers) {
			result[counter] = new BlendshapeData(entry.Value, entry.Key);
			counter++;
		}
		return result;
	}

	// Sets blendhape values
	void SetBlendshapeData(BlendshapeData[] data, BlendshapeData[] dataNext, float rate)
	{
		for(int i = 0; i < data.Length; i++) {
			for(int y = 0; y < data[i].morphValues.Length; y++) {
				// y is the blendshape index; the current frame's array length bounds the loop, and
				// the next frame's array must be at least as long.
				renderers[data[i].renderer].SetBlendShapeWeight(y, Mathf.Lerp(data[i].morphValues[y], dataNext[i].morphValues[y], rate));
			}
		}
	}

	// LateUpdate is called every frame, if the Behaviour is enabled
	void LateUpdate()
	{
		if (recording)
		{
			// With frameDelay 1/60, 0.05 s elapsed gives frame 3. If a LateUpdate comes late, the
			// index can jump by more than one, yet only one frame is stored.
			int frame = Mathf.FloorToInt((Time.time - startTime) / frameDelay);
			if (frame > currentFrame)
			{
				currentFrame = frame;
				HumanPose pose = new HumanPose();
				handler.GetHumanPose(ref pose);

				savedMotion.Add(new MotionFrame(
					currentFrame,
					pose,
					GetHumanoidTransforms(),
					new TransformData(rootTransform),
					GetBlendshapeData()
				));
			}
		}
		else if (playback)
		{
			// For example, 0.0375 s at 1/60 gives 2.25: currentFrame becomes 2 and mod becomes
			// 0.25, the blend toward frame 3.
			float mod = (Time.time - startTime) / frameDelay;
			currentFrame = Mathf.FloorToInt(mod);
			mod -= currentFrame;
			// A next frame is needed for blending, so with 10 frames playback stops as soon as the
			// index reaches 9.
			if (currentFrame + 1 >= savedMotion.Count)
			{
				StopPlayback();
				onPlayStopEvent.Invoke();
			}
			else
			{
				HumanPose pose = new HumanPose();
				HumanPose newPose = new HumanPose();
				
				// Muscles are not blended; only the current frame's values are applied.
				newPose.muscles = savedMotion[currentFrame].poseMuscles;
				// When eye or hand replay is off, reads the live pose and keeps its values at the
				// fixed muscle ranges below instead of the recorded ones.
				if (!replayEyes || !replayHands)
				{
					handler.GetHumanPose(ref pose);
					// Copying first keeps those overwrites out of the stored frame's array.
					float[] tmp = new float[newPose.muscles.Length];
					Array.Copy(newPose.muscles, tmp, tmp.Length);
					newPose.muscles = tmp;
					
					if (!replayEyes)
					{
						for (int i = 15; i <= 18; i++)
						{
							newPose.muscles[i] = pose.muscles[i];
						}
					}
					if (!replayHands)
					{
						for (int i = 55; i <= 94; i++)
						{
							newPose.muscles[i] = pose.muscles[i];
						}
					}
				}
				// Applied before the bone transforms, so the recorded local transforms set next
				// take precedence for those bones.
				handler.SetHumanPose(ref newPose);

				SetHumanoidTransforms(
					savedMotion[currentFrame].boneData,
					savedMotion[currentFrame + 1].boneData,
					mod
				);

				rootTransform.localPosition = Vector3.Lerp(
					savedMotion[currentFrame].rootData.position,
					savedMotion[currentFrame + 1].rootData.position,
					mod
				);
				rootTransform.localRotation = Quaternion.Slerp(
					savedMotion[currentFrame].rootData.rotation,
					savedMotion[currentFrame + 1].rootData.rotation,
					mod
				);
				
				if(replayExpressions) {
					SetBlendshapeData(
						savedMotion[currentFrame].blendshapeData,
						savedMotion[currentFrame + 1].blendshapeData,
						mod
					);
				}
			}
		}
	}

	public void StartRecording()
	{
		recording = true;
		startTime = Time.time;
		currentFrame = -1; // Necessary as time is incremented before first frame
		savedMotion = new List<MotionFrame>();
		// Resets the physics chains so the recording does not start with them swinging.
		ResetPhysics();
	}

	public void StopRecording()
	{
		recording = false;
	}

	public void StartPlayback()
	{
		// Playback starts only when there is at least one frame; it then ends on its first update
		// unless there are at least two.
		if (savedMotion == null || savedMotion.Count == 0)
		{
			return;
		}
		// The IK component stays disabled until StopPlayback re-enables it.
		LoadAvatar.avatarIk.enabled = false;
		playback = true;
		startTime = Time.time;
		currentFrame = 0;
		HumanPose pose = new HumanPose();
		pose.muscles = savedMotion[0].poseMuscles;
		// Applies the first frame at once, before the first LateUpdate of playback.
		handler.SetHumanPose(ref pose);
		ResetPhysics();
	}

	public void StopPlayback()
	{
		playback = false;
		LoadAvatar.avatarIk.enabled = true;
	}

	// Make sure dynamic bones don't "whip" into their initial position
	public void ResetPhysics()
	{
		// Depends on the arrays filled in Start.
		foreach(DynamicBone bone in dynamicBones) {
			bone.ResetPosition();
		}
		foreach(VRM.VRMSpringBone bone in springBones) {
			bone.Setup(false);
		}
	}

	// Save current motion to disk
	public void SaveMotion()
	{
		// Refuses to save while recording or when nothing was recorded or loaded.
		if (recording || savedMotion == null)
			return;
		string filename = FileBrowser.SaveFile("Motion data", string.Empty, "motion", new ExtensionFilter[] { new ExtensionFilter("Motion", new string[] { "trmotion" }) });
		if (filename == null || filename.Length == 0)
			return;
		try
		{
			using (BinaryWriter stream = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write)))
			{
				// Header: each renderer path, written as a length-prefixed string, followed by its
				// index, then the "---" marker that ends the table.
				Dictionary<string, int> renderIndexes = new Dictionary<string, int>();
				int rendererCounter = 0;
				foreach(string key in renderers.Keys) {
					renderIndexes[key] = rendererCounter;
					stream.Write(key);
					stream.Write(rendererCounter);
					rendererCounter++;
				}
				stream.Write("---");
				// Frames are written back to back without a count, so the reader continues until
				// the stream ends.
				savedMotion.ForEach((m) => m.Serialize(stream, renderIndexes));
			}
		}
		catch (Exception e)
		{
			ErrorWindow.instance.DisplayErrorWindow(e.Message);
		}
	}

	// Load motion from disk
	public void LoadMotion()
	{
		// Refused during recording or playback, since both read savedMotion every frame.
		if (recording || playing)
		{
			return;
		}
		string filename = FileBrowser.OpenSingleFile("Motion data", string.Empty, new ExtensionFilter[] { new ExtensionFilter("Motion", new string[] { "trmotion" }) });
		if (filename == null || filename.Length == 0)
			return;
		try
		{
			using (BinaryReader stream = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
			{
				Dictionary<int, string> renderIndexes = new Dictionary<int, string>();
				string readData;
				// Reads path/index pairs until it reads the marker string.
				while((readData = stream.ReadString()) != "---") {
					renderIndexes[stream.ReadInt32()] = readData;
				}
				// Replaced before any frame is read, so an error other than end of stream leaves
				// the frames read so far in place.
				savedMotion = new List<MotionFrame>();
				try
				{
					// This loop ends only by exception; reaching the end of the stream is the
					// normal way out.
					while(true) {
						savedMotion.Add(MotionFrame.Deserialize(stream, renderIndexes));
					}
				}
				catch (EndOfStreamException)
				{
				}
			}
			// Raised only after the whole file has been read.
			onLoadMotionEvent.Invoke();
		}
		catch (Exception e)
		{
			// Any other failure, including a missing renderer index, is shown to the user prefixed
			// with "Error: ".
			ErrorWindow.instance.DisplayErrorWindow("Error: " + e.Message);
		}
	}
}
