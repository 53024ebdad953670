/*
 * Empty behaviour: Start and Update do nothing.
 */
using UnityEngine;

public class ParticleOnTouch : MonoBehaviour {
    
    void Start () {
       
    }
    
    void Update () {
       
    }


}
