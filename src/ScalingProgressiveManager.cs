using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the overall manager for our scaling progressives
/// It's the object that's going to be responsible for taking all the
/// data from metagame, etc and converting it into the actual 
/// progressive information for our game
/// </summary>
public class ScalingProgressiveManager
{
    // The number of progressives in this level
    public int ProgressiveCount;
    // The progressives in this level
    // This is going to be a sortedlist so that we can directly query for
    // The values in the JSON, since the main game build's manager builds
    // things in the metagame manner
    public SortedDictionary<int, ScalingProgressive> ProgressiveCollection;
    // Fixed progressives, where the min and max values are the same and the
    // times are 0 or null, and there is no difference between min and max values
    public SortedDictionary<int, ScalingProgressive> FixedProgressiveCollection;

    public int ProgToCelebrate = -1;

    /// <summary>
    /// Used as the bet until the first UpdateProgressives call.
    /// </summary>
    private float LastBetUsed = 1000000;

    // Do updates or not
    public bool DoUpdate
    {
        get; private set;
    }

    public ScalingProgressiveManager()
    {
        ProgressiveCollection = new SortedDictionary<int, ScalingProgressive>();
        FixedProgressiveCollection = new SortedDictionary<int, ScalingProgressive>();
        DoUpdate = true;
    }

    public ScalingProgressiveManager(List<ScalingProgressiveData> progList, float currBet = 1000000)
    {
        ProgressiveCollection = new SortedDictionary<int, ScalingProgressive>();
        FixedProgressiveCollection = new SortedDictionary<int, ScalingProgressive>();
        AddProgressivesFromList(progList, currBet);
        DoUpdate = true;
    }

    public void AddProgressive(ScalingProgressiveData data, float currBet = 1000000)
    {
        ScalingProgressive newProg =
            new ScalingProgressive(data.ID, data.IsScaling,
                data.MinimumValue, data.MaximumValue,
                data.MinimumTime, data.MaximumTime, data.MinimumBet,
                currBet);

        if (!newProg.IsFixed) ProgressiveCollection.Add(newProg.ID, newProg);
        else FixedProgressiveCollection.Add(newProg.ID, newProg);
    }

    public void AddProgressivesFromList(List<ScalingProgressiveData> progList, float currBet = 1000000)
    {
        // Overwritten rather than added to, so a second call leaves the count at the last list's
        // size only.
        ProgressiveCount = progList.Count;
        
        for(int i = 0; i < ProgressiveCount; i++)
        {
            ScalingProgressive newProg =
                new ScalingProgressive(progList[i].ID, progList[i].IsScaling,
                    progList[i].MinimumValue, progList[i].MaximumValue,
                    progList[i].MinimumTime, progList[i].MaximumTime,
                    progList[i].MinimumBet, currBet);

            if (!newProg.IsFixed) ProgressiveCollection.Add(newProg.ID, newProg);
            else FixedProgressiveCollection.Add(newProg.ID, newProg);
        }
    }

    /// <summary>
    /// Updates all the progressives in our ProgressiveCollection, called by
    /// The ScalingProgressiveUI object when it needs to update its info
    /// </summary>
    /// <param name="deltaTime"></param>
    /// <param name="currBet"></param>
    public void UpdateProgressives(float deltaTime, float currBet = 1000000)
    {
        // Remembered even while paused, so AwardProgressive uses the latest bet.
        LastBetUsed = currBet;
        if (DoUpdate)
        {
            foreach(KeyValuePair<int, ScalingProgressive> pro in ProgressiveCollection)
            {
                pro.Value.Update(deltaTime, currBet);
            }
            foreach (KeyValuePair<int, ScalingProgressive> pro in FixedProgressiveCollection)
            {
                pro.Value.Update(deltaTime, currBet);
            }
        }
    }
    
    /// <summary>
    /// Gets the progressive based on the ID provided
    /// </summary>
    public ScalingProgressive GetProgressive(int ID)
    {
        ScalingProgressive prog = null;
        if(ProgressiveCollection.TryGetValue(ID, out prog))
        {
            return prog;
        }
        else if(FixedProgressiveCollection.TryGetValue(ID, out prog))
        {
            return prog;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the progressive value associated with the the progressive id given
    /// </summary>
    public float GetProgressiveValue(int ID)
    {
        float v = 0.0f;
        ScalingProgressive p = GetProgressive(ID);
        if(p != null)
        {
            v = p.CurrentValue;
        }
        return v;
    }
    
    /// <summary>
    /// Gets whether or not the progressive is active or not
    /// </summary>
    public bool GetIsProgressiveActive(int ID)
    {
        bool returnValue = false;

        ScalingProgressive currentProgressive = GetProgressive(ID);
        if (currentProgressive != null)
        {
            returnValue = currentProgressive.IsActive;
        }

        return returnValue;
    }

    /// <summary>
    /// Gets all the progressives in this collection as a list
    /// </summary>
    public List<ScalingProgressive> GetAllProgressives()
    {
        List<ScalingProgressive> progs = new List<ScalingProgressive>();
        
        foreach(KeyValuePair<int, ScalingProgressive> prog in ProgressiveCollection)
        {
            progs.Add(prog.Value);
        }
        foreach (KeyValuePair<int, ScalingProgressive> prog in FixedProgressiveCollection)
        {
            progs.Add(prog.Value);
        }

        // Fixed and non-fixed progressives are merged into one list ordered by ID.
        progs.Sort(delegate(ScalingProgressive a, ScalingProgressive b)
        {
            return a.ID.CompareTo(b.ID);
        });

        return progs;
    }
    
    /// <summary>
    /// Resumes progressive updates
    /// </summary>
    public void ResumeUpdates()
    {
        DoUpdate = true;
    }

    /// <summary>
    /// Pause progressive updates
    /// </summary>
    public void PauseUpdates()
    {
        DoUpdate = false;
    }

    /// <summary>
    /// Awards the progressive of the given ID. Essentially this just gets the progressive
    /// With the passed ID and sets the next time on the progressive.
    /// NOTE this also pauses the updating so numbers don't increment.
    /// Return the int value for reSEEDS
    /// </summary>
    public float AwardProgressive(int ID)
    {
        PauseUpdates();
        float progValue = GetProgressiveValue(ID);
        GetProgressive(ID).DoSoftReset(LastBetUsed);
        ProgToCelebrate = ID;
        return progValue;
    }

    /// <summary>
    /// Walks IDs from ID upward to the progressive count and returns the first whose minimum bet is
    /// met, or the last one checked. IDs must run contiguously, otherwise this throws.
    /// </summary>
    public int GetProgIDForMinBet(double creditsBet, int ID)
    {
        List<ScalingProgressive> prog = GetAllProgressives();
        int picked = -1;
        for (int i = ID; i <= prog.Count; i++)
        {
            picked = i;
            ScalingProgressive pro = GetProgressive(picked);
            if (pro == null) throw new Exception("In ScalingProgressiveManager.cs:GetProgIDForMinBet - the progressive we're checking is null");
            if (pro.MinimumBet <= creditsBet)
            {
                break;
            }
        }
        if (picked == -1) throw new Exception("In ScalingProgressiveManager.cs:GetProgIDForMinBet - we didn't pick up a progressive");
        return picked;
    }

    /// <summary>
    /// Reading it clears the value, so each award is celebrated once.
    /// </summary>
    public int GetProgToCelebrate()
    {
        int currentID = ProgToCelebrate;
        ProgToCelebrate = -1;
        return currentID;
    }
}
