using UnityEngine;

/// <summary>
/// Makes a player's display name for the jackpot toasts of other players' wins: a first name and
/// the initial of a last name, e.g. "Maria K.".
/// </summary>
public static class NameGenerator
{
    private static readonly string[] FirstNames =
    {
        "James", "Maria", "Robert", "Linda", "Michael", "Susan", "David", "Karen", "William", "Nancy",
        "Richard", "Betty", "Joseph", "Helen", "Thomas", "Sandra", "Charles", "Donna", "Daniel", "Carol",
        "Paul", "Ruth", "Mark", "Sharon", "George", "Laura", "Kenneth", "Diane", "Steven", "Joyce"
    };

    private const string Initials = "ABCDEFGHJKLMNOPRSTVW";

    public static string GenerateName()
    {
        return FirstNames[Random.Range(0, FirstNames.Length)] + " " + Initials[Random.Range(0, Initials.Length)] + ".";
    }
}
