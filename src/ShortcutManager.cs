/*
 * Binds keyboard keys and SteamVR boolean actions to application commands, avatar expressions and
 * hand gestures, and triggers them every frame. Three lists hold the application, expression and
 * gesture shortcuts, and a CombinedList joins them in that order, so Update and serialization walk
 * one sequence. Setup waits for the first Update: the application shortcuts are built, the
 * expression and gesture lists are synced with the avatar's blend shape clips and the hand pose
 * manager's gestures, and saved bindings are then applied from the configuration. Timed shortcuts
 * ramp a 0 to 1 rate that becomes the expression or gesture weight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using VRM;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;

public class ShortcutManager : MonoBehaviour
{
	//SteamVR action
	public SteamVR_Action_Boolean[] actions;
	//This class is a singleton
	private static ShortcutManager singleton;

	private ExpressionLipSync expressionLipSync;

	private EventSystem system;

	//action key value for shortcuts
	public KeyCode playKey;
	public KeyCode stopKey;
	public KeyCode recordKey;
	public KeyCode stopRecordKey;
	public KeyCode calibrateKey;

	private Calibrator calibrator;
	private CameraPositionManager cameraManager;
	private AudioShortcut audioManagement;
	private MotionManager motionManager;
	private BlendShapeManager blendShapeManager;
	private HandPoseManager handPoseManager;

	//list of expression based shortcuts
	List<Shortcut> expressionShortcuts;
	//list of hand gesture based shortcuts
	List<Shortcut> gestureShortcuts;

	VRMBlendShapeProxy blendShapeProxy;

	CombinedList<Shortcut> shortcuts;

	public UnityEvent onExpressionShortcutsChanged;
	public UnityEvent onGestureShortcutsChanged;

	public List<Shortcut> applicationShortcuts;
	bool initDone;

	/// <summary>
	/// The constructor sets the singleton, so the last ShortcutManager constructed is the one
	/// ActionKey reads actions from.
	/// </summary>
	ShortcutManager()
	{
		singleton = this;
	}

	public static ShortcutManager instance
	{
		get
		{
			return singleton;
		}
	}

	/// <summary>
	/// When true, Update still calls OnInactive on every shortcut, so timed shortcuts ramp back
	/// down instead of freezing at their current weight.
	/// </summary>
	public bool shortcutDisabled { get; set; } //Should shortcut be disabled ?

	public ExpressionShortcut[] expressionShortcutArray //Expression for binding UI
	{
		get
		{
			// Builds a new array on each call; the cast holds because only ExpressionShortcut
			// instances are ever added to this list.
			return expressionShortcuts.Cast<ExpressionShortcut>().ToArray();
		}
	}
	public GestureShortcut[] gestureShortcutArray //Gesture for binding UI
	{
		get
		{
			return gestureShortcuts.Cast<GestureShortcut>().ToArray();
		}
	}

	/// <summary>
	/// Only gathers references and creates the empty lists; the content is built later, in
	/// Initialize. The CombinedList wraps these same list objects, so later additions and removals
	/// show through it.
	/// </summary>
	void Awake()
	{
		calibrator = GetComponent<Calibrator>();
		cameraManager = GetComponent<CameraPositionManager>();
		system = FindObjectOfType<EventSystem>();
		audioManagement = FindObjectOfType<AudioShortcut>();
		motionManager = GetComponent<MotionManager>();
		blendShapeManager = GetComponent<BlendShapeManager>();
		handPoseManager = GetComponent<HandPoseManager>();

		applicationShortcuts = new List<Shortcut>();
		expressionShortcuts = new List<Shortcut>();
		gestureShortcuts = new List<Shortcut>();

		// LoadAvatar.avatarIk must already be assigned when Awake runs.
		blendShapeProxy =  LoadAvatar.avatarIk.GetComponent<VRMBlendShapeProxy>();

		// This order fixes both the order in which Update processes shortcuts and their order in
		// the saved array.
		shortcuts = new CombinedList<Shortcut>(applicationShortcuts, expressionShortcuts, gestureShortcuts);

		expressionLipSync = FindObjectOfType<ExpressionLipSync>();
	}

	private void Initialize()
	{
		if(initDone)
		{
			return;
		}
			
		// Set before the work, so Initialize runs at most once even though Update calls it while
		// the flag is false.
		initDone = true;

		InitApplicationShortcuts(); //Create application shortcuts

		//Initialize expression and gesture shortcut
		UpdateExpressionShortcut();
		UpdateGestureShortcut();
		// Rebuilds the gesture list whenever the hand pose manager raises this event; the
		// expression list has no such hook here.
		handPoseManager.gestureChangedEvent.AddListener(UpdateGestureShortcut);

		// Must come after the lists are filled, because saved bindings are applied only to
		// shortcuts that already exist.
		LoadConfig();
	}

	/// <summary>
	/// playKey and stopKey are each bound to two shortcuts, so a single press of playKey both
	/// toggles audio and starts motion playback. Labels also serve as config ids in LoadConfig, so
	/// renaming one loses its saved binding.
	/// </summary>
	private void InitApplicationShortcuts()
    {
		applicationShortcuts.Add(new ActionShortcut(() => audioManagement.PlayPause() , "Play/Pause audio", new ActionKey(playKey)));
		applicationShortcuts.Add(new ActionShortcut(() => audioManagement.Stop(), "Stop audio", new ActionKey(stopKey)));

		applicationShortcuts.Add(new ActionShortcut(() => motionManager.StartPlayback(), "Play motion", new ActionKey(playKey)));
		applicationShortcuts.Add(new ActionShortcut(() => motionManager.StopPlayback(), "Stop motion", new ActionKey(stopKey)));
		applicationShortcuts.Add(new ActionShortcut(() => motionManager.StartRecording(), "Start motion record", new ActionKey(recordKey)));
		applicationShortcuts.Add(new ActionShortcut(() => motionManager.StopRecording(), "Stop motion record", new ActionKey(stopRecordKey)));

		applicationShortcuts.Add(new ActionShortcut(() => calibrator.Calibrate(0), "Calibrate", new ActionKey(calibrateKey)));

		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(0), "Camera position 1", new ActionKey(KeyCode.Alpha1)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(1), "Camera position 2", new ActionKey(KeyCode.Alpha2)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(2), "Camera position 3", new ActionKey(KeyCode.Alpha3)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(3), "Camera position 4", new ActionKey(KeyCode.Alpha4)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(4), "Camera position 5", new ActionKey(KeyCode.Alpha5)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(5), "Camera position 6", new ActionKey(KeyCode.Alpha6)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(6), "Camera position 7", new ActionKey(KeyCode.Alpha7)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(7), "Camera position 8", new ActionKey(KeyCode.Alpha8)));
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(8), "Camera position 9", new ActionKey(KeyCode.Alpha9)));
		// Alpha1 to Alpha9 map to positions 0 to 8, and Alpha0 maps to position 9.
		applicationShortcuts.Add(new ActionShortcut(() => cameraManager.LoadPosition(9), "Camera position 10", new ActionKey(KeyCode.Alpha0)));
	}

	/// <summary>
	/// Adds a shortcut for each clip that has none yet and is not a lip sync viseme, with no key,
	/// hold on and an instant change time, then drops shortcuts whose key is no longer among the
	/// clips. Existing shortcuts keep their bindings.
	/// </summary>
	public void UpdateExpressionShortcut()
	{
		HashSet<BlendShapeKey> presentKeys = new HashSet<BlendShapeKey>();

		foreach(BlendShapeClip blendShape in blendShapeProxy.BlendShapeAvatar.Clips)
		{
			BlendShapeKey blendShapeKey = new BlendShapeKey(blendShape.BlendShapeName, blendShape.Preset);
			// Any scans the whole list, so each clip costs one pass over the current expression
			// shortcuts.
			if (!expressionShortcuts.Any(s => (s as ExpressionShortcut).MatchKey(blendShapeKey)) && !expressionLipSync.visemeKeys.Contains(blendShapeKey))
			{
				expressionShortcuts.Add(new ExpressionShortcut(blendShapeManager, blendShapeKey, new ActionKey(), true, 0.0f));
			}

			presentKeys.Add(blendShapeKey);
		}

		expressionShortcuts.RemoveAll(s => !presentKeys.Contains((s as ExpressionShortcut).blendShapeKey));

		// Raised even when nothing changed, so listeners always refresh.
		onExpressionShortcutsChanged.Invoke();
	}

	/// <summary>
	/// Each gesture except the default gets two shortcuts, one for the left hand and one for the
	/// right. Matching is by name only, so if either side exists, neither is added again.
	/// </summary>
	public void UpdateGestureShortcut()
	{
		HashSet<string> presentKeys = new HashSet<string>();

		foreach (Gesture gesture in handPoseManager)
		{
			// The default gesture is also kept out of presentKeys, so any shortcut for it is
			// removed below.
			if (handPoseManager.DefaultGesture == gesture)
			{
				continue;
			}

			if (!gestureShortcuts.Any(s => (s as GestureShortcut).MatchName(gesture.name)))
			{
				gestureShortcuts.Add(new GestureShortcut(gesture, HandPoseManager.HandSide.Left, handPoseManager));
				gestureShortcuts.Add(new GestureShortcut(gesture, HandPoseManager.HandSide.Right, handPoseManager));
			}

			presentKeys.Add(gesture.name);
		}

		gestureShortcuts.RemoveAll(s => !presentKeys.Contains((s as GestureShortcut).GestureName));

		onGestureShortcutsChanged.Invoke();
	}

	/// <summary>
	/// With no config file, seeds the configuration with the current defaults without writing it to
	/// disk. Single throws InvalidOperationException on zero or on several matches; the catch
	/// leaves that shortcut at its default, so a duplicated id in the saved data is ignored.
	/// </summary>
	private void LoadConfig()
	{
		if(!ConfigSaver.instance.ConfigExists)
		{
			ConfigSaver.instance.configuration.shortcuts = GetShortcutsSerialized();
			return;
		}

		SerializedConfig.ShortcutSerialized[] shortcutsData = ConfigSaver.instance.configuration.shortcuts;

		if (shortcutsData == null)
		{
			return;
		}

		foreach(Shortcut shortcut in applicationShortcuts)
		{
			try
			{
				SerializedConfig.ShortcutSerialized configuration = shortcutsData.Single(s => s.type == SerializedConfig.ShortcutType.Application && s.id == shortcut.label);
				shortcut.key = configuration.key;
			}
			catch(InvalidOperationException)
			{

			}
		}

		foreach (Shortcut shortcut in expressionShortcuts)
		{
			try
			{
				// Expression entries match on blendShapeKey.ToString(), the same id that Serialize
				// writes.
				SerializedConfig.ShortcutSerialized configuration = shortcutsData.Single(s => s.type == SerializedConfig.ShortcutType.Expression && (shortcut as ExpressionShortcut).blendShapeKey.ToString() == s.id);
				shortcut.key = configuration.key;
				(shortcut as TimedShortcut).changeTime = configuration.changeTime;
			}
			catch (InvalidOperationException)
			{

			}
		}

		foreach (Shortcut shortcut in gestureShortcuts)
		{
			try
			{
				// Gesture entries match on SerialID, for example "Name|Left", so each hand side
				// keeps its own binding.
				SerializedConfig.ShortcutSerialized configuration = shortcutsData.Single(s => s.type == SerializedConfig.ShortcutType.Gesture && (shortcut as GestureShortcut).SerialID() == s.id);
				shortcut.key = configuration.key;
				(shortcut as TimedShortcut).changeTime = configuration.changeTime;
			}
			catch (InvalidOperationException)
			{

			}
		}
	}

	public void SaveConfig()
	{
		// Replaces the whole saved shortcut array with the current state of all three lists before
		// writing.
		ConfigSaver.instance.configuration.shortcuts = GetShortcutsSerialized();
		ConfigSaver.instance.SaveConfig();
	}

	void Update()
	{
		if (!initDone)
		{
			Initialize();
		}
		
		//Do not check if an InputField is selected
		if(system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<InputField>() != null)
		{
			// Returning here skips OnInactive too, so timed shortcuts keep their current weight
			// while text is being typed.
			return;
		}

		foreach(Shortcut shortcut in shortcuts)
		{
			// Hold shortcuts stay active for every frame the key is down. The others fire only on
			// the frame the key goes down, and OnInactive runs on every other frame.
			if (shortcut.hold)
			{
				if (!shortcutDisabled && shortcut.key.IsPress())
				{
					shortcut.OnActive();
				}
				else
				{
					shortcut.OnInactive();
				}
			}
			else if(!shortcutDisabled && shortcut.key.IsPressDown())
			{
				shortcut.OnActive();
			}
			else
			{
				shortcut.OnInactive();
			}
		}
	}

	public SerializedConfig.ShortcutSerialized[] GetShortcutsSerialized()
    {
		// Count is the sum of the three list sizes, which matches the number of items the
		// enumeration yields.
		SerializedConfig.ShortcutSerialized[] serializedShortcuts = new SerializedConfig.ShortcutSerialized[shortcuts.Count];

		int i = 0;
		foreach (Shortcut shortcut in shortcuts)
		{
			serializedShortcuts[i] = shortcut.Serialize();
			i++;
		}

		return serializedShortcuts;
	}

	//Data type for action shortcuts
	[Serializable]
	public struct ActionKey //data type that represent a key
	{
		/// <summary>
		/// Zero means unbound; otherwise this is a one-based index into instance.actions and must
		/// not exceed its length.
		/// </summary>
		public int vrAction;
		public SteamVR_Input_Sources vrSource;
		public KeyCode keyboardKey;

		public ActionKey(KeyCode keyboardKey)
        {
			this.keyboardKey = keyboardKey;
			vrAction = 0;
			vrSource = SteamVR_Input_Sources.Any;
		}

		public ActionKey(SteamVR_Input_Sources vrSource, int actionId)
        {
			vrAction = actionId;
			this.vrSource = vrSource;
			keyboardKey = KeyCode.None;
        }

		/// <summary>
		/// A keyboard key takes precedence over a VR action; for example, source LeftHand with
		/// action 2 gives "LeftHand Expression2".
		/// </summary>
		public string label
        {
			get
            {
				if(keyboardKey != KeyCode.None)
                {
					return keyboardKey.ToString();
                }
				else if(vrAction != 0)
                {
					return vrSource.ToString() + " Expression" + vrAction;
                }

				return "None";
            }
        }

		/// <summary>
		/// Checks the keyboard first, then the VR action, and returns false when neither is bound;
		/// IsPressUp and IsPress follow the same order.
		/// </summary>
		public bool IsPressDown()
        {
			if(keyboardKey != KeyCode.None)
            {
				return Input.GetKeyDown(keyboardKey);
            }
			else if(vrAction != 0)
            {
				return instance.actions[vrAction-1].GetStateDown(vrSource);
            }

			return false;
        }

		public bool IsPressUp()
        {
			if (keyboardKey != KeyCode.None)
			{
				return Input.GetKeyUp(keyboardKey);
			}
			else if (vrAction != 0)
			{
				return instance.actions[vrAction- 1].GetStateUp(vrSource);
			}

			return false;
		}

		public bool IsPress()
        {
			if (keyboardKey != KeyCode.None)
			{
				return Input.GetKey(keyboardKey);
			}
			else if (vrAction != 0)
			{
				return instance.actions[vrAction - 1].GetState(vrSource);
			}

			return false;
		}

		public bool IsEmpty()
        {
			return keyboardKey == KeyCode.None && vrAction == 0;
        }
	}

	//Shortcut base class
	public abstract class Shortcut
    {
		public ActionKey key;
		/// <summary>
		/// Chooses whether Update tests IsPress (held) or IsPressDown (single trigger).
		/// </summary>
		public bool hold;
		public string label;

		public abstract void OnActive();

		/// <summary>
		/// Called on every frame the shortcut is not active, so overrides must be cheap.
		/// </summary>
		public virtual void OnInactive() { }

		public abstract SerializedConfig.ShortcutSerialized Serialize();
	};

	//Shortcut that change over time
	public abstract class TimedShortcut : Shortcut
    {
		/// <summary>
		/// Seconds for a full ramp between 0 and 1; zero makes changes instant.
		/// </summary>
		public float changeTime;
		protected float rate;

		/// <summary>
		/// With changeTime 0.5 and a deltaTime of 0.02, each frame adds 0.04, so the rate reaches 1
		/// after 25 frames. UpdateRate keeps running once the rate reaches 1.
		/// </summary>
		public override void OnActive()
        {
			if (changeTime == 0.0f)
			{
				rate = 1.0f;
			}
			else if(rate < 1.0f)
			{
				rate = Mathf.Min(1.0f, rate + (Time.deltaTime / changeTime));
			}

			UpdateRate();
        }

		public override void OnInactive()
		{
			// Returning early at zero stops idle shortcuts from pushing a zero weight every frame.
			if(rate == 0.0f)
			{
				return;
			}
			else if(changeTime == 0.0f)
			{
				rate = 0.0f;
			}
			else if(rate > 0.0f)
			{
				rate = Mathf.Max(0.0f, rate - (Time.deltaTime / changeTime));
			}

			UpdateRate();
		}

		protected abstract void UpdateRate();
	};

	//Shortcut for expression
	public class ExpressionShortcut : TimedShortcut
    {
		BlendShapeManager blendShapeManager;
		BlendShapeKey expressionKey;

		public ExpressionShortcut(BlendShapeManager blendShapeManager, BlendShapeKey expressionKey, ActionKey key, bool hold, float changeTime)
		{
			this.blendShapeManager = blendShapeManager;
			this.expressionKey = expressionKey;
			this.key = key;
			this.changeTime = changeTime;
			this.hold = hold;
			label = expressionKey.ToString();
		}

		/// <summary>
		/// Equality and the hash both depend only on the blend shape key, so they stay consistent.
		/// </summary>
		public override bool Equals(object obj)
		{
			ExpressionShortcut other = obj as ExpressionShortcut;

			return other != null && this.expressionKey.Equals(other.expressionKey);
		}

		public override int GetHashCode()
		{
			return -1173503582 + EqualityComparer<BlendShapeKey>.Default.GetHashCode(expressionKey);
		}

		protected override void UpdateRate()
		{
			// The ramped rate is passed straight on as the expression weight.
			blendShapeManager.ApplyExpression(expressionKey, rate);
		}

		public BlendShapeKey blendShapeKey
        {
			get
            {
				return expressionKey;
			}
        }

		public bool MatchKey(BlendShapeKey k)
        {
			return expressionKey.Equals(k);
        }

		public override SerializedConfig.ShortcutSerialized Serialize()
        {
			return new SerializedConfig.ShortcutSerialized(SerializedConfig.ShortcutType.Expression, expressionKey.ToString(), key, changeTime);
        }
	};

	//Shortcut for hands gesture
	public class GestureShortcut : TimedShortcut
    {
		Gesture gesture;
		HandPoseManager handPoseManager;
		HandPoseManager.HandSide side;

		/// <summary>
		/// Hold is forced on; the key starts empty and changeTime starts at zero (instant) until
		/// LoadConfig restores saved values.
		/// </summary>
		public GestureShortcut(Gesture _gesture, HandPoseManager.HandSide _side, HandPoseManager _handPoseManager)
        {
			gesture = _gesture;
			handPoseManager = _handPoseManager;
			side = _side;
			label = String.Format("{0}[{1}]", gesture.name, side.ToString());
			hold = true;
        }
		
		public string GestureName
        {
			get
            {
				return gesture.name;
            }
        }

		public override bool Equals(object obj)
		{
			GestureShortcut other = obj as GestureShortcut;

			return other != null && EqualityComparer<Gesture>.Default.Equals(this.gesture, other.gesture) && this.side == other.side;
		}

		public override int GetHashCode()
		{
			var hashCode = -905899502;
			hashCode = hashCode * -1521134295 + EqualityComparer<Gesture>.Default.GetHashCode(gesture);
			hashCode = hashCode * -1521134295 + side.GetHashCode();
			return hashCode;
		}

		protected override void UpdateRate()
        {
			// Nothing is sent at zero rate, so a released gesture stops being applied.
			if (rate > 0.0f)
			{
				handPoseManager.ApplyGesture(side, gesture, rate);
			}
		}

		public bool MatchName(string otherName)
        {
			return gesture.name.Equals(otherName);
		}

		public string SerialID()
        {
			return String.Format("{0}|{1}", gesture.name, side.ToString());
		}

		public override SerializedConfig.ShortcutSerialized Serialize()
		{
			return new SerializedConfig.ShortcutSerialized(SerializedConfig.ShortcutType.Gesture, SerialID(), key, changeTime);
		}
	};

	/// <summary>
	/// Fires its action once per key press; OnInactive is the base no-op and the change time is
	/// saved as zero.
	/// </summary>
	public class ActionShortcut : Shortcut
    {
		Action action;

		public ActionShortcut(Action action, string label, ActionKey defaultKey)
        {
			this.action = action;
			this.label = label;
			key = defaultKey;
			hold = false;
        }

        public override void OnActive()
        {
			action.Invoke();
        }

        public override SerializedConfig.ShortcutSerialized Serialize()
        {
			return new SerializedConfig.ShortcutSerialized(SerializedConfig.ShortcutType.Application, label, key, 0.0f);
        }
    };

	/// <summary>
	/// A read-only view over several lists. Add, Clear and Remove throw, so changes go to the
	/// underlying lists directly, and the view sees them at once.
	/// </summary>
	public class CombinedList<T> : ICollection<T>
	{
		IList<T>[] lists;

		public CombinedList(params IList<T>[] inputLists)
        {
			this.lists = inputLists;
        }

        public int Count => lists.Sum(l => l.Count);

        public bool IsReadOnly => true;

        public void Add(T item)
        {
			throw new NotSupportedException();
        }

        public void Clear()
        {
			throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
			return lists.Any(l => l.Contains(item));
		}

        /// <summary>
        /// Writes one slot per item from arrayIndex on; the array must have room for Count items.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
			foreach (T item in this)
			{
				array[arrayIndex++] = item;
			}
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new CombinedEnumerator(lists);
        }

        public bool Remove(T item)
        {
			throw new NotSupportedException();
        }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new CombinedEnumerator(lists);
		}

		public struct CombinedEnumerator : IEnumerator<T>
		{
			IList<T>[] lists;
			int currentList;
			int currentId;

			public CombinedEnumerator(IList<T>[] lists)
			{
				this.lists = lists;
				currentId = -1;
				currentList = 0;
			}

			public T Current
			{
				get
				{
					// Returns default(T) once the enumerator has run past the last list.
					if (currentList < lists.Length && currentId < lists[currentList].Count)
					{
						return lists[currentList][currentId];
					}

					return default(T);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public void Dispose()
			{

			}

			/// <summary>
			/// Skips empty lists in the do-while. For lists of sizes 2, 0 and 1 it yields A[0],
			/// A[1] and C[0], then returns false when currentList reaches 3.
			/// </summary>
			public bool MoveNext()
			{
				currentId++;

				if (currentId >= lists[currentList].Count)
				{
					do
					{
						currentList++;
						currentId = 0;
					} while (currentList < lists.Length && lists[currentList].Count == 0);

					if (currentList >= lists.Length)
					{
						return false;
					}
				}

				return true;
			}

			public void Reset()
			{
				currentId = -1;
				currentList = 0;
			}
		}
	}
};
