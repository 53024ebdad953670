/*
 * Loads the network configuration and turns it into the experiment variants held in the static
 * Experiments value. ConfigState guards the request: LoadConfig starts only from Uninitialized,
 * errors and timeouts reset the state to Uninitialized, and a response of the wrong type marks it
 * Invalid. A valid response is handled in a coroutine that waits for RocketNetwork authentication,
 * builds the experiments, records the config version and only then sets Initialized. InitFromCache
 * can supply experiments earlier from cached values.
 */
using Talvirio.Api;
using Talvirio.Api.Responses;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Talvirio
{
    public static class NetworkConfig
    {
        public enum State
        {
            Uninitialized,
            Initializing,
            Initialized,
            Invalid
        }

        public static State ConfigState { get; private set; }
        public static NetworkExperiments Experiments { get; private set; }

        public static void InitFromCache()
        {
            if (TalvirioCore.Cache.Data.NetworkExperiments != null)
                Experiments = new NetworkExperiments(TalvirioCore.Cache.Data.NetworkExperiments);
        }

        public static void LoadConfig()
        {
            // A second call does nothing while a load is pending or after a load has finished or
            // been marked invalid.
            if (ConfigState != State.Uninitialized)
                return;

            ConfigState = State.Initializing;

            TalvirioCore.Log("Loading Config");

            TalvirioCore.Api.GetNetworkConfig(new TalvirioHandler(OnSuccess, OnError, OnTimeout));
        }

        public static void ReloadConfig()
        {
            // Unlike LoadConfig, this also restarts from Initializing or Invalid; only a completed
            // load blocks it.
            if(ConfigState == State.Initialized) return;

            ConfigState = State.Initializing;

            TalvirioCore.Log("Reloading Config");

            TalvirioCore.Api.GetNetworkConfig(new TalvirioHandler(OnSuccess, OnError, OnTimeout));
        }

        private static void OnTimeout(ErrorResponse obj)
        {
            // The state must be reset first because LoadConfig returns early from any other state,
            // so each timeout leads to a fresh request.
            ConfigState = State.Uninitialized;
            TalvirioCore.Log("Load timed out, retrying...");
            LoadConfig();
        }

        private static void OnError(ErrorResponse obj)
        {
            ConfigState = State.Uninitialized;

            if (!obj.Cancelled)
            {
                Debug.LogError("NetworkConfig.cs OnError: " + obj.Code + " " + obj.Error);
            }
        }

        private static void OnSuccess(ITalvirioResponse obj)
        {
            if (!(obj is NetworkConfigResponse))
            {
                Debug.LogError("Unrecognized response to GetCrossGameConfig: " + obj.GetType());
                ConfigState = State.Invalid;
				return;
            }
			
			UnityRunner.Instance.StartCoroutine(InitializeConfig((NetworkConfigResponse)obj));
        }

        private static IEnumerator InitializeConfig(NetworkConfigResponse networkConfigResponse)
        {
            TalvirioCore.Log("Intiializing network experiments");
            int retries = 0;
            // The experiment buckets are keyed on RocketNetwork.Id, so parsing waits for
            // authentication, polling with a backoff computed from retry counts 1, 2, 3 and so on.
            while (RocketNetwork.AuthenticationState != RocketNetwork.State.Authenticated)
            {
                TalvirioCore.Log("Waiting for RocketNetwork authentication");
                yield return new WaitForSeconds(TalvirioCore.CalculateExponentialBackoff(++retries));
            }

			TalvirioCore.Log("Parsing network experiments");
			// ConfigState becomes Initialized once the parse has finished.
			Experiments = new NetworkExperiments(RocketNetwork.Id, networkConfigResponse);
			TalvirioCore.Cache.UpdateConfigVersion(networkConfigResponse.FileVersion);
			ConfigState = State.Initialized;
		}
    }
}
