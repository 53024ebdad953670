/*
 * Holds X and Y float offsets as fields on a component.
 */
using UnityEngine;

public class PrefabOffsetOverride : MonoBehaviour {
	public float OffSetX;
	public float OffSetY;
}
