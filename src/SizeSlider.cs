/*
 * Maps a linear mapping value to SizeManager height as value times 2, so 0.5 means scale 1, and
 * saves the height when the hand releases it.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class SizeSlider : MonoBehaviour
{
	public SizeManager manager;

	LinearMapping linearMapping;

	void Start()
	{
		linearMapping = GetComponent<LinearMapping>();
		linearMapping.value = manager.Height / 2.0f;
	}

	protected virtual void HandAttachedUpdate(Hand hand)
	{
		manager.SetScale(linearMapping.value * 2.0f, manager.Length);
	}

	void OnDetachedFromHand(Hand hand)
    {
		ConfigSaver.instance.configuration.heightScale = manager.Height;
		ConfigSaver.instance.SaveConfig();
	}

}
