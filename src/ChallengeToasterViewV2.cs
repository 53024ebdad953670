/*
 * Challenge toaster showing the challenge name, percent complete, an optional countdown and a
 * badge, with a button that opens a challenge dialog for the active challenge. InitToaster fills
 * these in and starts a coroutine that refreshes the countdown every second until Close stops it.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class ChallengeToasterViewV2 : ToasterView
{
  public tk2dTextMesh ChallengeTitle;
  public tk2dSprite Icon;
  public tk2dUIItem SeeMoreButton;
  
  private double Goal;
  private Coroutine TimeUpdate;
  Challenge ChallengeObj;

  public override void Populate(Assets.SlotMachineLogic.ToasterConfig config)
  {
    base.Populate(config);
  }

  public void InitToaster(Challenge challenge, double newProgress)
  {
    ChallengeObj = challenge;
    ChallengeTitle.text = "'" + challenge.ChallengeName + "' Challenge";

    Goal = ChallengeManager.Instance.CalculateGoal(UserManager.Instance.User, challenge);
    float currentProgress = 0f;
    if (Goal != 0)
      currentProgress = Mathf.Floor((float)(newProgress / Goal) * 100);

    TitleText.text = currentProgress + "% Completed!";

    // Find event date range condition if one is set
    var eventDateRange = challenge.Conditions
            .OfType<DateRangeCondition>()
            .FirstOrDefault();

    // Only challenges with a date-range condition show the time left; others get an empty
    // description.
    if (eventDateRange != null)
    {
      DescriptionText.text = "Only " + ChallengeManager.Instance.FormatRemainingTime(challenge) + "!";
    }
    else
    {
      DescriptionText.text = string.Empty;
    }

    if (challenge.Badge != null)
    {
      ChallengeManager.Instance.DisplayChallengeImage(challenge.Badge, Icon);
    }

    SeeMoreButton.OnClick += SeeMoreButton_OnClick;

    TimeUpdate = StartCoroutine(UpdateTimers());
  }

  protected IEnumerator UpdateTimers()
  {
    while (true)
    {
      // Find event date range condition if one is set
      var eventDateRange = ChallengeObj.Conditions
              .OfType<DateRangeCondition>()
              .FirstOrDefault();

      if (eventDateRange != null)
      {
        DescriptionText.text = "Only " + ChallengeManager.Instance.FormatRemainingTime(ChallengeObj) + "!";
      }
      else
      {
        DescriptionText.text = string.Empty;
      }

      yield return new WaitForSeconds(1.0f);
    }
  }

  public override void Close()
  {
    if (TimeUpdate != null)
      StopCoroutine(TimeUpdate);

    base.Close();
  }

  void SeeMoreButton_OnClick()
  {
    //send user to challenge details
    var logic = FindObjectOfType<UILogic>();
    var eventDialog = logic.DialogManager.CreateAndQueueDialog<TimedChallengeDialogV2>();
    eventDialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
    // Dismisses this toaster's own config through the UI's toaster queue, after the dialog has
    // been queued.
    logic.Toaster.DismissToaster(Config); 
  }
}
