/*
 * An empty marker component that DeleteComponent destroys at start on fresh loads.
 */
using UnityEngine;

[AddComponentMenu("Storage/Tests/Deleted Component")]
public class DeletedComponent : MonoBehaviour
{
}
