// Replaces 2D Toolkit (tk2d): the sprite animator and its library of clips. A playing clip
// advances on the frame loop, sets each frame's sprite on the sprite beside it, and when a clip
// that does not loop ends, the animator stops and calls AnimationCompleted.
using System;
using UnityEngine;

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;
    public bool playAutomatically;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    private tk2dSpriteAnimationClip currentClip;
    private float clipTime;
    private int frame = -1;
    private bool playing;

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return currentClip; }
    }

    public bool Playing
    {
        get { return playing; }
    }

    private void Start()
    {
        if (playAutomatically && Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length)
        {
            Play(Library.clips[DefaultClipId]);
        }
    }

    public void Play(string name)
    {
        Play(Library.GetClipByName(name));
    }

    public void Play(tk2dSpriteAnimationClip clip)
    {
        currentClip = clip;
        clipTime = 0f;
        frame = -1;
        playing = clip != null && clip.frames.Length > 0;
        if (playing)
        {
            SetFrame(0);
        }
    }

    public void Stop()
    {
        playing = false;
    }

    public virtual void LateUpdate()
    {
        UpdateAnimation(Time.deltaTime);
    }

    public void UpdateAnimation(float deltaTime)
    {
        if (!playing)
        {
            return;
        }
        clipTime += deltaTime * currentClip.fps;
        int count = currentClip.frames.Length;
        int next = (int)clipTime;
        if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
        {
            SetFrame(next % count);
        }
        else if (next < count)
        {
            SetFrame(next);
        }
        else
        {
            SetFrame(count - 1);
            playing = false;
            if (AnimationCompleted != null)
            {
                AnimationCompleted(this, currentClip);
            }
        }
    }

    private void SetFrame(int index)
    {
        if (index == frame)
        {
            return;
        }
        frame = index;
        tk2dSpriteAnimationFrame f = currentClip.frames[index];
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null)
        {
            sprite.SetSprite(f.spriteCollection, f.spriteId);
        }
    }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipByName(string name)
    {
        return Array.Find(clips, c => c.name == name);
    }
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Only Loop and Once exist in this stub. 2D Toolkit's clip also offers further wrap modes,
    /// such as PingPong and Single.
    /// </summary>
    public enum WrapMode { Loop, Once }

    public string name = "";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode;
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}
