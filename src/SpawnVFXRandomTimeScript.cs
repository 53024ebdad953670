/*
 * Switches VFX on and off with a single timer. The off phase lasts a random time between minTime
 * and maxTime, and the on phase lasts VFXDuration. Each new off phase can move VFX to a random x,y
 * position. Activated means the next expiry of the timer turns the effect on.
 */
using UnityEngine;

public class SpawnVFXRandomTimeScript : MonoBehaviour {


	public GameObject VFX;
	
	public float minX;
	public float maxX;
	
	public float minY;
	public float maxY;
	
	public float minTime;
	public float maxTime;
	
	public float VFXDuration;
	private float time;
	private float spawnTime;
	private bool Activated = true;
	
	void Start () {
		SetRandomTime();
		MaybeSetRandomPos();
		// The timer starts at minTime, so the first appearance comes after spawnTime minus
		// minTime. With a range of 2 to 5 and a draw of 4, that is after 2 seconds.
		time = minTime;
	}
	
	void Update () {
		time += Time.deltaTime;
		if (time >= spawnTime) 
		{
			if (Activated)
			{
				ActivateObject();
				SetClearTime();
			}
			else 
			{
				DeActivateObject();
				
				SetRandomTime();
				MaybeSetRandomPos();
			}
		}
	}
	
	void ActivateObject()
	{
		if(VFX != null)
		{
			time = 0;
			VFX.SetActive(true);
			Activated = false;
		}
	}
	
	void DeActivateObject()
	{
		if(VFX != null)
		{
			time = 0;
			VFX.SetActive(false);
			Activated = true;
		}
	}
	
	void SetRandomTime()
	{
		spawnTime = Random.Range(minTime, maxTime);
	}
	
	void MaybeSetRandomPos()
	{
		// When all four bounds are zero, positioning is off. Any nonzero bound turns it on.
		bool IsXnYSet = (minX != 0f || maxX != 0f || minY != 0f || maxY != 0);
		
		if(IsXnYSet)
		{
			float randX = Random.Range(minX, maxX);
			float randY = Random.Range(minY, maxY);
			// z is kept so that the effect's depth does not change.
			VFX.transform.position = new Vector3(randX, randY, VFX.transform.position.z);
		}
	}
	
	void SetClearTime()
	{
		spawnTime = VFXDuration;
	}
}
