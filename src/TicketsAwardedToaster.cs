/*
 * Ticket award toaster that counts the description text up to EndCount.
 */
using UnityEngine;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween;
using System;
using Assets.SlotMachineLogic;

public class TicketsAwardedToaster : ToasterView
{
  public override void Populate(ToasterConfig config)
  {
    Config = config;
    InitVFXSFXToaster();

    if (DescriptionText != null)
    {
      // Starts at the gain when EndCount exceeds Count. For example, Count 40 and EndCount 100
      // shows 60, which then rises to 100 after a one-second pause.
      DescriptionText.text =  config.EndCount > config.Count ? "" + (config.EndCount - config.Count) : "" + config.EndCount;
      var seq = new Sequence();
      seq.AppendInterval(1f);
      seq.Append(HOTween.To(this, 1, new TweenParms().Prop("TicketText", new PlugDouble(config.EndCount)).Ease(EaseType.EaseOutCirc)));
      seq.Play();
    }
  }

  public double TicketText
  {
    get
    {
      return Convert.ToDouble(DescriptionText.text);
    }
    set
    {
      DescriptionText.text = string.Format("{0:n0}", value);
    }
  }
}
