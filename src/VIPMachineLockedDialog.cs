/*
 * Shows a locked machine's card art and sends the shop button to the purchase dialog. Init prefers
 * a downloaded texture from Util.RemoteLobbyCardMap, keyed by machine name, and otherwise sets a
 * sprite of the same name. A map entry holding null leaves the image as it was.
 */
using UnityEngine;

public class VIPMachineLockedDialog : DialogView
{
    public tk2dSprite Image;

    public tk2dUIItem ShopButton;

    public tk2dUIItem CloseButton;

    private string MachineName;

    private void Start()
    {
        CloseButton.OnClick += CloseButton_Click;
        ShopButton.OnClick += ShopButton_Click;
    }

    public void Init(string machineName)
    {
        MachineName = machineName;
        if (Util.RemoteLobbyCardMap.ContainsKey(MachineName))
        {
            Texture2D texture2D = Util.RemoteLobbyCardMap[MachineName];
            if (texture2D != null)
            {
                Tk2dUtil.SwitchToTexture(Image, texture2D);
            }
        }
        else
        {
            Image.SetSprite(MachineName);
        }
    }

    private void CloseButton_Click()
    {
        Close();
    }

    private void ShopButton_Click()
    {
        UILogic uILogic = global::UnityEngine.Object.FindObjectOfType<UILogic>();
        if (uILogic != null)
        {
            uILogic.ShowPurchaseDialog("vip_machine_locked_dialog");
        }
        Close();
    }
}
