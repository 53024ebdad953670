/*
 * Runs queued actions on Unity's main thread. Any caller adds an Action through QueueActionStatic
 * or its instance wrapper, and each frame Update dequeues at most one action and runs it. Both
 * sides lock on the shared static queue. Accessing Instance creates the runner object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityRunner : MonoBehaviour
{
    private static UnityRunner mInstance;

    public static UnityRunner Instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject newGameObject = new GameObject("UnityRunner");
                if (Application.isPlaying == true)
                {
                    // Keep the runner object alive across scene changes.
                    DontDestroyOnLoad(newGameObject);
                }
                mInstance = newGameObject.AddComponent<UnityRunner>();

                if (Queue == null)
                    Queue = new Queue<Action>();
            }

            return mInstance;
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
        // The unlocked Count check skips taking the lock on empty frames, so the count is checked
        // again under the lock before dequeuing.
        if (Queue.Count > 0)
        {
            lock (Queue)
            {
                if (Queue.Count > 0)
                {
                    Action next = Queue.Dequeue();
                    // The action runs while the lock is held, so callers enqueueing meanwhile wait
                    // for it. Three queued actions take three frames.
                    next();
                }
            }
        }
    }

    static private Queue<Action> Queue;


    public void QueueAction(Action action)
    {
        QueueActionStatic(action);
    }

    public static void QueueActionStatic(Action action)
    {
        if (action == null)
            return;

        if (Queue == null)
            Queue = new Queue<Action>();

        lock (Queue)
        {
            Queue.Enqueue(action);
        }
    }
}
