using System;
using UnityEngine;

/// <summary>
/// This is the object that will hold all our actual Scaling Progressive data
/// Use this to get approrpiate amounts, for each progressive, the storyboard builder
/// will make a collection of these for us to use for each progressive
/// </summary>
public class ScalingProgressive
{
    // The actual member variables here
    public int ID;
    public bool IsScaling;
    public bool IsFixed;
    public float BaselineValue;
    public float CurrentValue;
    public float MinimumValue;
    public float MaximumValue;
    public float CurrentTime;
    public float ResetTime;
    public float MinimumTime;
    public float MaximumTime;
    public float IncreasePerSecond;
    public float MinimumBet;
    public bool IsActive;

    public ScalingProgressive(int id, bool isScaling, float minValue,
        float maxValue, float minTime, float maxTime, float minBet, float currBet)
    {
        ID = id;
        IsScaling = isScaling;
        MinimumValue = minValue;
        MaximumValue = maxValue;
        MinimumTime = minTime * 60f;
        MaximumTime = maxTime * 60f;

        // Zero times and equal values make a fixed prize that never grows or resets, and this
        // avoids dividing by a zero MaximumTime below.
        if (MinimumTime == 0 && MaximumTime == 0 && MinimumValue == MaximumValue)
        {
            IsFixed = true;
            CurrentValue = MinimumValue;
            BaselineValue = CurrentValue;
            CurrentTime = 0f;
            ResetTime = 0;
            IncreasePerSecond = 0;
        }
        else
        {
            IsFixed = false;
            // Grows from min to max across MaximumTime; e.g. 100 to 700 over 600 s is 1 per
            // second.
            IncreasePerSecond = (MaximumValue - MinimumValue) / MaximumTime;
            // Do initial reset
            DoReset(currBet);
            // Roll the initial variation
            Update(UnityEngine.Random.Range(MinimumTime, (ResetTime * 0.5f)), currBet);
        }

        // Set after the initial Update, which compares against MinimumBet while it is still 0.
        MinimumBet = minBet;
        IsActive = (currBet >= MinimumBet);
    }
    
    /// <summary>
    /// Will trigger a reset softly, unlike a normal rollover, it can be claimed
    /// and won't rollover immediately, but start a new countdown timer
    /// </summary>
    /// <param name="currBet">the current bet to calculate the new reset</param>
    public void DoSoftReset(float currBet)
    {
        // Unlike DoReset, CurrentValue is left as it is, so the awarded amount stays shown until
        // the next Update.
        ResetTime = UnityEngine.Random.Range(MinimumTime, MaximumTime);
        CurrentTime = 0f;
        BaselineValue = MinimumValue;
    }
    
    /// <summary>
    /// Reset this progressive's values and get a new time to wait for
    /// </summary>
    public void DoReset(float currBet)
    {
        ResetTime = UnityEngine.Random.Range(MinimumTime, MaximumTime);
        CurrentTime = 0f;
        BaselineValue = MinimumValue;
        CurrentValue = BaselineValue * currBet;
    }
    
    /// <summary>
    /// Update this progressive, increase or reset it based on provided data, return the current value
    /// We need to know the current bet to return the correct value (it may be multiplied by the current bet)
    /// Remember, we return the reset VALUE, not the time ;)
    /// Returns 0 if gets a reset
    /// </summary>
    public float Update(float deltaTime, float currBet)
    {
        float bet;
        
        if (IsScaling) bet = currBet;
        else bet = 1f;
        
        float ret = 0f;
        
        if (!IsFixed)
        {
            // Increase the 'raw' value that this progrssive has
            BaselineValue += (IncreasePerSecond * deltaTime);
            // Set the current value to the adjusted value
            CurrentValue = BaselineValue * bet;

            CurrentTime += deltaTime;
            if (CurrentTime >= ResetTime)
            {
                ret = CurrentValue;
                // Called with the effective bet, which is 1 for non-scaling progressives.
                DoReset(bet);
            }
        }
        else
        {
            CurrentValue = BaselineValue * bet;
        }

        // Compares the player's actual bet, as the constructor does, for every progressive.
        if (currBet >= MinimumBet) IsActive = true;
        else IsActive = false;

        return ret;
    }
}
