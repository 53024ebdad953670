/*
 * Moves a spawned pickup sprite, either drifting down or flying toward a target, and then destroys
 * it. The spawner calls one of UseGravity or UseTarget on each new instance. Both start HOTween
 * tweens that end in Die, which fires OnDie and destroys the object. OnDestroy clears OnDie and
 * kills the stored sequences.
 */
using UnityEngine;
using Holoville.HOTween;

public class Doober : MonoBehaviour
{
    public GameObject DeathObject;
    public float DeathTimer = 1.0f;

    public Vector3 StartingScale;

    public System.Action OnDie;

    // for fading
    private tk2dSprite Sprite;
    private float spriteAlphaValue;
    /// <summary>
    /// Takes alpha on a 0–255 scale and writes it to the sprite as 0–1 on a white tint, so 127.5
    /// gives alpha 0.5. Sprite must already be assigned, and only the fade branch of UseTarget does
    /// that.
    /// </summary>
    public float SpriteAlpha
    {
        get { return spriteAlphaValue; }
        set
        {
            spriteAlphaValue = value;
            Sprite.color = new Color(1,1,1,spriteAlphaValue/255);
        }
    }

    private Sequence alphaSeq;
    private Sequence seq;

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    // falling type
    public void UseGravity()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
            GetComponent<Rigidbody>().useGravity = false;
        }

        // The fall is a relative tween of -3000 on y over 30 seconds, not physics, which is why
        // the rigidbody is made kinematic above.
        HOTween.To(transform, 30, new TweenParms().Prop("position", new Vector3(0, -3000, 0), true).Ease(EaseType.Linear));
        // The spin is a random integer in [-360, 360) tripled, so a draw of 100 gives 300 degrees
        // per 30-second loop, repeated without end.
        HOTween.To(transform, 30, new TweenParms().Prop("rotation", new Vector3(0, 0, Random.Range(-360, 360)) * 3f, true).Ease(EaseType.Linear).Loops(-1));

        Invoke("Die", DeathTimer);
    }

    // move type
    public void UseTarget(GameObject target, Rect randRange, float scalingMultiplier = 1, bool fade = false)
    {
        if (GetComponent<Rigidbody>() != null) 
        {
            GetComponent<Rigidbody>().useGravity = false;
            GetComponent<Rigidbody>().isKinematic = true;
        }

        Vector3 randomPos = transform.position;
        randomPos.x += Random.Range(randRange.xMin, randRange.xMax);
        randomPos.y += Random.Range(randRange.yMin, randRange.yMax);

        float scaleMultiplier = 1;
        // Integer Random.Range gives 0–9. Draws 0–4 keep the base scale (50%), 5–8 use 1 + 0.5m
        // (40%) and 9 uses 1 + m (10%), so with m = 1 the scale is 1, 1.5 or 2.
        float rand = Random.Range(0, 10);
        
        if (rand < 5) scaleMultiplier = 1;
        else if (rand < 9) scaleMultiplier = 1 + 0.5f * scalingMultiplier;
        else if (rand < 10) scaleMultiplier = 1 + 1f * scalingMultiplier;
        
        transform.localScale = new Vector3(
            StartingScale.x * scaleMultiplier,
            StartingScale.y * scaleMultiplier,
            StartingScale.z * scaleMultiplier);

        if (fade)
        {
            Sprite = GetComponent<tk2dSprite>();
            alphaSeq = new Sequence();
            // Alpha holds at 255 for 0.85 s and then fades over 0.15 s, ending at 1 s, the same
            // length as the two 0.5 s moves below.
            SpriteAlpha = 255;
            alphaSeq.AppendInterval(.85f);

            alphaSeq.Append(HOTween.To(this, 0.15f, new TweenParms().Prop("SpriteAlpha", 0f).Ease(EaseType.EaseInQuad)));
            alphaSeq.Play();
        }
        
        seq = new Sequence();
        // The first leg goes to a random point offset by randRange. The second goes to where the
        // target is at the moment this line runs.
        seq.Append(HOTween.To(transform, 0.5f, new TweenParms().Prop("position", randomPos).Ease(EaseType.EaseOutQuad)));
        seq.Append(HOTween.To(transform, 0.5f, new TweenParms().Prop("position", target.transform.position).Ease(EaseType.EaseInQuad)));
        seq.AppendCallback(
            () =>
            {
                Die();
            });
        seq.Play();
    }

    private void OnDestroy()
    {
        OnDie = null;
        if (seq != null)
        {
            seq.Kill();
        }


        if (alphaSeq != null)
        {
            alphaSeq.Kill();
        }
    }

    public void Die()
    {
        if (OnDie != null)
        {
            OnDie();    
        }
        
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
}
