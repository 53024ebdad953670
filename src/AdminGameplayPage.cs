/*
 * Gameplay admin page. The constructor builds rows of buttons that toggle the FreeSpin and Bonus
 * user resources and a local big-win flag, set Unity's Time.timeScale, overwrite the slot seed
 * from a text field, switch the machine HUD and inflow/outflow flags, and trigger free play. The
 * speed and free play buttons, and the three play toggles when switched on, also set ati.State to
 * OFF. The last two rows are text areas that Draw rebuilds on every call, from the current machine
 * config and its payouts and from the active intervention, before drawing all rows.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;
using System.Text;

public class AdminGameplayPage : AdminPage
{
    private const string GAMEPLAY_TITLE = "Gameplay";

    private List<List<AdminElement>> Rows;

    private bool AdminOverrideWin;
    public bool ShowMachineHud;
    public bool ShowInflowOutflow;
    private AdminElement MachineData;
    private AdminElement InterventionData;

    public AdminGameplayPage(AdminController controller) : base(controller)
    {
        Rows = new List<List<AdminElement>>();

        // Initial labels come from the resource counts at construction: a count above zero reads
        // as On.
        bool freeSpinsEnabled = UserManager.Instance.User.GetResource("FreeSpin").Count > 0;
        bool bonusEnabled = UserManager.Instance.User.GetResource("Bonus").Count > 0;

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "Free Spins ("+(freeSpinsEnabled ? "On" : "Off")+")", element =>
                {
                    // The count is read again at click time, so the toggle follows the resource's
                    // real state rather than the label. Turning on sets the count to 1 and sets
                    // ati.State to OFF; turning off sets it to 0.
                    bool freeSpinsOn = UserManager.Instance.User.GetResource("FreeSpin").Count > 0;
                    UserManager.Instance.User.SetResource("FreeSpin", freeSpinsOn ? 0: 1);
                    if (!freeSpinsOn)
                        ati.State = AdminState.OFF;
                    element.Text = "Free Spins (" + (!freeSpinsOn ? "On" : "Off") + ")";
                }),
                new AdminElement(AdminElementType.BUTTON, "Bonus ("+(bonusEnabled ? "On" : "Off")+")", element =>
                {
                    // Same toggle pattern as Free Spins, applied to the Bonus resource.
                    bool bonusOn = UserManager.Instance.User.GetResource("Bonus").Count > 0;
                    UserManager.Instance.User.SetResource("Bonus", bonusOn ? 0: 1);
                    if (!bonusOn)
                        ati.State = AdminState.OFF;
                    element.Text = "Bonus (" + (!bonusOn ? "On" : "Off") + ")";
                }),
                new AdminElement(AdminElementType.BUTTON, "Big Win ("+(AdminOverrideWin ? "On" : "Off")+")", element =>
                {
                    // AdminOverrideWin lives only in this page instance and starts false;
                    // switching it on sets ati.State to OFF.
                    AdminOverrideWin = !AdminOverrideWin;
                    if (AdminOverrideWin)
                        ati.State = AdminState.OFF;
                    element.Text = "Big Win ("+(AdminOverrideWin ? "On" : "Off")+")";
                })
            }
        );

        Rows.Add(new List<AdminElement>
            {
                new AdminElement(AdminElementType.BUTTON, "1x Game Speed", element =>
                {
                    // Time.timeScale is global in Unity, so the chosen speed applies to all scaled
                    // time, not just this page.
                    Time.timeScale = 1.0f;
                    ati.State = AdminState.OFF;
                }),
                new AdminElement(AdminElementType.BUTTON, "2.5x Game Speed", element =>
                {
                    Time.timeScale = 2.5f;
                    ati.State = AdminState.OFF;
                }),
                new AdminElement(AdminElementType.BUTTON, "5x Game Speed", element =>
                {
                    Time.timeScale = 5.0f;
                    ati.State = AdminState.OFF;
                })
            }
        );

        AdminElement seed = new AdminElement(AdminElementType.TEXT_FIELD, "0");
        Rows.Add(new List<AdminElement>
            {
                seed, new AdminElement(AdminElementType.BUTTON, "Overwrite Seed", element =>
                {
                    SlotLogic.OverwriteSeed(System.Convert.ToDouble(seed.Text));
                }),
                new AdminElement(AdminElementType.BUTTON, "Machine Hud (" + (ShowMachineHud ? "On" : "Off") + ")", element =>
                {
                    ShowMachineHud = !ShowMachineHud;
                    element.Text = "Machine Hud (" + (ShowMachineHud ? "On" : "Off") + ")";
                }),
                new AdminElement(AdminElementType.BUTTON, "Inflow/Outflow (" + (ShowMachineHud ? "On" : "Off") + ")", element =>
                {
                    ShowInflowOutflow = !ShowInflowOutflow;
                    element.Text = "Inflow/Outflow (" + (ShowInflowOutflow ? "On" : "Off") + ")";
                })
            }
        );

        Rows.Add(new List<AdminElement>
        {
            new AdminElement(AdminElementType.BUTTON, "Trigger Freeplay", element =>
            {
                FreePlayManager.Instance.TriggerFreePlay(5, 1000);
                ati.State = AdminState.OFF;
            })
        });

        // These two text areas are created empty and filled by Draw, which holds direct references
        // to them, so their row positions can change without breaking it.
        InterventionData = new AdminElement(AdminElementType.TEXT_AREA);
        Rows.Add(new List<AdminElement> {InterventionData});
        
        MachineData = new AdminElement(AdminElementType.TEXT_AREA);
        Rows.Add(new List<AdminElement> {MachineData});
        
    }
    

    protected override string GetTitle()
    {
        return GAMEPLAY_TITLE;
    }
    

    protected override void Draw()
    {
        // Without a machine config, MachineData keeps its previous text; only the intervention
        // area is rewritten in that case.
        if (ati.MachineConfig != null)
        {
            StringBuilder s = new StringBuilder();
            
            s.Append("Session spins: " + UserManager.Instance.User.Stats.SpinCount + "\r\n");
            s.Append("Machine Spins: " +
                     UserManager.Instance.User.GetResource(ati.MachineConfig.Name + "_SpinCount").Count + "\r\n");
            s.Append("RTP Modifier: " + MachineModifierManager.Instance.GetRTPModifier(ati.MachineConfig.Name) + "\r\n");
            s.Append("\r\n" + ati.MachineConfig.Name);
            
            s.Append("\r\nPayouts: ");
            // This header matches the tab-separated line each payout adds below. The computed
            // reward column calls GetScaledPayout with the user's current BetAmount, the user and
            // 1d, and prints the Count of the result.
            s.Append(
                "\r\nKey,\tMultiplier,\tComputed Reward for Bet (" + UserManager.Instance.User.BetAmount + "),\tResource,\tSymbols To Hit\r\n");
            foreach (Payout payout in ati.MachineConfig.Payouts)
            {
                s.Append(payout.Key + ",\t");
                s.Append(payout.Amount + ",\t");
                s.Append(payout.GetScaledPayout(UserManager.Instance.User.BetAmount, UserManager.Instance.User, 1d).Count +
                         ",\t");
                s.Append(payout.RewardType + ",\t");
                s.Append(payout.Count);
                // FIXED is appended only for fixed payouts, so those lines carry one extra column.
                s.Append(payout.FixedPayout ? ",\tFIXED" : string.Empty);
                s.Append("\r\n");
            }

            MachineData.Text = s.ToString();
        }

        if (ConfigManager.Instance.Intervention != null)
        {
            Intervention intervention = ConfigManager.Instance.Intervention;
            StringBuilder s = new StringBuilder();
            s.Append("Active Intervention\n");
            s.Append("Name: " + intervention.Name + "\n");
            s.Append("Type: " + intervention.Type + "\n");
            // The type is matched by its ToString text. Sale, XP and RTP each add one extra line;
            // any other type shows only name and type.
            switch (intervention.Type.ToString())
            {
                case "Sale":
                    s.Append("Sale Amount: " + intervention.Sale.PercentageDiscount + "\n");
                    break;
                case "XP":
                    s.Append("XP Multiplier: " + intervention.XP.XPMultiplier + "\n");
                    break;
                case "RTP":
                    s.Append("RTP Adjustment: " + intervention.RTPAdjustment + "\n");
                    break;
            }

            InterventionData.Text = s.ToString();
        }
        else
        {
            InterventionData.Text = "No active intervention";
        }

        // The text areas are filled before DrawElements, so this call already shows the fresh
        // text.
        DrawElements(Rows);
    }
}
