using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screen shown after a purchase that granted PurchaseSweetenerTokens, set up from the
/// PurchaseSweetener section of the remote config (WheelPurchaseSweetener is the wheel).
/// </summary>
public abstract class PurchaseSweetener : MonoBehaviour
{
    public abstract void Init(Dictionary<string, object> data, Action onCompleteAction, bool showStartupAnimation = false);
}
