/*
 * Drives the lobby wheel's screen and reports its state through IsIdle and IsStarting.
 * UpdatePayouts loads the wheel with one slice per reward and remembers the reward names in the
 * same order. StartSpin clears IsIdle and keeps IsStarting true for StartSeconds. StopAtReward
 * finds the reward's slice through that order, spins the wheel to it and sets IsIdle again when
 * the wheel's callback fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine.Machine
{
    /// <summary>
    /// The lobby wheel's screen: a tap on SpinButton raises OnSpinClick; StartSpin winds the
    /// wheel up (IsStarting), StopAtReward lands it on a reward's slice; IsIdle once it stopped.
    /// </summary>
    public class LobbyWheel : MonoBehaviour
    {
        public SpinningWheel Wheel;
        public tk2dUIItem SpinButton;
        public tk2dUIItem BackToLobbyButton;
        public CreditView CreditView;
        public float StartSeconds = 0.5f;

        /// <summary>
        /// Index i names the reward of slice i, in the same order as the slices built in
        /// UpdatePayouts.
        /// </summary>
        private readonly List<string> rewardTypes = new List<string>();

        public event Action<LobbyWheel> OnSpinClick;

        public bool IsIdle { get; private set; } = true;
        public bool IsStarting { get; private set; }

        private void Start()
        {
            if (SpinButton != null)
            {
                SpinButton.OnClick += () =>
                {
                    if (OnSpinClick != null)
                    {
                        OnSpinClick(this);
                    }
                };
            }
        }

        public void UpdatePayouts(Dictionary<string, double> payouts)
        {
            rewardTypes.Clear();
            // The Keys and Values of one unchanged Dictionary enumerate in matching order, so
            // slice i pays the bet multiplier of rewardTypes[i].
            rewardTypes.AddRange(payouts.Keys);
            if (Wheel != null)
            {
                Wheel.PopulateWheel(payouts.Values.Select(p => (SpinningWheelSlice)new MegaWheelPayout { BetMultiplier = p }).ToList());
            }
        }

        public void StartSpin()
        {
            IsIdle = false;
            IsStarting = true;
            StartCoroutine(WindUp());
        }

        private IEnumerator WindUp()
        {
            yield return new WaitForSeconds(StartSeconds);
            IsStarting = false;
        }

        public void StopAtReward(string rewardType)
        {
            int index = rewardTypes.IndexOf(rewardType);
            // An unknown reward or a missing wheel returns to idle at once, so IsIdle does not
            // stay false.
            if (Wheel == null || index < 0)
            {
                IsIdle = true;
                return;
            }
            Wheel.SpinWheel(index, () => IsIdle = true);
        }
    }
}
