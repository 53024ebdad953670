/*
 * Lets the player choose between the machine's progressive qualifying minimum bet and the first
 * bet available at their level. ShouldShowBetSelect decides whether the dialog is needed. Init
 * then takes the slot config and machine UI, loads the machine's progressive config, labels both
 * buttons and logs a view. Either button logs the choice and applies the bet to UserManager, the
 * machine UI and any GameLogic, then refreshes the progressive UI, closes, and shows a green or
 * red toaster. Update keeps the grand jackpot label current.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleProgressiveBetDialog : DialogView
{
    public tk2dUIItem QualifyingBtn;
    public tk2dUIItem NonQualifyingBtn;
    public tk2dTextMesh GrandJackpotText;

    private double m_qualifyingBetAmount;
    private double m_nonQualifyingBetAmount;
    private string m_machineName;
    private BaseMachineSpecificUI m_machineUI;
    private Engine.ProgressiveJackpotConfig m_machineProgressiveJackpotConfig;

    public void Init(Engine.SlotConfig slotConfig, BaseMachineSpecificUI machineUI)
    {
        m_machineName = slotConfig.Name;
        m_machineUI = machineUI;
        m_machineProgressiveJackpotConfig = Engine.GameConfig.Instance.GetProgressiveConfigForMachine(m_machineName);

        QualifyingBtn.OnDown += QualifyingButonClicked;
        NonQualifyingBtn.OnDown += NonQualifyingClicked;

        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialogView",
                                       new Dictionary<string, object> { { "Machine", m_machineName } });

        var bets = Util.GetBets(UserManager.Instance.User.Level.LevelNum, slotConfig);
        // Util.GetBets must return at least one bet; its first entry becomes the non-qualifying
        // option.
        m_nonQualifyingBetAmount = bets[0].BetAmount;
        // Init reads the progressive config without the null check that ShouldShowBetSelect makes,
        // so the machine must have one.
        m_qualifyingBetAmount = m_machineProgressiveJackpotConfig.MinBet;

        //Set the bet values on the labels of the buttons
        QualifyingBtn.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0:n0}", m_qualifyingBetAmount);
        NonQualifyingBtn.GetComponentInChildren<tk2dTextMesh>().text = string.Format("{0:n0}", m_nonQualifyingBetAmount);
    }

    private void QualifyingButonClicked()
    {
        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialog",
                                       new Dictionary<string, object>
                                       {
                                           { "QualifyingBet", true },
                                           { "Machine", m_machineName },
                                           { "Amount", m_qualifyingBetAmount }
                                       });

        HandleBetPress(m_qualifyingBetAmount);
        m_machineUI.ShowGreenProgressiveToaster();
    }

    private void NonQualifyingClicked()
    {
        StatsManager.Instance.LogEvent("ProgressiveBetSelectDialog",
                                       new Dictionary<string, object>
                                       {
                                           { "QualifyingBet", false },
                                           { "Machine", m_machineName },
                                           { "Amount", m_qualifyingBetAmount }
                                       });

        HandleBetPress(m_nonQualifyingBetAmount);
        // The red toaster is given the qualifying amount, the bet needed to qualify.
        m_machineUI.ShowRedProgressiveToaster(m_qualifyingBetAmount);
    }

    private void HandleBetPress(double newBetAmount)
    {
        UserManager.Instance.SetBet(newBetAmount, 0d);

        m_machineUI.Bet = newBetAmount;

        GameLogic logic = FindObjectOfType<GameLogic>();
        if (logic != null)
        {
            // The bet is pushed to GameLogic only when one exists in the scene.
            logic.Bet = newBetAmount;
        }

        m_machineUI.ModifyProgressiveUI(showToaster: true);

        // Close runs before the click handlers show their toaster, so the toaster appears while
        // this dialog is closing.
        this.Close();
    }

    private void Update()
    {
        // m_machineName stays null until Init, so Update does nothing before Init.
        if (GrandJackpotText == null || m_machineName == null)
        {
            return;
        }

        // A cap of 0 or less leaves the label as the prefab set it.
        if (m_machineProgressiveJackpotConfig.GrandJackpotCap > 0)
        {
            GrandJackpotText.text = string.Format("{0:n2}", UserManager.Instance.User.GetJackpot(m_machineName, "GrandJackpot"));
        }
    }

    public static bool ShouldShowBetSelect(Engine.SlotConfig slotConfig)
    {
        Engine.ProgressiveJackpotConfig progressiveConfig = Engine.GameConfig.Instance.GetProgressiveConfigForMachine(slotConfig.Name);
        if (progressiveConfig == null)
        {
            return false;
        }

        double betAmount = UserManager.Instance.GetDefaultBet(slotConfig);

        // True when the default bet is below the progressive minimum. With MinBet 1000, a default
        // of 500 shows the dialog and a default of 1000 does not.
        return (betAmount < progressiveConfig.MinBet);
    }
}
