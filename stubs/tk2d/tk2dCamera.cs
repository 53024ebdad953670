// Replaces 2D Toolkit (tk2d): the camera (native resolution and settings), and the anchor that
// pins an object to a camera.
using System;
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
    [SerializeField] private tk2dCameraSettings cameraSettings = new tk2dCameraSettings();

    public tk2dCameraSettings CameraSettings
    {
        get { return cameraSettings; }
    }

    /// <summary>The resolution drawn to: the screen's.</summary>
    public Vector2 TargetResolution
    {
        get { return new Vector2(Screen.width, Screen.height); }
    }
}

[Serializable]
public class tk2dCameraSettings
{
    public float orthographicSize = 10f;
}

public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] private Camera anchorCamera;

    public Camera AnchorCamera
    {
        get { return anchorCamera; }
        set { anchorCamera = value; }
    }
}
