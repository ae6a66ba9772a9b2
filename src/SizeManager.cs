/*
 * Holds two scale factors that both start at 1: Height scales this object uniformly and Length
 * scales scaledArea. Start loads them from the configuration, or writes 1 to it when no config
 * exists. Slider handles are placed at value minus 1 so they show the loaded scale.
 */
using UnityEngine;

public class SizeManager : MonoBehaviour
{
	public float Height { get; private set; } = 1.0f;
	public float Length { get; private set; } = 1.0f;

	public Transform scaledArea;
	public Transform heightSlider;
	public Transform lengthSlider;

	void Start()
	{
		if(ConfigSaver.instance.ConfigExists)
		{
			LoadValue(ConfigSaver.instance.configuration.heightScale, ConfigSaver.instance.configuration.lengthScale);
		}
        else
        {
			ConfigSaver.instance.configuration.heightScale = 1.0f;
			ConfigSaver.instance.configuration.lengthScale = 1.0f;
		}
	}

	public void ChangeScale(float deltaHeight, float deltaLength)
    {
		// Adds the deltas; a call with zero deltas just reapplies the current values to the
		// transforms.
		Height += deltaHeight;
		Length += deltaLength;

		transform.localScale = new Vector3(Height, Height, Height);
		scaledArea.localScale = new Vector3(Length, Length, Length);
	}

	public void LoadValue(float _height, float _length)
    {
		// A stored zero counts as missing, so the current value is kept.
		if(_height != 0.0f)
		{
			Height = _height;
		}

		if (_length != 0.0f)
		{
			Length = _length;
		}

		ChangeScale(0.0f, 0.0f);

		// A height of 1.2 places the height slider at a local y of 0.2.
		heightSlider.localPosition = new Vector3(heightSlider.localPosition.x, Height - 1.0f, heightSlider.localPosition.z);
		lengthSlider.localPosition = new Vector3(lengthSlider.localPosition.x, lengthSlider.localPosition.y, Length - 1.0f);
	}

	/// <summary>
	/// Sets absolute values without moving sliders or saving; the caller handles persistence.
	/// </summary>
	public void SetScale(float height, float length)
    {
		Height = height;
		Length = length;

		transform.localScale = new Vector3(Height, Height, Height);
		scaledArea.localScale = new Vector3(Length, Length, Length);
	}

	public void ResetHeight()
    {
		Height = 1.0f;
		ChangeScale(0.0f, 0.0f);

		heightSlider.localPosition = new Vector3(heightSlider.localPosition.x, 0.0f, heightSlider.localPosition.z);
		// 0.5 matches a height of 1, because SizeSlider maps the mapping value times 2 to the
		// height.
		heightSlider.GetComponent<Valve.VR.InteractionSystem.LinearMapping>().value = 0.5f;

		ConfigSaver.instance.configuration.heightScale = 1.0f;
		ConfigSaver.instance.SaveConfig();
	}

	public void ResetLength()
    {
		Length = 1.0f;
		ChangeScale(0.0f, 0.0f);

		lengthSlider.localPosition = new Vector3(lengthSlider.localPosition.x, lengthSlider.localPosition.y, 0.0f);
		lengthSlider.GetComponent<Valve.VR.InteractionSystem.LinearMapping>().value = 0.5f;

		ConfigSaver.instance.configuration.lengthScale = 1.0f;
		ConfigSaver.instance.SaveConfig();
	}
}
