/*
 * On Start, applies the saved sun yaw, pitch and intensity and the ambient level to the scene.
 * Without a saved config, it instead copies the scene's current values into the configuration.
 * Each setter updates both the scene and the configuration but does not call SaveConfig, so
 * changes reach disk only when other code saves. Getters read the live scene rather than the
 * configuration.
 */
using UnityEngine;

public class LightingControl : MonoBehaviour
{
    private Light sun;

    void Start()
    {
        sun = RenderSettings.sun;

        if (ConfigSaver.instance.ConfigExists)
        {
            SerializedConfig.LightingInfo lightingInfo = ConfigSaver.instance.configuration.lightingInfo;

            // Only yaw and pitch are replaced, so any roll in the sun's current rotation is kept.
            var currentAngle = sun.transform.rotation.eulerAngles;
            currentAngle.y = lightingInfo.sunYaw;
            currentAngle.x = lightingInfo.sunPitch;
            sun.transform.rotation = Quaternion.Euler(currentAngle);
            sun.intensity = lightingInfo.sunIntensity;
            // Ambient light is a grey level: 0.5 gives (0.5, 0.5, 0.5), and Color.Lerp clamps
            // values outside 0..1.
            RenderSettings.ambientLight = Color.Lerp(Color.black, Color.white, lightingInfo.ambientIntensity);
        }
        else
        {
            var lightingInfo = new SerializedConfig.LightingInfo();
            lightingInfo.sunIntensity = sun.intensity;
            var currentAngle = sun.transform.rotation.eulerAngles;
            lightingInfo.sunPitch = currentAngle.x;
            lightingInfo.sunYaw = currentAngle.y;
            // Red stands in for the whole ambient level, which matches how the setter writes equal
            // channels.
            lightingInfo.ambientIntensity = RenderSettings.ambientLight.r;
            ConfigSaver.instance.configuration.lightingInfo = lightingInfo;
        }
    }

    public void SetSunYaw(float yaw)
    {
        Vector3 currAngle = sun.transform.rotation.eulerAngles;
        currAngle.y = yaw;
        sun.transform.rotation = Quaternion.Euler(currAngle);
        ConfigSaver.instance.configuration.lightingInfo.sunYaw = yaw;
    }

    public float GetSunYaw()
    {
        return sun.transform.rotation.eulerAngles.y;
    }

    public void SetSunPitch(float pitch)
    {
        Vector3 currAngle = sun.transform.rotation.eulerAngles;
        currAngle.x = pitch;
        sun.transform.rotation = Quaternion.Euler(currAngle);
        ConfigSaver.instance.configuration.lightingInfo.sunPitch = pitch;
    }

    public float GetSunPitch()
    {
        // eulerAngles is normalised to 0..360, so after SetSunPitch(-10) this returns 350.
        return sun.transform.rotation.eulerAngles.x;
    }

    public void SetSunIntensity(float intensity)
    {
        sun.intensity = intensity;
        ConfigSaver.instance.configuration.lightingInfo.sunIntensity = intensity;
    }

    public float GetSunIntensity()
    {
        return sun.intensity;
    }

    public void SetAmbientIntensity(float intensity)
    {
        RenderSettings.ambientLight = Color.Lerp(Color.black, Color.white, intensity);
        ConfigSaver.instance.configuration.lightingInfo.ambientIntensity = intensity;
    }

    public float GetAmbientIntensity()
    {
        return RenderSettings.ambientLight.r;
    }
}
