/*
 * Sets one of two inspector scales at start from height divided by width. A ratio within 0.1 of
 * 0.5625 uses the 16:9 scale, and one within 0.1 of 0.75 uses the 4:3 scale. Any other ratio keeps
 * the current scale, and z is never changed.
 */
using UnityEngine;

public class ScaleToScreenFit : MonoBehaviour
{
    private const float OffsetValue = .1f;
    private const float Ratio_16_9 = 0.5625f;
    private const float Ratio_4_3 = 0.75f;
    
    public Vector2 Scales_Ratio_16_9;
    public Vector2 Scales_Ratio_4_3;
    void Start()
    {
        float height = Screen.height;
        float width = Screen.width;
        float ratio = height / width;
        if (Mathf.Abs(ratio - Ratio_16_9) <= OffsetValue)
        {
            Set16_9();
        }
        // The two ranges overlap from 0.65 to 0.6625. There both checks pass, and the 4:3 scale,
        // applied second, wins.
        if (Mathf.Abs(ratio - Ratio_4_3) <= OffsetValue)
        {
            Set4_3();
        }

    }

    void Set16_9()
    {
        gameObject.transform.localScale = new Vector3(Scales_Ratio_16_9.x, Scales_Ratio_16_9.y, gameObject.transform.localScale.z);
    }

    void Set4_3()
    {
        gameObject.transform.localScale = new Vector3(Scales_Ratio_4_3.x, Scales_Ratio_4_3.y, gameObject.transform.localScale.z);
    }
}
