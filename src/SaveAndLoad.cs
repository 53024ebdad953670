using UnityEngine;

public class SaveAndLoad : MonoBehaviour
{
    // store the module to test out saving objects with/without unique identifiers
    public GameObject theObject;
    public object arrayObject;
    public int[] array;
    public byte[] data;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            // S saves the level into data, using theObject's unique identifier.
            data = LevelSerializer.SerializeLevel(false, theObject.GetComponent<UniqueIdentifier>().Id);
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            // L restores from whatever bytes the last S press stored.
            LevelSerializer.LoadNow(data, false, false);
        }
    }
}
