/*
 * Init step that reads Input.deviceOrientation. It yields one frame only for portrait, upside-down
 * portrait, face-up or face-down. Any other orientation, such as landscape, lets Execute finish
 * without yielding.
 */
using UnityEngine;
using System.Collections;


public class InitDeviceOrientation : IInitStep{

    public InitDeviceOrientation() {

    }

    public string GetName() {
        return "InitDeviceOrientation";
    }

    public IEnumerator Execute() {
        DeviceOrientation orientation = Input.deviceOrientation;
        switch (orientation) {

            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
            case DeviceOrientation.FaceUp:
            case DeviceOrientation.FaceDown:
                yield return null;
                break;
        }
    }
}
