/*
 * At Start, shows the object only once the user's level reaches Level, or the reverse if Invert is
 * set.
 */
using UnityEngine;

public class ActiveOnLevelScript : MonoBehaviour
{
    public int Level;

    public bool Invert;

    private void Start()
    {
        bool active = UserManager.Instance.User.Level.LevelNum >= Level;
        if (Invert)
        {
            active = !active;
        }

        gameObject.SetActive(active);
    }
}
