// Replaces 2D Toolkit (tk2d): the UI manager (one per game, made on first use), the UI clock and
// the UI mask.
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
    private static tk2dUIManager instance;

    public Camera UICamera;

    public static tk2dUIManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
}

/// <summary>The time step the UI animates by.</summary>
public static class tk2dUITime
{
    public static float deltaTime
    {
        get { return Time.deltaTime; }
    }
}

/// <summary>Hides what lies behind its area at its depth; nothing is drawn here, so Build has no mesh to make.</summary>
public class tk2dUIMask : MonoBehaviour
{
    public float depth = 1f;

    public void Build()
    {
    }
}
