/*
 * An edit-mode component whose static Register and Unregister hooks take sprite collection data
 * and do nothing.
 */
using UnityEngine;
using UnityEditor;

[ExecuteInEditMode]
public class tk2dEditorSpriteDataUnloader : MonoBehaviour
{
	public static void Register(tk2dSpriteCollectionData data)
	{
	}

	public static void Unregister(tk2dSpriteCollectionData data)
	{
	}
}
