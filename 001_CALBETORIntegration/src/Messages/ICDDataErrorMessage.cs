/*
 * Error message for ICD data that failed to parse, tagged with the host and port of the
 * connection. Its two constructors accept only an XmlException or an ICDSerializationException, so
 * no other exception type can be wrapped.
 */
namespace CALBETOR.Integration.Messages
{
    /// <summary>
    /// An error message pertaining to the ICD Data being sent or received
    /// </summary>
    internal class ICDDataErrorMessage : BaseErrorMessage
    {
        #region Constructor
        public ICDDataErrorMessage(System.Xml.XmlException xmlException, string host, int port)
            : base(xmlException)
        {
            Host = host;
            Port = port;
        }

        public ICDDataErrorMessage(CALBETOR.ICD.ICDSerializationException icdSerializationException, string host, int port)
            : base(icdSerializationException)
        {
            Host = host;
            Port = port;
        }
        #endregion //Constructor

        #region Public Properties
        /// <summary>
        /// Host and port identify which connection the bad data came from.
        /// </summary>
        public string Host { get; private set; }
        public int Port { get; private set; }
        #endregion //Public Properties
    }
}
