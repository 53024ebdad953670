/*
 * Challenge-bundle toaster that plays the shared slide and effects sequence and fills in the
 * description and image. When clicked while the current challenge key is "ChallengeBundles", it
 * opens the active challenge's dialog.
 */
using UnityEngine;
using Assets.SlotMachineLogic;

public class ChallengeBundlesToasterView : ToasterView
{
  public override void Populate(ToasterConfig config)
  {
    Config = config;
    // Positions set on the view win when both x values are nonzero. They are written into the
    // shared config, so the manager's slide tweens use them too.
    if (StartPosition.x != 0 && EndPosition.x != 0)
    {
      Config.StartPosition = StartPosition;
      Config.EndPosition = EndPosition;
    }
    StartPosition = Config.StartPosition;
    EndPosition = Config.EndPosition;
    InitVFXSFXToaster();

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
  }

  void Start()
  {
    if (ClickArea != null)
    {
      ClickArea.OnClickUIItem += ClickHandler;
    }
  }

  void ClickHandler(tk2dUIItem btn)
  {
    var logic = FindObjectOfType<UILogic>();
    if (logic != null && ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
    {
      ChallengeManager.Instance.InitChallengeDialog(logic, ChallengeManager.Instance.ActiveChallenge);
    }
  }
}
