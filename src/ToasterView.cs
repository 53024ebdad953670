/*
 * Base toaster view. Populate copies a config's texts, image and positions onto the view.
 * InitVFXSFXToaster, used by subclasses, plays a full self-contained cycle of sliding in, holding
 * with effects on, and sliding out.
 */
using UnityEngine;
using Holoville.HOTween;
using Assets.SlotMachineLogic;

public class ToasterView : MonoBehaviour
{
  public const string DiamondImage = "xp_diamond";
  public const string MachineLevelImage = "ui_machine_level";

  public tk2dTextMesh TitleText;
  public tk2dTextMesh DescriptionText;
  public tk2dSprite ImageSprite;

  public Vector3 StartPosition;
  public Vector3 EndPosition;

  public ToasterConfig Config;
  public GameObject VFX;
  public GameObject SFX;

  public tk2dUIItem ClickArea;

  public virtual void Populate(ToasterConfig config)
  {
    // Texts and the image change only when both the target and the config value are present, so
    // prefab defaults stay otherwise.
    Config = config;
    // Title Text
    if (TitleText != null && !string.IsNullOrEmpty(config.Title))
    {
      TitleText.text = config.Title;
    }

    // Description text
    if (DescriptionText != null && !string.IsNullOrEmpty(config.Description))
    {
      DescriptionText.text = config.Description;
    }

    // Image Sprite
    if (ImageSprite != null && !string.IsNullOrEmpty(config.Image))
    {
      ImageSprite.SetSprite(config.Image);
    }

    StartPosition = config.StartPosition;
    EndPosition = config.EndPosition;
  }

  /// <summary>
  /// Needs Config set first, because the step timings come from its AnimateIn, StayOn and Out
  /// seconds.
  /// </summary>
  protected void InitVFXSFXToaster()
  {
    StartPosition = Config.StartPosition;
    EndPosition = Config.EndPosition;
    transform.localPosition = StartPosition;
    if (VFX != null)
    {
      VFX.SetActive(false);
    }
    if (SFX != null)
    {
      SFX.SetActive(false);
    }
    Sequence seq = new Sequence();
    seq.Append(HOTween.To(transform, Config.AnimateInTimeInSec, new TweenParms().Prop("localPosition", EndPosition)));
    seq.AppendCallback(() =>
    {
      if (VFX != null)
      {
        VFX.SetActive(true);
      }
      if (SFX != null)
      {
        SFX.SetActive(true);
      }
    });
    seq.AppendInterval(Config.AnimateStayOnTimeInSec);
    seq.AppendCallback(() =>
    {
      if (VFX != null)
      {
        VFX.SetActive(false);
      }
      if (SFX != null)
      {
        SFX.SetActive(false);
      }
    });
    seq.Append(HOTween.To(transform, Config.AnimateOutTimeInSec, new TweenParms().Prop("localPosition", StartPosition)));
    seq.Play();
  }

  /// <summary>
  /// Hook called by ToasterManager just before it destroys the view; subclasses release their own
  /// work here.
  /// </summary>
  public virtual void Close()
  {
    
  }
}
