/*
 * Places pairs of lit and unlit light objects at even spacing along a path through Points, and
 * runs a repeating on/off Pattern along them. Start waits Delay seconds, then creates one pair per
 * spaced position under a "Pairs" child. Update shifts the pattern by one light every 1/|Speed|
 * seconds. The editor gizmo uses the same GetSpacedPoints, so its preview uses the same positions
 * that Start fills.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightLine : MonoBehaviour
{
    public Transform[] Points;
    public GameObject InactivePrefab;
    public GameObject ActivePrefab;

    public float Delay;

    [UnityEngine.Range(0.1f, 20f)]
    public float Spacing = 1;

    public int Speed = 5;
    public bool[] Pattern;

    /// <summary>
    /// Offset of the pattern along the lights; it wraps within the light count.
    /// </summary>
    int CurrentIndex;
    float LastUpdate;
    List<LightPair> Instances = new List<LightPair>();

    IEnumerator Start()
    {
        // Without both prefabs no lights are created, and Update then does nothing because
        // Instances is empty.
        if (InactivePrefab == null || ActivePrefab == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(Delay);

        // Make a subcontainer GameObject for things that aren't part of our lines
        GameObject pairs = new GameObject("Pairs");
        pairs.transform.parent = transform;
        pairs.transform.localPosition = Vector3.zero;

        foreach (Vector3 pos in GetSpacedPoints())
        {
            GameObject active = GameObject.Instantiate(ActivePrefab) as GameObject;
            active.transform.position = pos;
            active.transform.parent = pairs.transform;
            active.SetActive(true);

            GameObject inactive = GameObject.Instantiate(InactivePrefab) as GameObject;
            inactive.transform.position = pos;
            inactive.transform.parent = pairs.transform;
            inactive.SetActive(true);

            Instances.Add(new LightPair(inactive, active));
            // Each new pair starts by showing its active object.
            Instances[Instances.Count - 1].SetActive(true);
        }
    }

    void Update()
    {
        if (Instances.Count == 0)
        {
            return;
        }

        if (Speed == 0)
        {
            return;
        }

        if (Pattern.Length == 0)
        {
            return;
        }

        // Speed 5 steps every 0.2 seconds; the sign only sets the direction.
        if (Time.time >= LastUpdate + (1f / Mathf.Abs(Speed)))
        {
            LastUpdate = Time.time;
            if (Speed < 0)
            {
                CurrentIndex = (CurrentIndex + 1) % Instances.Count;
            }
            else
            {
                // Positive Speed lowers the offset, which moves lit lights toward higher indices.
                // With Pattern [on, off, off] and 6 lights, light 0 is lit at offset 0. At offset
                // 5, light 1 is lit, since (1 + 5) % 3 = 0.
                CurrentIndex = CurrentIndex - 1;
                if (CurrentIndex < 0)
                {
                    CurrentIndex += Instances.Count;
                }
            }

            for (int i = 0; i < Instances.Count; ++i)
            {
                // The pattern repeats every Pattern.Length lights, whatever the number of lights.
                int patternIndex = (i + CurrentIndex) % Pattern.Length;
                Instances[i].SetActive(Pattern[patternIndex]);
            }
        };
    }

    void OnDrawGizmosSelected()
    {
        // Display the line path and light positions when selected
        for (int i = 1; i < Points.Length; ++i)
        {
            if (Points[i - 1] == null || Points[i] == null)
            {
                continue;
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(Points[i - 1].position, Points[i].position);


            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(Points[i - 1].position, 0.3f);
            Gizmos.DrawSphere(Points[i].position, 0.3f);
        }

        Gizmos.color = Color.red;
        foreach (Vector3 pos in GetSpacedPoints())
        {
            Gizmos.DrawWireSphere(pos, 0.4f);
        }
    }

    /// <summary>
    /// Walks each segment and carries the leftover distance into the next, so spacing stays even
    /// across corners. With Spacing 1 and a first segment of length 2.5, points fall at 0, 1 and 2,
    /// and remainder becomes 0.5, so the next segment starts 0.5 in. A segment that ends exactly on
    /// a point gives a remainder equal to Spacing, so the shared corner is not placed twice.
    /// Segments with a missing end are skipped without changing remainder.
    /// </summary>
    private Vector3[] GetSpacedPoints()
    {
        List<Vector3> points = new List<Vector3>();
        if (Spacing > 0)
        {
            float remainder = 0;
            for (int i = 1; i < Points.Length; ++i)
            {
                if (Points[i - 1] == null || Points[i] == null)
                {
                    continue;
                }

                Vector3 direction = (Points[i].position - Points[i - 1].position);
                float length = direction.magnitude;

                Vector3 forward = direction.normalized;

                // Adjust the length based on what we have left over
                length -= remainder;

                int count = Mathf.FloorToInt(length / Spacing);

                // Include 0
                for (int j = 0; j <= count; ++j)
                {
                    points.Add(Points[i - 1].position + forward * (j * Spacing + remainder));
                }

                // Calculate the current remainder          
                remainder = Spacing - (length - Spacing * count);
            }
        }
        return points.ToArray();
    }

    class LightPair
    {
        public LightPair(GameObject inactive, GameObject active)
        {
            InactiveRenderer = inactive.GetComponent<MeshRenderer>();
            ActiveRenderer = active.GetComponent<MeshRenderer>();

            InactiveGO = inactive;
            ActiveGO = active;
        }

        private GameObject InactiveGO { get; set; }
        private GameObject ActiveGO { get; set; }

        private MeshRenderer InactiveRenderer { get; set; }
        private MeshRenderer ActiveRenderer { get; set; }

        /// <summary>
        /// Toggles the renderers when the objects have a MeshRenderer, and otherwise activates or
        /// deactivates the objects themselves. The active and inactive sides are always set
        /// opposite to each other.
        /// </summary>
        public void SetActive(bool visible)
        {
            if (InactiveRenderer != null)
            {
                InactiveRenderer.enabled = !visible;
            }
            else
            {
                InactiveGO.SetActive(!visible);
            }

            if (ActiveRenderer != null)
            {
                ActiveRenderer.enabled = visible;
            }
            else
            {
                ActiveGO.SetActive(visible);
            }
        }
    }
}
