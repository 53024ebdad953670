/*
 * Holds the variant number assigned to each named experiment for this user and app. The parsing
 * constructor merges general and platform experiments, computes each variant and writes the
 * resulting map to the cache, and the dictionary constructor rebuilds from such a map. Lookups
 * return 0 for unknown names or for a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talvirio
{
    using System.Text;
    using Api;
    using Api.Responses;
    
    public struct NetworkExperiments
    {
        /// <summary>
        /// This field is null in a default-constructed value, which is why the readers check for
        /// null.
        /// </summary>
        private readonly Dictionary<string, int> m_values;

		public NetworkExperiments(string rocketId, NetworkConfigResponse response)
		{
			Dictionary<string, NetworkConfigResponse.NetworkExperiment> allExperiments =
				new Dictionary<string, NetworkConfigResponse.NetworkExperiment>();

			if (response.Experiments != null)
			{
				foreach (var e in response.Experiments)
				{
					allExperiments[e.Name] = e;
				}
			}

			if (response.PlatformExperiments != null)
			{
				foreach (var e in response.PlatformExperiments)
				{
					// Platform entries are added second, so an entry that shares a name with a
					// general experiment replaces it.
					allExperiments[e.Name] = e;
				}
			}

			m_values = new Dictionary<string, int>();
			foreach (var pair in allExperiments)
			{
				m_values[pair.Key] = CalculateVariant(rocketId, pair.Value);
				TalvirioCore.Log("Experiment: " + pair.Key + " value: " + m_values[pair.Key]);
			}

			TalvirioCore.Cache.UpdateExperiments(m_values);
		}

		public NetworkExperiments(Dictionary<string, int> networkExperiments)
		{
			// The map is copied, so later changes to the caller's dictionary do not affect the
			// stored variants.
			m_values = new Dictionary<string, int>(networkExperiments);
		}

		public int GetVariant(string experiment)
        {
            if (m_values != null && m_values.ContainsKey(experiment))
            {
                return m_values[experiment];
            }

            return 0;
        }

        public List<String> ExperimentNames
        {
            get { return m_values != null ? m_values.Keys.ToList() : new List<string>(); }
        }

        private static int CalculateVariant(string rocketId, NetworkConfigResponse.NetworkExperiment experiment)
        {
            // There's a white list, therefore we have to be on it
            // If there's no whitelist it falls back to blacklist logic
            if (experiment.WhiteList != null && experiment.WhiteList.Length > 0)
            {
                // A non-empty whitelist decides on its own: an app not found in it gets variant 0,
                // and any blacklist is ignored.
                if (experiment.WhiteList.IndexOf(TalvirioCore.Config.AppId) < 0)
                    return 0;
            }
            // Only process a black list if there's no white list
            else if (experiment.BlackList != null && experiment.BlackList.Length > 0)
            {
                if (experiment.BlackList.IndexOf(TalvirioCore.Config.AppId) >= 0)
                    return 0;
            }

            // Confirmed runner
            if (experiment.Type == NetworkConfigResponse.NetworkExperiment.ExperimentType.Fixed)
                return experiment.Value;

            // Build a string to get the consistent unique ID for the rocketId and experiment name
            StringBuilder buffer = new StringBuilder(rocketId);
            buffer.Append(experiment.Name);
            if (!string.IsNullOrEmpty(experiment.Salt))
                buffer.Append(experiment.Salt);

            // The bucket depends only on the id, the name and the optional salt, with Value passed
            // as the modulus, whereas Fixed experiments use Value directly as the variant.
            return (int)Util.ModBytes(Util.HashString(buffer.ToString()), (uint)experiment.Value);
        }
    }
}
