/*
 * Plain holder for a set flag and three integer reel-stop values.
 */
using UnityEngine;

public class SyncReelStopData
{
    public bool DataIsSet;
    public int UpwardsSearch;
    public int DownwardSearch;
    public int LandingZoneOffset;

    public SyncReelStopData()
    {
    }
}
