/*
 * Scrolls the object sideways at 200 units per second while Moving is set, wrapping from one ±2000
 * edge to the other.
 */
using UnityEngine;

public class MovingBarrel : MonoBehaviour {
	
	public bool Moving, LeftDirection;
	
	void Update() {
		if ( Moving ) {
			Vector3 position = transform.position;
			if ( LeftDirection ) {
				position.x -= Time.deltaTime * 200.0f;
				if ( position.x < -2000.0f )
					position.x = 2000.0f;
			} else {
				position.x += Time.deltaTime * 200.0f;
				if ( position.x > 2000.0f )
					position.x = -2000.0f;
			}
			transform.position = position;
		}
	}
}
