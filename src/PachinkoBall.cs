/*
 * Represents one ball in the pachinko bonus. On creation it spawns its effect and plays its own
 * hit sound. Peg collisions and bucket trigger entries are reported to its PachinkoBonusView,
 * while collisions with other objects only play that object's hit sound. Public helpers spawn an
 * expire effect, float text above the ball and switch the ball's art for its multiplier.
 */
using UnityEngine;

public class PachinkoBall : MonoBehaviour {
	
	/// <summary>
	/// Needs to be assigned before any peg or bucket contact, because both handlers call it without
	/// a null check.
	/// </summary>
	public PachinkoBonusView View;
	public GameObject SpawnEffectPrefab, ExpireEffectPrefab;
	public FlyupText FlyupTextPrefab;
	public int Multiplier = 1;

	void Start() {
		Vector3 position = transform.position;
		if ( SpawnEffectPrefab != null )
		{
			GameObject effect = (GameObject)Instantiate( SpawnEffectPrefab, position, Quaternion.identity );
		}
		
		PachinkoHitSound ballSound = GetComponent<PachinkoHitSound>();
		if (ballSound != null)
			ballSound.Hit();
	}
	
	public void Expire() {
		Vector3 position = transform.position;
		if ( ExpireEffectPrefab != null ) {
			GameObject effect = (GameObject)Instantiate( ExpireEffectPrefab, position, Quaternion.identity );
		}
	}
	
	public void FireText(string text) {
		Vector3 position = transform.position;
		position.y += 75.0f;
		// Text spawns 75 units above the ball's current position.
		FlyupText flyup = (FlyupText)Instantiate( FlyupTextPrefab, position, Quaternion.identity );
		flyup.Fire(text, position);
	}
	
	public void setMultiplier(int newMultiplier) {
		Multiplier = newMultiplier;
		// Any multiplier above 1 uses the multiplier art; 1 or less goes back to the plain ball.
		if (Multiplier > 1) {
			GetComponent<tk2dSprite>().SetSprite("Pachinko_Ball_Multiplier");
		} else {
			GetComponent<tk2dSprite>().SetSprite("Pachinko_Ball");
		}
	}
	
	void OnCollisionEnter2D(Collision2D collision) {
		PachinkoPeg peg = collision.gameObject.GetComponent<PachinkoPeg>();
		if ( peg != null )
			View.PegHit(this, peg);
		else {
			PachinkoHitSound pegSound = collision.gameObject.GetComponent<PachinkoHitSound>();
			if (pegSound != null)
				pegSound.Hit();
		}
	}
	
	void OnTriggerEnter2D(Collider2D other) {
		PachinkoBucketArea bucket = other.GetComponent<PachinkoBucketArea>();
		if ( bucket != null )
			View.BucketHit(this, bucket);
	}

}
