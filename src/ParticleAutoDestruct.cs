/*
 * Destroys its game object once its ParticleSystem has no live particles left. Without a
 * ParticleSystem it never does.
 */
using UnityEngine;

public class ParticleAutoDestruct : MonoBehaviour {
    ParticleSystem psys;
    
    void Start () {
        psys = this.GetComponent<ParticleSystem>();

    }
    
    void Update () {
        if (psys != null && !psys.IsAlive ()) {
            Destroy (gameObject);
        }
    }
}
