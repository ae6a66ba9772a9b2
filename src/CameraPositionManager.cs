/*
 * Stores ten camera slots (position, rotation, field of view) and restores them on demand, keeping
 * the slots in the shared configuration. Awake captures the starting pose for ResetPosition. Start
 * copies saved slots in or, with no saved config, puts an empty array of ten in it. SavePosition
 * writes the config to disk at once.
 */
using System;
using UnityEngine;

public class CameraPositionManager : MonoBehaviour
{
    [Serializable]
    public struct CameraPosition
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fieldOfView;
        /// <summary>
        /// A default-valued entry has this false, which marks an empty slot; only the constructor
        /// sets it true.
        /// </summary>
        public bool isSet;

        public CameraPosition(Vector3 _position, Quaternion _rotation, float _fieldOfView)
        {
            position = _position;
            rotation = _rotation;
            fieldOfView = _fieldOfView;
            isSet = true;
        }
    }

    public Camera mainCamera;
    private CameraPosition initialPosition;
    private CameraPosition[] positionArray;

    private void Awake()
    {
        positionArray = new CameraPosition[10];
        initialPosition = new CameraPosition(mainCamera.transform.position, mainCamera.transform.rotation, mainCamera.fieldOfView);
    }

    private void Start()
    {
        if (ConfigSaver.instance.ConfigExists)
        {
            // Entries past the saved array's length stay empty.
            for (int i = 0; i < ConfigSaver.instance.configuration.cameraPositions.Length; i++)
            {
                positionArray[i] = ConfigSaver.instance.configuration.cameraPositions[i];
            }
        }
        else
        {
            ConfigSaver.instance.configuration.cameraPositions = new CameraPosition[10];
        }
    }

    public void SavePosition(int position)
    {
        if (position < 0 || position > positionArray.Length - 1) return;

        positionArray[position] = new CameraPosition(mainCamera.transform.position, mainCamera.transform.rotation, mainCamera.fieldOfView);
        // Stores the same array reference in the config, so later slot changes also reach the
        // configuration object.
        ConfigSaver.instance.configuration.cameraPositions = positionArray;
        ConfigSaver.instance.SaveConfig();
    }

    public void LoadPosition(int position)
    {
        // Empty or out-of-range slots leave the camera unchanged.
        if (position < 0 || position > positionArray.Length - 1 || !positionArray[position].isSet) return;

        CameraPosition cameraPosition = positionArray[position];
        mainCamera.transform.position = cameraPosition.position;
        mainCamera.transform.rotation = cameraPosition.rotation;
        mainCamera.fieldOfView = cameraPosition.fieldOfView;
    }

    public bool IsSet(int position)
    {
        if (position < 0 || position > positionArray.Length - 1) return false;

        return positionArray[position].isSet;
    }

    public void ResetPosition()
    {
        mainCamera.transform.position = initialPosition.position;
        mainCamera.transform.rotation = initialPosition.rotation;
        mainCamera.fieldOfView = initialPosition.fieldOfView;
    }

    public CameraPosition[] GetAllPositions()
    {
        // Returns the live array, not a copy, so callers can change the slots directly.
        return positionArray;
    }

    public void SetAllPositions(CameraPosition[] positions)
    {
        // Only indices below positions.Length are overwritten; the rest keep their values.
        for (int i = 0; i < positions.Length; i++)
        {
            positionArray[i] = positions[i];
        }
    }
}
