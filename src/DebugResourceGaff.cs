/*
 * Holds an inspector-editable array of named resource entries, each with a count, a logging toggle
 * and a runtime CurrentValue.
 */
using Engine;
using UnityEngine;

public class DebugResourceGaff : MonoBehaviour
{
    [System.Serializable]
    public class AddResourceInfo
    {
        public string Name;
        public double Count;
        public bool LogOnUpdate;

        public double CurrentValue { get; set; }
    }

    public AddResourceInfo[] ResourceInfos;
}
