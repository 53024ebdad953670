/*
 * Inspector-set data for one pick: an asset name and its selection sprite object.
 */
using UnityEngine;

public class PickMatchThreeResult : MonoBehaviour
{
    public string AssetName;
    public GameObject SelectedSprite;
}
