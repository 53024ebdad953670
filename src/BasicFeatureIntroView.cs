/*
 * Shows a timed splash for a bonus feature, then slides and scales an icon toward the feature UI's
 * icon before closing itself and revealing that UI. Init has to run first, because it stores the
 * root, the feature UI and the camera, hooks the close button and starts the remote image loads.
 * Start hides the feature UI, shows the splash and starts the auto-close timer. Either the timer
 * or the close button leads into CoTweenAndClose, and the IsClosing flag lets that run only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Shows a splash introducing a bonus feature before revealing the feature UI
/// </summary>
public class BasicFeatureIntroView : DialogView
{
    public tk2dUIItem CloseButton;
    public tk2dSprite BgIcon;
    public tk2dSprite BgImage;
    public tk2dSprite BgIconTrans;
    public tk2dSprite BgIconTrans2;
    [Tooltip("Delay before close in seconds")]
    public float AutoCloseDelay;

    // Containers for splash view and transition center
    public GameObject SplashContainerObject;
    public GameObject IconContainerObject;

    // Tween between the splash icon and the bonus intro icon center
    public Transform IconTransform;
    public Transform IconTweenToTransform;
    public float IconTweenDuration;

    // Sounds
    public AudioClip StartSound;
    public AudioClip TransitionSound;

    private MatchXFeatureUI FeatureUI;        
    private Camera Camera;           
    private Coroutine AutoCloseCoroutine;
    private bool IsClosing;
    private SimpleMachineRoot Root;
    private Dictionary<string, object> RemoteImageURLs;

    public void Start()
    {
        // Start reads FeatureUI, which only Init assigns, so Init must be called before Unity runs
        // Start.
        FeatureUI.gameObject.SetActive(false);
        SplashContainerObject.SetActive(true);
        IconContainerObject.SetActive(false);
        AutoCloseCoroutine = StartCoroutine(CoAutoClose());

        SlotsAudioManager.Instance.PlayUnique(StartSound);
    }

    public void Init(SimpleMachineRoot root, MatchXFeatureUI featureUI, Dictionary<string, object> remoteImageURLs)
    {
        Root = root;
        FeatureUI = featureUI;
        Camera = root.UI.Camera;
        RemoteImageURLs = remoteImageURLs;

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }        

        // Load the Background Bonus Image
        BgImage.gameObject.SetActive(true);

        // A missing key gives an empty URL instead of throwing. The icon lookup below follows the
        // same pattern.
        string bgImage = (remoteImageURLs.ContainsKey("BonusIntroBgImage")) ? remoteImageURLs["BonusIntroBgImage"] as string : string.Empty;

        StartCoroutine(Util.LoadRemoteAsset(BgImage, bgImage, 0.015f, 0.015f));        
        
        // Load the Background Bonus Icon
        BgIcon.gameObject.SetActive(true);

        string bgIcon = (remoteImageURLs.ContainsKey("BonusIntroBgIcon")) ? remoteImageURLs["BonusIntroBgIcon"] as string : string.Empty;
        // One icon URL feeds three sprites: the splash icon and both transition copies.
        StartCoroutine(Util.LoadRemoteAsset(BgIcon, bgIcon, 0.008f, 0.008f));
        StartCoroutine(Util.LoadRemoteAsset(BgIconTrans, bgIcon, 0.008f, 0.008f));
        StartCoroutine(Util.LoadRemoteAsset(BgIconTrans2, bgIcon, 0.008f, 0.008f));

        // Music stays stopped for the whole splash. CoTweenAndClose restarts the main machine
        // music when the transition begins.
        Root.StopCurrentMusic();
    }

    private void CloseButton_OnClick()
    {
        // Stopping the timer prevents a later close; CoTweenAndClose ignores any repeated start.
        StopCoroutine(AutoCloseCoroutine);
        StartCoroutine(CoTweenAndClose());
    }

    private IEnumerator CoAutoClose()
    {
        yield return new WaitForSeconds(AutoCloseDelay);

        StartCoroutine(CoTweenAndClose());
    }

    private IEnumerator CoTweenAndClose()
    {
        // IsClosing is set and never cleared. The transition, Close and the feature UI Init
        // therefore happen once per view, even if both the timer and the button fire.
        if (IsClosing)
        {
            yield break;
        }
        IsClosing = true;

        // Sound 
        SlotsAudioManager.Instance.PlayUnique(TransitionSound);

        // Play main machine music
        if (Root.MainMachineView.Music != null)
        {
            Root.PlayMachineMusic(Root.MainMachineView.Music, 2.0f, Root.MainMachineView.MusicMixerGroup, Root.MainMachineView.LoopMusic, true);
        }

        // Animate the icon from the splash to the background intro icon
        SplashContainerObject.SetActive(false);
        IconContainerObject.SetActive(true);

        // The target transform is moved to the computed point. Its localScale is the end value of
        // the scale tween.
        IconTweenToTransform.position = CalculateTweenToPosition();

        Tweener transformTween = HOTween.To(IconTransform, IconTweenDuration, "position", IconTweenToTransform.position);
        Tweener scaleTween = HOTween.To(IconTransform, IconTweenDuration, "localScale", IconTweenToTransform.localScale);

        // Only the position tween is awaited. Both tweens use IconTweenDuration, so the scale
        // finishes at the same moment.
        yield return StartCoroutine(transformTween.WaitForCompletion());

        Close();

        // The feature UI is revealed and initialised only after Close, using the URL dictionary
        // passed into Init.
        FeatureUI.gameObject.SetActive(true);
        FeatureUI.Init(RemoteImageURLs);
    }

    private Vector3 CalculateTweenToPosition()
    {
        // A line of sight runs from the camera to the feature UI's icon. It is intersected with a
        // plane that faces the camera's forward axis and passes through the current icon position.
        // The icon therefore keeps its depth and ends at the screen spot over the feature icon.
        Ray pointerRay = new Ray(Camera.transform.position, (FeatureUI.IconTransform.position - Camera.transform.position).normalized);
        Plane midPlane = new Plane(Camera.transform.forward, IconTransform.position);
        float enter = 0.0f;

        midPlane.Raycast(pointerRay, out enter);

        return (pointerRay.origin + pointerRay.direction * enter);
    }
}
