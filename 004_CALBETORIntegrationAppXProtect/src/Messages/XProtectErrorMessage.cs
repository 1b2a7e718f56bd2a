/*
 * Reports a socket failure while sending to XProtect, along with the device and event text
 * involved. Its ToString shows only the exception message.
 */
namespace CALBETOR.Integration.App.XProtect.Messages
{
  using System.Net.Sockets;
  using Integration.Messages;

  class XProtectErrorMessage : BaseErrorMessage
  {
    public string DeviceName { get; private set; }
    public string EventText { get; private set; }

    public XProtectErrorMessage(SocketException exception, string deviceName, string eventText) : base(exception)
    {
      DeviceName = deviceName;
      EventText = eventText;
    }

    public override string ToString()
    {
      return string.Format("Error communicating with XProtect: {0}", SourceException.Message);
    }
  }
}
