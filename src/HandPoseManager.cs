/*
 * Keeps the saved gesture list and blends the gesture requests of each frame into the finger
 * muscles of the loaded avatar. Adding, replacing or deleting a gesture writes the list and the
 * default index back through ConfigSaver, then raises gestureChangedEvent. During a frame, callers
 * pass weighted gestures for each hand to ApplyGesture. LateUpdate mixes those requests with the
 * default gesture and writes 20 muscle values per hand into muscleSet. It then clears the requests
 * and pushes every stored muscle into the avatar's HumanPose. muscleSet is never emptied, so a
 * value set through SetMuscle or ChangeMuscle persists across frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class HandPoseManager : MonoBehaviour
{
    public enum HandSide
    {
        Left,
        Right
    }

    /// <summary>
    /// Order matters, because defaultGestureIndex and every index-based method address gestures by
    /// position in this list.
    /// </summary>
    private List<Gesture> gestureList;
    public int DefaultGestureIndex { get { return defaultGestureIndex; } }
    public Gesture DefaultGesture
    { get { return defaultGestureIndex == -1 ? null : gestureList[defaultGestureIndex]; } }

    public UnityEvent gestureChangedEvent;

    private struct TimedGesture
    {
        public Gesture gesture;
        public float changeTime;
        public float value;

        public TimedGesture(Gesture _gesture, float _changeTime, float _value)
        {
            gesture = _gesture;
            changeTime = _changeTime;
            value = _value;
        }
    }

    private struct Hand
    {
        public Dictionary<string, TimedGesture> activeGestures;
        public HashSet<string> triggeredGestures;
        /// <summary>
        /// Weight requested for each gesture in the current frame; LateUpdate consumes and clears
        /// it.
        /// </summary>
        public Dictionary<Gesture, float> gestureInfluences;
    }

    /// <summary>
    /// Slot 0 is the left hand and slot 1 the right, matching the integer values of HandSide used
    /// as indices.
    /// </summary>
    private Hand[] hands = new Hand[2];
    private HumanPoseHandler humanPoseHandler;
    private HumanPose pose;
    private Animator theAnimator;
    /// <summary>
    /// Keys are HumanPose muscle indices and values are the muscle settings copied into
    /// pose.muscles every LateUpdate.
    /// </summary>
    private Dictionary<int, float> muscleSet = new Dictionary<int, float>();
    private int defaultGestureIndex;

    public Vector3 debugPos;
    public Vector3 debugRot;

    void Awake()
    {
        gestureList = new List<Gesture>();
        for (int i = 0; i < hands.Length; i++)
        {
            hands[i].activeGestures = new Dictionary<string, TimedGesture>();
            hands[i].triggeredGestures = new HashSet<string>();
            hands[i].gestureInfluences = new Dictionary<Gesture, float>();
        }

        // Needs LoadAvatar.avatarIk to already hold the avatar's VRIK, because the pose handler is
        // bound to that avatar's Animator and transform.
        theAnimator = LoadAvatar.avatarIk.GetComponent<Animator>();
        humanPoseHandler = new HumanPoseHandler(theAnimator.avatar, LoadAvatar.avatarIk.transform);
        defaultGestureIndex = -1;

        gestureChangedEvent = new UnityEvent();
    }

    void Start()
    {
        // Without a saved config, the config's default is set to -1, so the first ConfigSave
        // agrees with the empty list.
        if (ConfigSaver.instance.ConfigExists)
        {
            gestureList.AddRange(ConfigSaver.instance.configuration.gestures);
            defaultGestureIndex = ConfigSaver.instance.configuration.defaultGesture;
        }
        else
        {
            ConfigSaver.instance.configuration.defaultGesture = -1;
        }
    }

    public bool ContainsGesture(string name)
    {
        // Linear search by name; true if any gesture has that name.
        return gestureList.Find(x => x.name == name) != null;
    }

    public Gesture GetGesture(int i)
    {
        return gestureList[i];
    }

    public void AddGesture(Gesture gesture, bool setAsDefault = false)
    {
        gestureList.Add(gesture);

        // The new gesture is last, so its index is Count - 1.
        if (setAsDefault)
            defaultGestureIndex = gestureList.Count - 1;

        ConfigSave();
        gestureChangedEvent.Invoke();
    }

    public void ReplaceGesture(Gesture gesture, int index, bool setAsDefault = false)
    {
        gestureList[index] = gesture;

        if (setAsDefault)
            defaultGestureIndex = index;

        ConfigSave();
        gestureChangedEvent.Invoke();
    }

    public void DeleteGesture(int index)
    {
        // Indices above the removed slot shift down one, so the default is decremented to keep
        // pointing at the same gesture (default 3, delete 1 gives 2).
        if (defaultGestureIndex >= index)
            defaultGestureIndex--;
        gestureList.RemoveAt(index);

        ConfigSave();
        gestureChangedEvent.Invoke();
    }

    void ConfigSave()
    {
        // The whole array in the configuration is replaced before saving, so the saved order
        // matches the indices used here.
        ConfigSaver.instance.configuration.gestures = gestureList.ToArray();
        ConfigSaver.instance.configuration.defaultGesture = defaultGestureIndex;
        ConfigSaver.instance.SaveConfig();
    }

    public IEnumerator<Gesture> GetEnumerator()
    {
        return gestureList.GetEnumerator();
    }

    public Gesture[] GetGestureArray()
    {
        return gestureList.ToArray();
    }

    public void SetAllGesture(Gesture[] gestures, int defaultIndex)
    {
        // Appends to the current list and sets the index without calling ConfigSave or raising
        // gestureChangedEvent.
        gestureList.AddRange(gestures);
        defaultGestureIndex = defaultIndex;
    }

    public void SetPose()
    {
        // Pushes the pose struct as LateUpdate last left it.
        humanPoseHandler.SetHumanPose(ref pose);
    }

    public void ChangeMuscle(int muscle, float value)
    {
        // Accumulates: SetMuscle(60, 0.2) then ChangeMuscle(60, 0.3) leaves 0.5.
        if (!muscleSet.ContainsKey(muscle))
        {
            muscleSet[muscle] = value;
        }
        else
        {
            muscleSet[muscle] += value;
        }
    }

    public void SetMuscle(int muscle, float value)
    {
        muscleSet[muscle] = value;
    }

    public void SetGesture(Gesture gesture, bool right)
    {
        // The 20 values of a gesture go to muscles 55–74 for the left hand, or 75–94 for the
        // right.
        int offset = 55;
        if (right)
        {
            offset = 75;
        }

        for (int i = 0; i < gesture.muscles.Length; i++)
        {
            muscleSet[i + offset] = gesture.muscles[i];
        }
    }

    public void ApplyGesture(HandSide handSide, Gesture gesture, float influence)
    {
        // A zero weight creates no entry, so it cannot displace the default gesture.
        if (influence == 0)
        {
            return;
        }

        // Hand is a struct, so this is a copy, but it shares the dictionary reference, so writes
        // reach the stored hand.
        var activeHand = hands[(int)handSide];
        // The highest weight for a gesture wins within a frame: 0.4 then 0.7 keeps 0.7, and 0.7
        // then 0.4 also keeps 0.7.
        if (!activeHand.gestureInfluences.ContainsKey(gesture) || activeHand.gestureInfluences[gesture] < influence)
        {
            activeHand.gestureInfluences[gesture] = influence;
        }
    }

    void LateUpdate()
    {
        // One Gesture object serves both hands; a fresh muscles array per hand is needed because
        // SetGesture only copies the values out.
        Gesture processedGesture = new Gesture();
        for (int i = 0; i < 2; i++)
        {
            processedGesture.muscles = new float[20];
            float unusedWeight = 1.0f;

            foreach (var gestureInfluence in hands[i].gestureInfluences)
            {
                for (int j = 0; j < processedGesture.muscles.Length; j++)
                {
                    processedGesture.muscles[j] += gestureInfluence.Key.muscles[j] * gestureInfluence.Value;
                }
                unusedWeight -= gestureInfluence.Value;
            }

            // With a total weight below 1, the rest goes to the default gesture: one gesture at
            // 0.3 adds the default at 0.7. With no default, the hand just gets the partial blend.
            if (unusedWeight > 0)
            {
                if (defaultGestureIndex != -1)
                {
                    Gesture defaultGesture = gestureList[defaultGestureIndex];

                    for (int j = 0; j < processedGesture.muscles.Length; j++)
                    {
                        processedGesture.muscles[j] += defaultGesture.muscles[j] * unusedWeight;
                    }
                }
            }
            else if (unusedWeight < 0)
            {
                // With weights over 1, the blend is scaled back to a total of 1: 0.8 + 0.6 gives
                // unusedWeight -0.4, and the factor 1 / 1.4.
                float normalizeFix = 1 / (1 - unusedWeight);
                for (int j = 0; j < processedGesture.muscles.Length; j++)
                {
                    processedGesture.muscles[j] *= normalizeFix;
                }
            }
            SetGesture(processedGesture, i == 1);

            // Cleared every frame, so ApplyGesture must be called again each frame for a gesture
            // to stay applied.
            hands[i].gestureInfluences.Clear();
        }

        if (muscleSet.Count > 0)
        {
            // Reads the current pose first, so muscles missing from muscleSet keep their present
            // values.
            humanPoseHandler.GetHumanPose(ref pose);
            debugPos = pose.bodyPosition;
            // Pins the body at Vector3.up with no rotation; debugPos keeps the position from
            // before the pin for the gizmo.
            pose.bodyPosition = Vector3.up;
            pose.bodyRotation = Quaternion.identity;
            foreach (var muscle in muscleSet)
            {
                pose.muscles[muscle.Key] = muscle.Value;
            }
            humanPoseHandler.SetHumanPose(ref pose);
        }

    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(debugPos, 0.1f);
    }

    public Transform GetBone(HumanBodyBones bone)
    {
        return theAnimator.GetBoneTransform(bone);
    }

    public bool IsInit()
    {
        // Reads the Animator's "initialized" bool parameter.
        return theAnimator.GetBool("initialized");
    }
}
