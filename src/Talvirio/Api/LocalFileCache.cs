/*
 * Keeps player identifiers, network data, experiments and email addresses in memory and mirrors
 * them to a JSON file at TalvirioConfig.LocalFileCachePath. The constructor loads the file once. A
 * coroutine on UnityRunner then checks every 30 seconds whether an Update method set the dirty
 * flag, and if so rewrites the whole file. Update methods skip unchanged values and store copies
 * of collections and NetworkGameData. Failed writes are counted, and once MaxFaults of them have
 * happened the periodic loop ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;

namespace Talvirio.Api
{
    public sealed class LocalFileCache
    {
        /// <summary>
        /// Serialized as a whole with TalvirioConfig.JsonSettings. It is a struct, so Data hands
        /// out a copy, and the Update methods therefore assign through m_data.
        /// </summary>
        public struct CacheLayout
        {
            public string RocketId { get; set; }
            public string InstallationId { get; set; }
            public NetworkGameData NetworkData { get; set; }
            public int ConfigVersion { get; set; }
            public Dictionary<string, int> NetworkExperiments { get; set; }
            public List<string> EmailAddresses { get; set; }
        }

        /// <summary>
        /// Set by the Update methods when a stored value changes. It is cleared only after a write
        /// succeeds, so a failed write is retried on the next 30-second tick.
        /// </summary>
        private bool m_dirty;
        /// <summary>
        /// Counts failed writes from every caller of WriteCache and is never reset.
        /// </summary>
        private int m_faults;

        private CacheLayout m_data;
        private const int MaxFaults = 4;

        public CacheLayout Data { get { return m_data; } }

        /// <summary>
        /// StartCoroutine runs PersistCache up to its first yield at once, while nothing is dirty
        /// yet, so the earliest save comes about 30 seconds later.
        /// </summary>
        public LocalFileCache()
        {
            ReadCache();
            UnityRunner.Instance.StartCoroutine( PersistCache() );
        }

        /// <summary>
        /// With every write failing, ticks 1 to 4 raise m_faults to 4. After the next wait the test
        /// 4 &lt; 4 fails, and saving stops with a log line.
        /// </summary>
        IEnumerator PersistCache()
        {
            while (m_faults < MaxFaults)
            {
                if( m_dirty )
                {
                    WriteCache();
                }

                yield return new WaitForSeconds( 30f );
            }

            TalvirioCore.Log("Fault limit exceeded. Disabling saves.");
        }


        public void UpdateRocketId(string rocketId)
        {

            if (Data.RocketId == rocketId)
            {
                return;
            }

            m_data.RocketId = rocketId;
            m_dirty = true;
        }


        public void UpdateInstallationId(string installationId)
        {
            if( Data.InstallationId == installationId ) { return; }

            m_data.InstallationId = installationId;
            m_dirty = true;
        }


        public void UpdateNetworkData(NetworkGameData networkGameData)
        {
            // The == operator compares the five field values, so an equal object is skipped.
            // Otherwise a fresh copy is stored, so later edits to the caller's object do not reach
            // the cache.
            if( Data.NetworkData == networkGameData) { return; }

            m_data.NetworkData = NetworkGameData.Copy( networkGameData );
            m_dirty = true;
        }


        public void UpdateConfigVersion(int configVersion)
        {
            if( Data.ConfigVersion == configVersion ) { return; }

            m_data.ConfigVersion = configVersion;
            //m_dirty not needed as only set the cache for the first time with correct data.
        }


        public void UpdateExperiments(Dictionary<string, int> networkExperiments)
        {
            if (Data.NetworkExperiments != null)
            {
                // SequenceEqual compares entries in enumeration order, so the same entries in
                // another order count as a change. The argument must be non-null, both here and
                // for the copy below.
                if (networkExperiments.SequenceEqual(Data.NetworkExperiments))
                {
                    return;
                }
            }

            m_data.NetworkExperiments = new Dictionary<string, int>( networkExperiments );
            m_dirty = true;
        }
        
        public void UpdateEmailAddresses(List<string> emailAddresses)
        {
            if (Data.EmailAddresses != null)
            {
                // This uses the same order-sensitive check as UpdateExperiments, and the list must
                // be non-null.
                if (emailAddresses.SequenceEqual(Data.EmailAddresses))
                {
                    return;
                }
            }

            m_data.EmailAddresses = new List<string>( emailAddresses );
            m_dirty = true;
        }

        
        private void ReadCache()
        {
            // A missing file leaves m_data at its defaults: null strings and collections, and a
            // zero config version.
            if( File.Exists( TalvirioConfig.LocalFileCachePath ) == false ) { return; }

            try
            {
                string source = File.ReadAllText( TalvirioConfig.LocalFileCachePath );

                TalvirioCore.Log("Loading local cache from disk: " + source);
                m_data = JsonConvert.DeserializeObject<CacheLayout>( source, TalvirioConfig.JsonSettings );
            }
            catch( Exception e )
            {
                // A read or parse failure is only logged, and m_data keeps its defaults.
                TalvirioCore.Log("Error loading local cache. Exception " + e.Message);
            }
        }

        
        /// <summary>
        /// Rewrites the whole file with the current Data as UTF-8 JSON. It is public, so it can
        /// also be called for an immediate save, and its failures count toward MaxFaults.
        /// </summary>
        public void WriteCache()
        {
            try
            {
                string destination = JsonConvert.SerializeObject( Data, Formatting.None, TalvirioConfig.JsonSettings );
                TalvirioCore.Log("Serializing local cache: " + destination);

                byte[] encodedData = Encoding.UTF8.GetBytes( destination );
                TalvirioCore.Log("Writing " + encodedData.Length + " bytes to disk.");

                File.WriteAllBytes( TalvirioConfig.LocalFileCachePath, encodedData );

                m_dirty = false;
            }
            catch( Exception e )
            {
                ++m_faults;
                TalvirioCore.Log("Save to local cache failed. Exception: " + e.Message);
            }
        }
    }
}
