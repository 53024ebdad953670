/*
 * Init step named SetDeviceOrientation whose Execute only yields a single frame.
 */
using UnityEngine;
using System.Collections;

public class SetDeviceOrientation : IInitStep {

    public SetDeviceOrientation() {

    }

    public string GetName() {
        return "SetDeviceOrientation";
    }

    public IEnumerator Execute() {
        yield return null;

    }
}
