/*
 * Host and port for the WCF connection, kept as a JSON file through Json.NET. Load reads the whole
 * file and deserializes it into a new instance. Save serializes this instance and overwrites the
 * file. Save reports failure through its return value and the log. Load has no catch, so its file
 * and parse errors reach the caller.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using log4net;

namespace CALBETOR.Integration.Data
{
    /// <summary>
    /// A class to handle the written settings for the WCF communication connections
    /// </summary>
    [DataContract]
    public class WcfCommunicationSettings
    {
        #region Private members
        [IgnoreDataMember]
        private static readonly ILog s_log = LogManager.GetLogger(typeof(WcfCommunicationSettings));
        #endregion // Private members

        #region Constructor
        /// <summary>
        /// Json.NET builds the object through this constructor and then overwrites only the
        /// properties present in the JSON, so a missing key keeps its default here.
        /// </summary>
        public WcfCommunicationSettings()
        {
            Host = "localhost";
            Port = 9271;
        }
        #endregion //Constructor

        #region Public Properties
        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public int Port { get; set; }
        #endregion // Public Properties

        #region Methods
        public static WcfCommunicationSettings Load(string path)
        {
            // A missing or unreadable file throws here and propagates, unlike Save.
            string settingsJson = File.ReadAllText(path);
            var settings = JsonConvert.DeserializeObject<WcfCommunicationSettings>(settingsJson);
            return settings;
        }

        public bool Save(string path)
        {
            try
            {
                string settingsJson = JsonConvert.SerializeObject(this);
                File.WriteAllText(path, settingsJson);
            }
            catch (Exception ex)
            {
                s_log.Error("Error saving WCF communication settings.", ex);
                // The exception is logged and swallowed; a caller only learns of the failure
                // through this false result.
                return false;
            }

            return true;
        }
        #endregion // Methods
    }
}
