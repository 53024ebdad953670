// Stand-in for DigitalRuby FastLineRenderer (DigitalRuby.FastLineRenderer): a component that keeps the
// line segments added to it, each with its properties, until Reset; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
    public enum FastLineRendererLineJoin
    {
        None,
        Round
    }

    public enum FastLineRendererLineSegmentType
    {
        None
    }

    public class FastLineRendererProperties
    {
        public Vector3 Start;
        public Vector3 End;
        public float Radius;
        public Color Color;
        public FastLineRendererLineJoin LineJoin;
        public FastLineRendererLineSegmentType LineType;
        public float LifeTime { get; private set; }

        public void SetLifeTime(float lifeTime)
        {
            LifeTime = lifeTime;
        }

        internal FastLineRendererProperties Copy()
        {
            return (FastLineRendererProperties)MemberwiseClone();
        }
    }

    public class FastLineRenderer : MonoBehaviour
    {
        public Material Material;
        public int SortOrderInLayer;
        public bool UseWorldSpace;
        public Vector3 BoundsScale;

        /// <summary>The segments added, each a copy of the properties given with its start and end.</summary>
        public readonly List<FastLineRendererProperties> Lines = new List<FastLineRendererProperties>();

        /// <summary>A new renderer on a child of the parent, with the template's settings.</summary>
        public static FastLineRenderer CreateWithParent(GameObject parent, FastLineRenderer template)
        {
            var go = new GameObject("FastLineRenderer");
            go.transform.SetParent(parent.transform, false);
            var renderer = go.AddComponent<FastLineRenderer>();
            renderer.Material = template.Material;
            renderer.SortOrderInLayer = template.SortOrderInLayer;
            renderer.UseWorldSpace = template.UseWorldSpace;
            renderer.BoundsScale = template.BoundsScale;
            return renderer;
        }

        /// <summary>Adds a segment for each pair of points.</summary>
        public void AddLines(FastLineRendererProperties props, IList<Vector3> points, Action<FastLineRendererProperties> callback, bool startCap, bool endCap)
        {
            for (int i = 0; i + 1 < points.Count; i += 2)
            {
                var line = props.Copy();
                line.Start = points[i];
                line.End = points[i + 1];
                if (callback != null)
                {
                    callback(line);
                }
                Lines.Add(line);
            }
        }

        /// <summary>There is no mesh to build: the segments are kept as added.</summary>
        public void Apply(bool sortLines)
        {
        }

        public void Reset()
        {
            Lines.Clear();
        }
    }
}
