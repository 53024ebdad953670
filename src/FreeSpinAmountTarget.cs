/*
 * Shows the user's FreeSpin resource count. It reads the count once at Start, and SetAmount can
 * set it later.
 */
using System;
using UnityEngine;

public class FreeSpinAmountTarget : MonoBehaviour
{
    public tk2dTextMesh Text;
    public string FormattedMessage;

    private void Start()
    {
        if (UserManager.Instance.User.Resources.ContainsKey("FreeSpin"))
        {
            SetAmount(UserManager.Instance.User.GetResource("FreeSpin").Count);
        }
    }

    public void SetAmount(double amount)
    {
        if(Text == null)
        {
            return;
        }

        if(String.IsNullOrEmpty(FormattedMessage))
        {
            // The cast truncates, so 3.9 shows as 3. FormattedMessage receives the count as its
            // {0} argument.
            Text.text = ((int)amount).ToString();
        }
        else
        {
            Text.text = String.Format(FormattedMessage, ((int)amount));
        }
    }
}
