using UnityEngine;

public class CentreAndPointMe : MonoBehaviour
{
    public Transform ball1;
    public Transform ball2;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        var diff = ball1.position - ball2.position;

        // Puts this object at the midpoint between the two balls.
        transform.position = ball2.position + 0.5f * diff;

        var right = Vector3.up;
        // Turning the offset 90 degrees about the up axis makes this face across the line between
        // the balls rather than along it.
        transform.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(90.0f, right) * diff, right);
    }
}
