/*
 * At Awake, sets this object's tk2dSprite from the first DelayedAssetList collection whose
 * spriteCollectionName equals CollectionName. If no collection matches, the sprite is left
 * unchanged.
 */
using UnityEngine;

public class DelayedSpriteSetup : MonoBehaviour
{

    public string CollectionName;
    public string SpriteName;

    void Awake()
    {
        foreach (var collection in DelayedAssetList.Instance.Collections)
        {
            if (collection.spriteCollectionName == CollectionName)
            {
                GetComponent<tk2dSprite>().SetSprite(collection, SpriteName);
                break;
            }
        }
    }
}
