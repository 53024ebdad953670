// Stand-in for Unity Serializer's scene side (LevelSerializer, UniqueIdentifier, MonoBehaviourEx,
// DelegateSupport, SerializeThisAttribute, Radical): a level save keeps, for each object carrying a
// UniqueIdentifier, its name, active state and local transform, and loading puts them back on the
// objects with the same ids.
using System;
using System.Collections.Generic;
using Serialization;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SerializeThisAttribute : Attribute
{
}

public class MonoBehaviourEx : MonoBehaviour
{
}

public class UniqueIdentifier : MonoBehaviour
{
    string m_id;

    public string Id
    {
        get { return m_id ?? (m_id = Guid.NewGuid().ToString()); }
        set { m_id = value; }
    }

    public bool IsDeserializing
    {
        get { return LevelSerializer.IsDeserializing; }
    }
}

public static class DelegateSupport
{
    /// <summary>The function types (owner to result) whose delegates may be saved.</summary>
    public static readonly HashSet<Type> FunctionTypes = new HashSet<Type>();

    public static void RegisterFunctionType<TType, TReturns>()
    {
        FunctionTypes.Add(typeof(Func<TType, TReturns>));
    }
}

public static class LevelSerializer
{
    public static bool IsDeserializing { get; private set; }

    class SavedObject
    {
        public string Id;
        public string Name;
        public bool Active;
        public float[] Transform;
    }

    /// <summary>Saves the identified objects: all of them, or when rootId is given that object and those under it.</summary>
    public static byte[] SerializeLevel(bool urgent, string rootId)
    {
        var saved = new List<SavedObject>();
        foreach (UniqueIdentifier root in UnityEngine.Object.FindObjectsOfType<UniqueIdentifier>())
        {
            if (rootId != null && root.Id != rootId)
            {
                continue;
            }
            foreach (UniqueIdentifier item in rootId == null ? new[] { root } : root.GetComponentsInChildren<UniqueIdentifier>(true))
            {
                Transform t = item.transform;
                saved.Add(new SavedObject
                {
                    Id = item.Id,
                    Name = item.gameObject.name,
                    Active = item.gameObject.activeSelf,
                    Transform = new[]
                    {
                        t.localPosition.x, t.localPosition.y, t.localPosition.z,
                        t.localRotation.x, t.localRotation.y, t.localRotation.z, t.localRotation.w,
                        t.localScale.x, t.localScale.y, t.localScale.z
                    }
                });
            }
        }
        return UnitySerializer.Serialize(saved);
    }

    public static void LoadNow(byte[] data, bool dontDeleteExistingItems, bool showLoadingGUI)
    {
        var byId = new Dictionary<string, UniqueIdentifier>();
        foreach (UniqueIdentifier item in UnityEngine.Object.FindObjectsOfType<UniqueIdentifier>())
        {
            byId[item.Id] = item;
        }
        IsDeserializing = true;
        try
        {
            foreach (SavedObject saved in UnitySerializer.Deserialize<List<SavedObject>>(data))
            {
                UniqueIdentifier item;
                if (!byId.TryGetValue(saved.Id, out item))
                {
                    continue;
                }
                float[] v = saved.Transform;
                item.gameObject.name = saved.Name;
                item.gameObject.SetActive(saved.Active);
                item.transform.localPosition = new Vector3(v[0], v[1], v[2]);
                item.transform.localRotation = new Quaternion(v[3], v[4], v[5], v[6]);
                item.transform.localScale = new Vector3(v[7], v[8], v[9]);
            }
        }
        finally
        {
            IsDeserializing = false;
        }
    }
}

public static class Radical
{
    public static int IndexOf<T>(T[] array, T value)
    {
        return Array.IndexOf(array, value);
    }

    /// <summary>Puts the child under the parent, keeping its local position, rotation and scale.</summary>
    public static void SetParent(this GameObject child, GameObject parent)
    {
        child.transform.SetParent(parent == null ? null : parent.transform, false);
    }
}
