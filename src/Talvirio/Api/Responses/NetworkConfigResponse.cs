using System;
using Talvirio.Api.Requests;

namespace Talvirio.Api.Responses
{
    /// <summary>
    /// This response is returned to the client if a network configuration test was sucessfully retrieved from the server via the <see cref="NetworkConfigRequest"/>.
    /// </summary>
    public struct NetworkConfigResponse : ITalvirioResponse
    {
        public Int32 FileVersion { get; set; }
        public NetworkExperiment[] Experiments { get; set; }

        /// <summary>
        /// Filled only from ExperimentsAndroid; there is no public setter for any other source.
        /// </summary>
        public NetworkExperiment[] PlatformExperiments { get; private set; }


        /// <summary>
        /// This setter exists so Json.NET can read the key, and the value is thrown away.
        /// </summary>
        public NetworkExperiment[] ExperimentsAmazon { set{} }


        /// <summary>
        /// Only the Android list is kept, and it becomes PlatformExperiments.
        /// </summary>
        public NetworkExperiment[] ExperimentsAndroid { set { PlatformExperiments = value; } }


        /// <summary>
        /// The value is thrown away, the same as ExperimentsAmazon.
        /// </summary>
        public NetworkExperiment[] ExperimentsIOS { set{} }


        public struct NetworkExperiment
        {
            public String Name { get; set; }
            public ExperimentType Type { get; set; }
            public Int32 Value { get; set; }
            public String Salt { get; set; }
            public String[] WhiteList { get; set; }
            public String[] BlackList { get; set; }


            public enum ExperimentType
            {
                Split,
                Fixed
            }
        }
    }
}
