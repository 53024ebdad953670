using UnityEngine;

public class LobbyCardFocusScaling : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Distance is measured from a point 5 units right of the camera, so a card there gets full
		// scale.
		float distFromCenter = Mathf.Abs(transform.position.x - Camera.main.transform.position.x - 5f);
		// Scale falls linearly from 1 to 0.5 over 15 units of distance; a card 7.5 units off
		// shrinks to 0.75, and beyond 15 units it stays at 0.5.
		float restingScale = Mathf.Clamp(Mathf.Lerp(1, .5f, distFromCenter / 15), .5f, 1);
		transform.localScale = new Vector3( restingScale, restingScale, restingScale);
	}
}
