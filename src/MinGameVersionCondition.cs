/*
 * Compares the running game version with a minimum version and is valid when the game's is equal
 * or higher. Both dotted strings are split, padded to the same number of parts, and each part is
 * zero-padded to the same width. The joined digits are then compared as single integers.
 */
using System;
using UnityEngine;

public class MinGameVersionCondition : Condition
{
    public MinGameVersionCondition(string minGameVersion)
    {
        this.MinGameVersion = minGameVersion;
    }

    public string MinGameVersion { get; private set; }

    public override bool IsValid()
    {
        string gameVersion = PlatformConstants.GAME_VERSION;

        string[] gameVersionParts = gameVersion.Split('.');
        string[] minVersionParts = this.MinGameVersion.Split('.');

        // treat missing trailing parts as zero so both versions have the same part count
        int partCount = Math.Max(gameVersionParts.Length, minVersionParts.Length);
        gameVersionParts = PadParts(gameVersionParts, partCount);
        minVersionParts = PadParts(minVersionParts, partCount);

        // need to pad the numbers with zeros to do a comparison
        for (int i = 0; i < minVersionParts.Length; i++)
        {
            // Equal widths make the digit strings compare like the versions. For game "1.10.2"
            // against minimum "1.9", the parts become 1/10/2 and 1/09/0, giving 1102 >= 1090,
            // which is valid.
            if (minVersionParts[i].Length > gameVersionParts[i].Length)
            {
                int padLength = minVersionParts[i].Length - gameVersionParts[i].Length;
                for (int j = 0; j < padLength; j++)
                {
                    gameVersionParts[i] = "0" + gameVersionParts[i];
                }
            }
            else if (gameVersionParts[i].Length > minVersionParts[i].Length)
            {
                int padLength = gameVersionParts[i].Length - minVersionParts[i].Length;
                for (int j = 0; j < padLength; j++)
                {
                    minVersionParts[i] = "0" + minVersionParts[i];
                }
            }
        }

        // Non-numeric parts make Convert.ToInt32 throw, and so does a joined value beyond the int
        // range.
        int numericMinVersion = Convert.ToInt32(string.Join(string.Empty, minVersionParts));
        int numericGameVersion = Convert.ToInt32(string.Join(string.Empty, gameVersionParts));

        return (numericGameVersion >= numericMinVersion);
    }

    /// <summary>
    /// Appends "0" parts up to count; arrays already that long are returned unchanged.
    /// </summary>
    private static string[] PadParts(string[] parts, int count)
    {
        if (parts.Length >= count)
        {
            return parts;
        }
        string[] padded = new string[count];
        for (int i = 0; i < count; i++)
        {
            padded[i] = i < parts.Length ? parts[i] : "0";
        }
        return padded;
    }
    public const string ConfigKey = "MinGameVersion";
}
