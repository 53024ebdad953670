/*
 * Declares an empty PropertyAttribute that fields can be tagged with.
 */
using UnityEngine;

public class ReadOnlyInEditor : PropertyAttribute
{
    
}
