using System.Collections.Generic;

/// <summary>
/// Small helpers on lists, dictionaries, numbers and strings that the game calls as extensions.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Shuffles the list in place (Fisher-Yates), with Unity's Random unless a generator is given.
    /// </summary>
    public static void Shuffle<T>(this List<T> list, System.Random random = null)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = random != null ? random.Next(i + 1) : UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    /// <summary>
    /// Position of the pair in the dictionary's enumeration order, or -1.
    /// </summary>
    public static int IndexOf<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> pair)
    {
        int index = 0;
        foreach (KeyValuePair<TKey, TValue> entry in dictionary)
        {
            if (EqualityComparer<TKey>.Default.Equals(entry.Key, pair.Key) && EqualityComparer<TValue>.Default.Equals(entry.Value, pair.Value))
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// The number with its English ordinal suffix, e.g. 1st, 2nd, 3rd, 11th, 22nd.
    /// </summary>
    public static string Ordinal(this int number)
    {
        int tens = number % 100;
        int ones = number % 10;
        string suffix = tens >= 11 && tens <= 13 ? "th" : ones == 1 ? "st" : ones == 2 ? "nd" : ones == 3 ? "rd" : "th";
        return number + suffix;
    }

    public static bool IsNOTNullOrEmpty(this string value)
    {
        return !string.IsNullOrEmpty(value);
    }
}
