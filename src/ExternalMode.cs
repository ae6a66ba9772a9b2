/*
 * Positions this camera from a SteamVR externalcamera.cfg file chosen by the user. ActivateMode
 * asks for the file, starts OpenVR as a background application, turns off the VR camera and makes
 * the tracking reference this camera's parent before the first ReadConfig. ReadConfig parses
 * key=value lines into the config through reflection. It can convert a 12-number matrix into
 * position and Euler angles, and it starts a file watcher on its first run. OnChanged re-reads the
 * file on the watcher's thread under configLock. Update takes the same lock on the main thread and
 * applies the pose and field of view once per read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Valve.VR;
using Crosstales.FB;
using Valve.VR.Extras;
using Valve.VR.InteractionSystem;

public class ExternalMode : MonoBehaviour
{
    public Camera vrCamera;

    Camera thisCamera;

    string configPath;
    SteamVR_ExternalCamera.Config config;
    bool configChanged;
    FileSystemWatcher watcher;
    /// <summary>
    /// Shared by the watcher thread in OnChanged and by Update, so a half-written config is never
    /// applied.
    /// </summary>
    readonly object configLock = new object();

    public void ActivateMode()
    {
        configPath = FileBrowser.OpenSingleFile(
            "Open externalcamera.cfg", string.Empty,
            new ExtensionFilter[] { new ExtensionFilter("externalcamera", "cfg") });

        // A cancelled dialog returns a null or empty path, and the method then returns with
        // nothing changed.
        if (configPath == null || configPath.Length == 0)
        {
            return;
        }

        EVRInitError error = EVRInitError.None;
        OpenVR.Init(ref error, EVRApplicationType.VRApplication_Background);

        // Turned off so that this camera renders in its place.
        vrCamera.enabled = false;

        thisCamera = GetComponent<Camera>();

        if(TrackedManager.trackingReference != null)
            transform.parent = TrackedManager.trackingReference.transform; 

        ReadConfig();
    }

    public void ReadConfig()
    {
        try
        {
            // values from external camera
            HmdMatrix34_t m = new HmdMatrix34_t();
            bool hadTransformMatrix = false;

            // Values from config file
            object boxedConfig = config;
            string[] fromFile = File.ReadAllLines(configPath);

            foreach (string line in fromFile)
            {
                string[] keyValue = line.Split('=');
                // Lines with no '=' or with more than one are skipped.
                if (keyValue.Length == 2)
                {
                    string key = keyValue[0];

                    // For a 3x4 Transformation Matrix
                    if (key == "m")
                    {
                        string[] m_SplitString = keyValue[1].Split(',');
                        // The matrix is used only with exactly 12 comma-separated numbers;
                        // otherwise the line is ignored.
                        if (m_SplitString.Length == 12)
                        {
                            // InvariantCulture makes '.' the decimal separator whatever the system
                            // locale.
                            m.m0 = float.Parse(m_SplitString[0], CultureInfo.InvariantCulture);
                            m.m1 = float.Parse(m_SplitString[1], CultureInfo.InvariantCulture);
                            m.m2 = float.Parse(m_SplitString[2], CultureInfo.InvariantCulture);
                            m.m3 = float.Parse(m_SplitString[3], CultureInfo.InvariantCulture);
                            m.m4 = float.Parse(m_SplitString[4], CultureInfo.InvariantCulture);
                            m.m5 = float.Parse(m_SplitString[5], CultureInfo.InvariantCulture);
                            m.m6 = float.Parse(m_SplitString[6], CultureInfo.InvariantCulture);
                            m.m7 = float.Parse(m_SplitString[7], CultureInfo.InvariantCulture);
                            m.m8 = float.Parse(m_SplitString[8], CultureInfo.InvariantCulture);
                            m.m9 = float.Parse(m_SplitString[9], CultureInfo.InvariantCulture);
                            m.m10 = float.Parse(m_SplitString[10], CultureInfo.InvariantCulture);
                            m.m11 = float.Parse(m_SplitString[11], CultureInfo.InvariantCulture);
                            hadTransformMatrix = true;
                        }
                    }

                    // For a regular boolean value
                    else if (key == "disableStandardAssets")
                    {
                        // Looks up a public instance field by its exact, case-sensitive name;
                        // unknown keys are ignored.
                        FieldInfo field = boxedConfig.GetType().GetField(key);
                        if (field != null)
                        {
                            field.SetValue(boxedConfig, Boolean.Parse(keyValue[1]));
                        }
                    }

                    // Assume everything else is a number
                    else
                    {
                        FieldInfo field = boxedConfig.GetType().GetField(key);
                        if (field != null)
                        {
                            // A value that is not a number, or a field that is not a float,
                            // throws. The whole read then jumps to the catch block before config
                            // is assigned, so the earlier values stay.
                            field.SetValue(boxedConfig, float.Parse(keyValue[1], CultureInfo.InvariantCulture));
                        }
                    }
                }
            }

            config = (SteamVR_ExternalCamera.Config)boxedConfig;

            if (hadTransformMatrix)
            {
                // This runs after the loop, so the matrix overrides any x, y, z, rx, ry or rz keys
                // in the same file.
                SteamVR_Utils.RigidTransform t = new SteamVR_Utils.RigidTransform(m);
                config.x = t.pos.x;
                config.y = t.pos.y;
                config.z = t.pos.z;
                Vector3 euler = t.rot.eulerAngles;
                config.rx = euler.x;
                config.ry = euler.y;
                config.rz = euler.z;
            }
        }
        catch (Exception e)
        {
            // Parse errors are only logged.
            Debug.LogError(e.ToString());
        }

        // Set once the new values are in, so Update applies them; even if parsing throws, Update
        // reapplies the last good values.
        configChanged = true;

        // The watcher is made once, on the first read, and follows only last-write changes to that
        // one file.
        if (watcher == null)
        {
            FileInfo info = new FileInfo(configPath);
            watcher = new FileSystemWatcher(info.DirectoryName, info.Name);
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += OnChanged;
            watcher.EnableRaisingEvents = true;
        }
    }

    /// <summary>
    /// Runs on a watcher thread, so it only updates fields, under the lock Update takes to read
    /// them, and leaves transform changes to Update on the main thread.
    /// </summary>
    private void OnChanged(object source, FileSystemEventArgs e)
    {
        lock (configLock)
        {
            // The watcher already exists by now, so re-reading does not create a second one.
            ReadConfig();
        }
    }

    void Update()
    {
        lock (configLock)
        {
            // The flag is cleared as it is consumed, so one read leads to one transform update.
            if (configChanged)
            {
                Debug.Log("configChange");
                configChanged = false;
                transform.localPosition = new Vector3(config.x, config.y, config.z);
                transform.localRotation = Quaternion.Euler(config.rx, config.ry, config.rz);

                // The vertical field of view comes straight from the config's fov.
                thisCamera.fieldOfView = config.fov;
            }
        }
    }

    void OnDestroy()
    {
        if (watcher != null)
        {
            // Disposing the watcher stops further change events after the object is destroyed.
            watcher.Dispose();
        }
    }
}
