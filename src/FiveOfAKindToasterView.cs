/*
 * Toaster that only plays the shared slide and effects sequence.
 */
using UnityEngine;
using Assets.SlotMachineLogic;

public class FiveOfAKindToasterView : ToasterView
{
  public override void Populate(ToasterConfig config)
  {
    Config = config;
    InitVFXSFXToaster();
  }
}
