/*
 * Builds a readable path naming each object from the root down to this transform.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
    public static string GetFullHierarchyPath(this Transform transform)
    {
        var names = new List<string>();
        for (var current = transform; current != null; current = current.parent)
        {
            names.Add(current.gameObject.name);
        }
        // Reversing puts the root first, so a "Panel" under a "Canvas" gives "Canvas - Panel".
        names.Reverse();
        return string.Join(" - ", names.ToArray());
    }
}
