using System;
using System.Linq;
/// <summary>
/// Handy Class for Range types and extensions
/// </summary>
/// <typeparam name="T">Type for the Range</typeparam>
public class Range<T> where T : IComparable<T>

{
	/// <summary>
	/// Range Constructor
	/// </summary>
	/// <param name="min">Lower Limit of the Range</param>
	/// <param name="max">Upper Limit of the Range</param>
	public Range(T min, T max)
	{
		// Min and Max are neither checked nor swapped, so an inverted range can exist; IsValid
		// reports it.
		Min = min;
		Max = max;
	}

	/// <summary>
	/// Lower Limit of the Range.
	/// </summary>
	public T Min { get; set; }

	/// <summary>
	/// High Limit of the Range.
	/// </summary>
	public T Max { get; set; }

	/// <summary>
	/// Provide a string with format "[Min - Max]"
	/// </summary>
	/// <returns>State in String</returns>
	public override String ToString()
	{
		return String.Format("[{0} - {1}]", Min, Max);
	}

	/// <summary>
	/// Check validity of the Range
	/// </summary>
	public bool IsValid()
	{
		// A range with Min equal to Max is valid and holds exactly one value.
		return Min.CompareTo(Max) <= 0;
	}

	/// <summary>
	/// Check if a Value is present in the range
	/// </summary>
	public bool ContainsValue(T value)
	{
		// Both bounds are inclusive. On an inverted range this is always false.
		return (Min.CompareTo(value) <= 0) && (value.CompareTo(Max) <= 0);
	}

	/// <summary>
	/// Check if this Range is completely inside a given Range
	/// </summary>
	public bool IsInsideRange(Range<T> Range)
	{
		// If either range is inverted this returns false, even when the endpoints would otherwise
		// pass.
		return IsValid() && Range.IsValid() && Range.ContainsValue(Min) && Range.ContainsValue(Max);
	}

	/// <summary>
	/// Check if this Range completely contains a given Range
	/// </summary>
	public bool ContainsRange(Range<T> Range)
	{
		return IsValid() && Range.IsValid() && ContainsValue(Range.Min) && ContainsValue(Range.Max);
	}
}
