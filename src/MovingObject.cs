/*
 * Scrolls the object along x at Speed units per second while Moving is set, wrapping between
 * LeftBorder and RightBorder.
 */
using UnityEngine;

public class MovingObject : MonoBehaviour {
    
    public bool Moving;
    public bool LeftDirection;
    
    public float LeftBorder;
    public float RightBorder;
    
    public float Speed;
    
    void Update () {
        
        if (Moving) {
            
            Vector3 pos = transform.position;
            
            if (LeftDirection) {
                pos.x -= Time.deltaTime * Speed;
                // Passing a border jumps to the opposite border instead of bouncing, so the object
                // re-enters from the other side. Any overshoot past the border is dropped.
                if (pos.x < LeftBorder) {
                    pos.x = RightBorder;
                }
            }
            else {
                pos.x += Time.deltaTime * Speed;
                if (pos.x > RightBorder) {
                    pos.x = LeftBorder;
                }
            }
            
            transform.position = pos;
        }
        
    }
}
