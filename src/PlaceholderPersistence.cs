using System;
using Engine;
using UnityEngine;

// A data persistence helper that does nothing, to be used during debugging/gameplay testing only.
public class PlaceholderPersistence : IPersistence
{
    /// <summary>
    /// Saves nothing, and runs onComplete immediately on the calling thread.
    /// </summary>
    public void SaveUser(User user, System.Action onComplete)
    {
        Debug.Log("Placeholder SaveUser called!");

        // Run this once we're done.
        if (onComplete != null) onComplete();
    }

    /// <summary>
    /// Always hands back a fresh default user.
    /// </summary>
    public void LoadUser(System.Action<User> onComplete)
    {
        var newUser = new User();

        Debug.Log("Placeholder LoadUser called!");
        onComplete(newUser);
        Debug.Log("Placeholder LoadUser completed!");
    }
}
