using Engine;
using UnityEngine;

/// <summary>
/// Handle extensions between Unity Vector and Engine Point
/// </summary>
public static class PointExtensions
{

    /// <summary>
    /// Convert an Engine Point to a Unity Vector2
    /// </summary>
	public static Vector2 ToVector2(this Point point)
	{
		return new Vector2(point.X, point.Y);
	}

    /// <summary>
    /// Convert an Engine Point to a Unity Vector3
    /// </summary>
	public static Vector3 ToVector3(this Point point)
	{
		return new Vector3(point.X, point.Y, 0);
	}

    /// <summary>
    /// Convert a Unity Vector3 to an Engine Point
    /// </summary>
	public static Point ToPoint(this Vector3 vector)
	{
		// This drops z and rounds to the nearest integer. Mathf.RoundToInt sends .5 to the even
		// neighbour, so 2.5 gives 2 and 3.5 gives 4.
		return new Point(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
	}

	/// <summary>
	/// Calculate the Manhattan Distance between a Point and (0,0)
	/// </summary>
	public static int Manhattan(this Point point)
	{
		// For example, point (3, -4) gives 7.
		return Mathf.Abs(point.X) + Mathf.Abs(point.Y);
	}
}
