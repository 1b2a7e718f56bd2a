/*
 * Holds the XProtect server settings, nested inside the application settings and saved as JSON.
 * The constructors give localhost and port 1234, so settings that are new or only partly filled
 * still name a server.
 */
namespace CALBETOR.Integration.App.XProtect.Data
{
  using System.Runtime.Serialization;
  using Integration.Data;

  [DataContract]
  public class XProtectServerSettings
  {
    [DataMember]
    public string HostName { get; set; }
    
    [DataMember]
    public int Port { get; set; }

    public XProtectServerSettings()
    {
      HostName = "localhost";
      Port = 1234;
    }
  }
  
  [DataContract]
  public class XProtectApplicationSettings : ApplicationSettings
  {
    [DataMember]
    public XProtectServerSettings XProtectServer { get; set; }

    public XProtectApplicationSettings()
    {
      XProtectServer = new XProtectServerSettings();
    }
  }
}
