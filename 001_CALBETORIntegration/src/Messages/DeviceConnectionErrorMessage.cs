using System;

namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// An error message pertaining to an active or pending connection to a device
    /// </summary>
    internal class DeviceConnectionErrorMessage : BaseErrorMessage
    {
        #region Constructor
        /// <summary>
        /// Host and port identify which connection failed. A null exception makes the base
        /// constructor throw.
        /// </summary>
        public DeviceConnectionErrorMessage(Exception ex, string host, int port)
            : base(ex)
        {
            Host = host;
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        public string Host { get; private set; }
        public int Port { get; private set; }
        #endregion //Public Properties
    }
}
