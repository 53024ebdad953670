/*
 * Turns a list of payline GameObjects on or off, skipping a null list, null entries and
 * out-of-range indexes; two serializable classes pair names with prefabs and symbols with sound
 * clips.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class NamedPrefab
{
    public string Name;
    public GameObject Prefab;
    public bool AlwaysShowOnLine;
}

[System.Serializable]
public class NamedSymbolSFX
{
    public string Symbol;
    public AudioClip SFX;
}


public class SimplePaylines : MonoBehaviour
{
    public List<GameObject> Lines;

	private void Start()
	{
	}

    public void ShowAllLines(bool value)
    {
        if (Lines == null)
            return;

        foreach(var line in Lines)
        {
            if (line == null)
                continue;

            line.SetActive(value);
        }
    }

    public void HideAllLines()
    {
        // Goes through ShowAllLines, so it skips nulls the same way.
        ShowAllLines(false);
    }

    // Show the given payline
    public void ShowLine(int index)
    {
        if (Lines == null)
            return;

        // Indexes outside 0 to Count-1 are ignored instead of throwing.
        if (index >= Lines.Count || index < 0)
            return;

        if (Lines[index] == null)
            return;
        
        // This only turns the line on and leaves the other lines as they are.
        Lines[index].SetActive(true);
    }
}
