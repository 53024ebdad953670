/*
 * Endlessly fades the material color from its starting value to blue and back, about three seconds
 * each way, unless the object is being restored.
 */
using System.Collections;
using UnityEngine;

public class ColorMe : MonoBehaviourEx
{
    public ColorMe()
    {
    }

    void Start()
    {
        if (!GetComponent<UniqueIdentifier>().IsDeserializing)
        {
            StartCoroutine("DoColorMe");
        }
    }

    IEnumerator DoColorMe()
    {
        var color = GetComponent<Renderer>().material.color;
        var target = Color.blue;
        while (true)
        {
            var t = 0.0f;
            while (t < 1.0f)
            {
                GetComponent<Renderer>().material.color = Color.Lerp(color, target, t);
                // t reaches 1 after about 3 seconds; at 60 fps it grows by about 0.0056 per frame.
                t += Time.deltaTime / 3.0f;
                yield return null;
            }
            t = 0.0f;
            while (t < 1.0f)
            {
                GetComponent<Renderer>().material.color = Color.Lerp(target, color, t);
                t += Time.deltaTime / 3.0f;
                yield return null;
            }
        }
    }
}
