using System;
using UnityEngine;

/// <summary>
/// This does not need to do anything special - its already serializable,
/// although any objects that it references need to compile in the recovery
/// scene.
/// </summary>
public class CreateChildSphere : MonoBehaviour
{
    public Transform prefab;

    /// <summary>
    /// Registers the delegate types the serializer needs for this class, once per type.
    /// </summary>
    static CreateChildSphere()
    {
        DelegateSupport.RegisterFunctionType<CreateChildSphere, string>();
        DelegateSupport.RegisterFunctionType<CreateChildSphere, bool>();
        DelegateSupport.RegisterFunctionType<CreateChildSphere, Transform>();
    }

    /// <summary>
    /// This can be quite useful, its called after the other MonoBehaviour's
    /// have initialized themselves. Start is called even if we don't deserialize
    /// the scene - so check if it was a deserialization or just a level load.
    /// </summary>
    void Start()
    {
        if (LevelSerializer.IsDeserializing)
        {
            return;
        }

        // About 40% of fresh loads get a child sphere.
        if (UnityEngine.Random.value < 0.4)
        {
            // Placed 3 units away from this object in a random direction.
            var renamed = (Transform)Instantiate(prefab,
                transform.position + UnityEngine.Random.onUnitSphere * 3.0f,
                Quaternion.identity);
            // Parenting makes the sphere part of this object's hierarchy when the scene is saved.
            renamed.parent = transform;
        }
    }
}
