/*
 * Spawns Doober prefabs around the emitter and hands each one its motion mode. Emit either spawns
 * a burst at once or fills EmitQueue with spawn times that Update drains as Time.time passes.
 * Constant mode also spawns one every ConstantRate seconds. Every spawn goes through EmitDoober,
 * which picks the position and calls UseGravity or UseTarget on the new instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class DooberEmitter : MonoBehaviour
{

    public GameObject Doober;

    public Vector3 EmitterSize;
    public bool Falling;
    public GameObject Target;
    public Vector3 Velocity;
    public bool Constant;
    public float ConstantRate;

    public float ScalingMulitplier = 1.0f;

    public bool Fade;

    public float CircularOffsetRadius;

    private float LastConstantEmit;

    private int DooberCount;

    /// <summary>
    /// Holds absolute spawn times in ascending order, so Update only needs to check the front.
    /// </summary>
    private System.Collections.Generic.Queue<float> EmitQueue;

    private Rect RandRange;

    private void Start()
    {
        EmitQueue = new System.Collections.Generic.Queue<float>();
    }

    private void Update()
    {
        if (EmitQueue != null && EmitQueue.Count > 0)
        {
            // Pending spawns use the RandRange stored by the latest Emit call, not the one that
            // queued them.
            while (EmitQueue.Count > 0 && EmitQueue.Peek() < Time.time)
            {
                EmitQueue.Dequeue();
                EmitDoober(RandRange);
            }
        }

        if (Constant && Time.time > (LastConstantEmit + ConstantRate))
        {
            // Constant spawns pass an empty rect, so the first 0.5 s tween leg stays in place
            // before the flight to the target.
            EmitDoober(new Rect(0, 0, 0, 0));
            LastConstantEmit = Time.time;
        }

    }

    public void Emit(int count, float timespan, Rect randRange)
    {
        DooberCount = count;
        RandRange = randRange;

        if (timespan == 0) 
        {

            for (int i = 0; i < count; i++)
            {
                EmitDoober(randRange);
            }
        }
        else if (EmitQueue != null)
        {
            // Spawns are spread evenly from now: a count of 4 over 2 s gives times +0, +0.5, +1.0
            // and +1.5. If Start has not yet created EmitQueue, nothing is scheduled.
            float timepos = Time.time;
            float interval = timespan / count;

            for (int i = 0; i < count; i++)
            {
                EmitQueue.Enqueue(timepos);
                timepos += interval;
            }
        }
    }

    public void EmitTest()
    {
        
    }

    public void EmitDoober(Rect randRange)
    {
        if (Target == null && !Falling)
        {
            Debug.LogWarning("Target not set on DooberEmitter. Not Spawning Doober");
            return;
        }

        // Picks a random point inside a box of EmitterSize measured from the emitter's position,
        // shifted 10 units toward negative z.
        GameObject instantiated = Instantiate(Doober, transform.position + new Vector3(Random.value * EmitterSize.x, Random.value * EmitterSize.y, (Random.value * EmitterSize.z) - 10), Doober.transform.rotation) as GameObject;

        // Adds a point on a circle of CircularOffsetRadius at a random angle; a radius of 2 at π/2
        // adds 2 to x and 0 to y.
        float rand = Random.value * 2 * Mathf.PI;
        instantiated.transform.localPosition = new Vector3(instantiated.transform.localPosition.x + (CircularOffsetRadius * Mathf.Sin(rand)),
                                                           instantiated.transform.localPosition.y + (CircularOffsetRadius * Mathf.Cos(rand)), 
                                                           instantiated.transform.localPosition.z);

        // The prefab must carry a Doober component, and Falling decides its motion mode.
        Doober doober = instantiated.GetComponent<Doober>();

        if (Falling)
        {
            doober.UseGravity();
        }
        else
        {
            doober.UseTarget(Target, randRange, ScalingMulitplier, Fade);
        }

    }

}
