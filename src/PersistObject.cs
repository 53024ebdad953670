/*
 * Marks its game object to survive scene loads, in Awake and Start.
 */
using UnityEngine;

public class PersistObject : MonoBehaviour {
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
