using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VRM;

/// <summary>
/// Drives VRM blend shapes from Oculus Lipsync viseme weights.
/// </summary>
public class ExpressionLipSync : MonoBehaviour
{

	public BlendShapeKey[] visemeKeys;

	OVRLipSyncContextBase lipsyncContext;

	// Use this for initialization
	void Start ()
    {
		lipsyncContext = GetComponent<OVRLipSyncContextBase>();

		if (lipsyncContext == null)
		{
			Debug.Log("LipSyncContextMorphTarget.Start WARNING: No phoneme context component set to object");
		}
        //set the lipsync options
		else
		{
			lipsyncContext.Smoothing = SmoothAmount;
		}

		// With no keys assigned, each of the 15 slots takes its default viseme, or the fallback
		// preset when the avatar has no usable clip for it.
		if (visemeKeys == null || visemeKeys.Length == 0) {
            // initialize keys
            visemeKeys = new BlendShapeKey[15];
            for (int i = 0; i < defaultVisemes.Length; ++i)
            {
                var blendShape = blendShapeProxy.BlendShapeAvatar.GetClip(defaultVisemes[i]);
                if (blendShape == null
                    || (blendShape.Preset == BlendShapePreset.Unknown && string.IsNullOrEmpty(blendShape.BlendShapeName)))
                {
                    visemeKeys[i] = new BlendShapeKey(onMissingVisemes[i]);
                }
                else
                {
                    visemeKeys[i] = defaultVisemes[i];
                }
            }
        }
	}

    // Update is called once per frame
    void Update()
    {
        // We only need to process if there's a renderer to be posed ...
		if (lipsyncContext != null)
		{
			// Send data to renderer if it has been provided
			OVRLipSync.Frame frame = lipsyncContext.GetCurrentPhonemeFrame();
			if (frame != null)
			{
                // ここから VRM サポート
				Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();
				float option;
				// Viseme slot i reads frame.Visemes[i], so visemeKeys must keep the lipsync viseme
				// order.
				for (int i = 0; i < visemeKeys.Length; ++i)
				{
					// Several visemes may share one blend shape key; the largest amplified weight
					// is kept.
					if (!string.IsNullOrEmpty(visemeKeys[i].Name))
					{
						values.TryGetValue(visemeKeys[i], out option);

						// get max viseme amount
						var amount = frame.Visemes[i] * amplification;
						// Amplification is not clamped, so a value above 1 can push weights past
						// the usual range.
						if (amount > option)
						{
							values[visemeKeys[i]] = amount;
						}
					}
				}
                blendShapeProxy.SetValues(values);
            }
		}

    }


    public VRMBlendShapeProxy blendShapeProxy;
    public int SmoothAmount = 100;
    public float amplification = 1.0f;
    public BlendShapePreset[] onMissingVisemes = new BlendShapePreset[15];
    public BlendShapeKey[] defaultVisemes = new BlendShapeKey[15];

};
