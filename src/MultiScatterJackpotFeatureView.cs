/*
 * Shows a multi-scatter jackpot panel with one module per jackpot, each having a match-count text
 * and a reward text. After the machine view initializes, the machine's config is looked up by
 * name. The number of linked modules must equal the number of configured jackpots, or setup stops
 * with a warning. Init then saves each reward text's colors, writes the texts, and hides the win
 * graphic and glow. UpdateJackpotTexts is public and reads the user's current bet, so calling it
 * again refreshes the amounts and colors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Engine;

// Script for Multiple Multi Scatters Jackpot feature
public class MultiScatterJackpotFeatureView : MonoBehaviour
{
    public GameObject WinGraphic;
    public GameObject JackpotModuleGlowVFX;

    // The custom MultiScatterJackpotModule script for your machine must be attached to this
    public List<MultiScatterJackpotModule> JackpotModules;
    public bool DisableWinTextBlinkOnWin = false;

    SimpleMachineView MachineView { get; set; }

    /// <summary>
    /// Colors saved at init per module index, so a text turned red below the minimum bet can be
    /// restored once the bet is high enough.
    /// </summary>
    List<Color> OriginalJackpotTextColors { get; set; }
    List<Color> OriginalJackpotTextColors2 { get; set; }
    MultiScatterJackpotResult MultiScatterJackpotResult { get; set; }

    void Start()
    {
        MachineView = this.GetComponent<SimpleMachineView>();
        if (MachineView == null)
        {
            Debug.LogWarning("Failed to initialize MultiScatterJackpotFeatureView because the SimpleMachineView could not be found");
            return;
        }

        MachineView.SubscribeToInit(() =>
        {
            // Missing links here only log, and setup continues.
            if (WinGraphic == null || JackpotModuleGlowVFX == null)
            {
                Debug.Log("Missing WinGraphic or JackpotModuleGlowVFX linkage in MultiScatterJackpotFeatureView for machine: " + MachineView.Machine.Config.Name);
            }

            if (JackpotModules != null)
            {
                MultiScatterJackpotConfig multiScatterJackpotConfig = MachineView.Machine.Config.GetMultiScatterJackpotConfigForMachine(MachineView.Machine.Config.Name);
                if (multiScatterJackpotConfig != null)
                {
                    // A count mismatch skips Init entirely, so the texts keep their prefab values.
                    if (JackpotModules.Count != multiScatterJackpotConfig.Jackpots.Count)
                    {
                        Debug.LogWarning("Your Game.bytes for machine " + MachineView.Machine.Config.Name + " in the MulticatterJackpot tab has " 
                            + multiScatterJackpotConfig.Jackpots.Count + " jackpots, but " + JackpotModules.Count + " is linked in the prefab.");
                    }
                    else
                    {
                        this.Init(multiScatterJackpotConfig);
                    }
                }
                else
                {
                    Debug.LogWarning("Machine not found in the MultiScatterConfig tab in Game.bytes: " + MachineView.Machine.Config.Name);
                }
            }
            else
            {
                Debug.LogWarning("Missing JackpotModules linkage.  Make sure to drag the prefabs in to the slotmachine MultiScatterJackpotFeatureView! Feature Abort!");
            }
        });
    }

    void Init(MultiScatterJackpotConfig multiScatterJackpotConfig)
    {
        InitJackpotTextColors();
        UpdateJackpotTexts(multiScatterJackpotConfig);
        WinGraphic.SetActive(false);
        JackpotModuleGlowVFX.SetActive(false);
    }

    // Initializes jackpot text colors to save for future use
    void InitJackpotTextColors()
    {
        OriginalJackpotTextColors = new List<Color>();
        OriginalJackpotTextColors2 = new List<Color>();

        // Save current jackpot reward text colors
        for (int jackpotModuleIndex = 0; jackpotModuleIndex < JackpotModules.Count; jackpotModuleIndex++)
        {
            if (JackpotModules[jackpotModuleIndex] != null && JackpotModules[jackpotModuleIndex].RewardText != null)
            {
                // Unlinked texts get a placeholder below, so indexes stay aligned
                // with JackpotModules.
                OriginalJackpotTextColors.Add(JackpotModules[jackpotModuleIndex].RewardText.color);
                OriginalJackpotTextColors2.Add(JackpotModules[jackpotModuleIndex].RewardText.color2);
            }
            else
            {
                // default(Color) is transparent black.
                OriginalJackpotTextColors.Add(default(Color));
                OriginalJackpotTextColors2.Add(default(Color));
            }
        }
    }

    // Update and scale jackpot reward text every time.
    public void UpdateJackpotTexts(MultiScatterJackpotConfig multiScatterJackpotConfig)
    {
        for (int jackpotModuleIndex = 0; jackpotModuleIndex < JackpotModules.Count; jackpotModuleIndex++)
        {
            if (JackpotModules[jackpotModuleIndex] != null)
            {
                if (JackpotModules[jackpotModuleIndex].CountText != null)
                {
                    // MatchCounts is indexed by module position, so it needs at least as many
                    // entries as there are modules.
                    JackpotModules[jackpotModuleIndex].CountText.text = Convert.ToString(multiScatterJackpotConfig.MatchCounts[jackpotModuleIndex]);
                }
                else
                {
                    Debug.LogWarning("multi scatter jackpot module " + jackpotModuleIndex + " CountText is not linked in the prefab");
                }

                if (JackpotModules[jackpotModuleIndex].RewardText != null)
                {
                    double reward = multiScatterJackpotConfig.Jackpots[jackpotModuleIndex];

                    // If scaling is enabled, checks the bet amount and updates reward text color and amount
                    if (multiScatterJackpotConfig.EnableScale)
                    {
                        // If bet amount meets the minimum, revert jackpot text to its original colors and set new reward amount
                        if (UserManager.Instance.User.BetAmount >= multiScatterJackpotConfig.MinBet)
                        {
                            // The lists are null until Init has run; in that case the colors are
                            // left as they are.
                            if (OriginalJackpotTextColors != null && OriginalJackpotTextColors2 != null)
                            {
                                JackpotModules[jackpotModuleIndex].RewardText.color = OriginalJackpotTextColors[jackpotModuleIndex];
                                JackpotModules[jackpotModuleIndex].RewardText.color2 = OriginalJackpotTextColors2[jackpotModuleIndex];
                            }

                            // Example: a jackpot of 1000 with a minimum bet of 50 and a bet of 200
                            // becomes 1000 * (200 / 50) = 4000.
                            reward = (multiScatterJackpotConfig.Jackpots[jackpotModuleIndex] * (UserManager.Instance.User.BetAmount / multiScatterJackpotConfig.MinBet));
                        }
                        else
                        // Otherwise, set the jackpot text color to red and set the reward amount at its default minimum value
                        {
                            JackpotModules[jackpotModuleIndex].RewardText.color = new Color(255, 0, 0);
                            JackpotModules[jackpotModuleIndex].RewardText.color2 = new Color(100, 0, 0);

                            // Below the minimum bet the configured amount is shown unscaled.
                            reward = multiScatterJackpotConfig.Jackpots[jackpotModuleIndex];
                        }
                    }

                    // The format rounds to a whole number and groups digits by the current
                    // culture, so 1234.6 shows as 1,235 with comma grouping.
                    JackpotModules[jackpotModuleIndex].RewardText.text = String.Format("{0:#,###0}", reward);
                }
                else
                {
                    Debug.LogWarning("multi scatter jackpot module " + jackpotModuleIndex + " RewardText is not linked in the prefab");
                }
            }
            else
            {
                Debug.LogWarning("you set the jackpot counter to " + JackpotModules.Count + " but the modules are not linked in the prefab");
            }
        }
    }
}
