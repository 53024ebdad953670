/*
 * Destroys its GameObject once none of the particle systems found under it at Start are alive.
 * With no particle systems at all, it is destroyed on its first Update. Clearing
 * shouldDeleteOnFinish keeps it alive.
 */
using UnityEngine;

public class FXExpirationBehaviour : MonoBehaviour 
{
	protected ParticleSystem[] particleSystems;
	public bool shouldDeleteOnFinish = true;

	// Use this for initialization
	void Start ()
	{
		particleSystems = GetComponentsInChildren<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(shouldDeleteOnFinish)
		{
			bool isFinished = true;
			foreach(ParticleSystem particleSystem in particleSystems)
			{
				if(particleSystem.IsAlive())
				{
					isFinished = false;
					break;
				}
			}
			
			if(isFinished)
			{
				Destroy(gameObject);
			}
		}
	}
}
