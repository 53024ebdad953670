using UnityEngine;

/// <summary>
/// An animated symbol: its animated art, its still pose (_staticGameObject) and an overlay shown
/// while its feature wins. Play runs the animation from where it stands; Rewind takes it back to
/// the start; MakeStatic stops it on its still pose.
/// </summary>
public class SymbolAnimation : MonoBehaviour
{
    /// <summary>
    /// How a win animation plays: its Spine animation, looping or once, and its speed.
    /// </summary>
    public class PaylineAnimationState
    {
        public string AnimationName = "animation";

        public bool Loop = true;

        public float Speed = 1f;
    }

    public GameObject _animatedGameObject;

    public GameObject _staticGameObject;

    public GameObject _featureWinOverlay;

    /// <summary>
    /// The reel whose mask clips the symbol, -1 for none.
    /// </summary>
    public int MaskId { get; private set; }

    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Seconds played since the last rewind.
    /// </summary>
    public float PlayTime { get; private set; }

    private PaylineAnimationState state;

    void Awake()
    {
        MaskId = -1;
    }

    void Update()
    {
        if (IsPlaying)
        {
            PlayTime += Time.deltaTime * state.Speed;
        }
    }

    public void Play(PaylineAnimationState state)
    {
        this.state = state;
        ShowAnimAndHideStatic();
        SkeletonAnimation skeleton = _animatedGameObject != null ? _animatedGameObject.GetComponentInChildren<SkeletonAnimation>() : null;
        if (skeleton != null)
        {
            skeleton.AnimationName = state.AnimationName;
        }
        IsPlaying = true;
    }

    public void Rewind()
    {
        PlayTime = 0f;
    }

    /// <summary>
    /// Shows the still pose; onlyStatic also hides the animated art. With updateLeaderboardLogic
    /// the animation stops advancing, else it keeps running behind the pose.
    /// </summary>
    public void MakeStatic(bool onlyStatic, bool updateLeaderboardLogic = false)
    {
        if (_staticGameObject != null)
        {
            _staticGameObject.SetActive(true);
        }
        if (onlyStatic && _animatedGameObject != null)
        {
            _animatedGameObject.SetActive(false);
        }
        if (updateLeaderboardLogic)
        {
            IsPlaying = false;
        }
    }

    public void ShowAnimAndHideStatic()
    {
        if (_animatedGameObject != null)
        {
            _animatedGameObject.SetActive(true);
        }
        if (_staticGameObject != null)
        {
            _staticGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clips the symbol to the reel's mask, so it shows only inside that reel.
    /// </summary>
    public void SetMaskIdToReel(int reelIndex)
    {
        MaskId = reelIndex;
        foreach (SkeletonRenderer skeleton in GetComponentsInChildren<SkeletonRenderer>(true))
        {
            skeleton.useMaskMaterial = true;
        }
    }
}
