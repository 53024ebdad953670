/*
 * S snapshots the level into data; L restores from that snapshot, so it needs an earlier S.
 */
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
            UniqueIdentifier uid = theObject.GetComponent<UniqueIdentifier>();
            // Passes the object's UniqueIdentifier Id when it has one, otherwise null.
            data = LevelSerializer.SerializeLevel(false, uid != null ? uid.Id : null);
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            LevelSerializer.LoadNow(data, false, false);
        }
    }
}
