/*
 * Destroys the game object it sits on whenever Die is called on it.
 */
using UnityEngine;

public class HOTweenDeathListener : MonoBehaviour {
    void Die () {
        Destroy(gameObject);
    }
}
