/*
 * Ties the application's configuration load, save and reset steps to the XProtect server address.
 * Loading or defaulting settings sends a connect message with the stored host and port, which the
 * shared XProtectController keeps. Saving reads the address and port back from that controller and
 * writes them as JSON. The configuration dialog's OK sends the new host and port as a connect
 * message, followed by a save request.
 */
namespace CALBETOR.Integration.App.XProtect.Controllers
{
  using System.IO;
  using System.Windows;
  using Integration.App.Views;
  using Integration.Controllers;
  using Integration.Data;
  using Integration.Messages;
  using Messages;
  using Newtonsoft.Json;
  using XProtect.Data;
  using XProtect.Views;

  public class XProtectAppController : AppController
  {
    readonly XProtectController m_XProtectController;

    public XProtectAppController()
    {
      // Reading Singleton runs the controller's static constructor, so its bus handlers are
      // registered before this class sends any connect message.
      m_XProtectController = XProtectController.Singleton;
      
      MessageBus.Register<AppConfigurationMessage>(this, OnAppConfigurationMessage);
    }

    private void OnAppConfigurationMessage(AppConfigurationMessage message)
    {
      var mainWindow = Application.Current.MainWindow as MainWindow;

      // host configuration
      var configurationDialog = new ConfigurationDialog {Owner = mainWindow};
      // ShowDialog returns a nullable bool, so Cancel or closing the window gives false or null
      // and nothing is sent.
      if (configurationDialog.ShowDialog() == true)
      {
        // Sent before the save request so the controller already holds the dialog's host and port
        // when settings are written from it.
        MessageBus.Send(new ConnectXProtectServerMessage(configurationDialog.Host, configurationDialog.Port));
        MessageBus.Send(new SaveConfigurationMessage(mainWindow.AppDataLocation, null));
      }
    }

    protected override void SaveConfiguration(string fileName)
    {
      var appSettings = new XProtectApplicationSettings();
      WriteApplicationSettings(appSettings);

      string settingsString = JsonConvert.SerializeObject(appSettings);
      File.WriteAllText(fileName, settingsString);
    }
    
    public override void WriteApplicationSettings(ApplicationSettings appSettings)
    {
      base.WriteApplicationSettings(appSettings);
      
      // A plain ApplicationSettings fails the cast and gets only the base fields.
      var xProtectAppSettings = appSettings as XProtectApplicationSettings;
      if (xProtectAppSettings != null)
      {
        xProtectAppSettings.XProtectServer.HostName = m_XProtectController.ServerAddress;
        xProtectAppSettings.XProtectServer.Port = m_XProtectController.ServerPort;
      }
    }

    protected override void LoadConfiguration(string fileName)
    {
      // Json.NET fills the object made by the constructor, so any field missing from the file
      // keeps its default, such as localhost and port 1234.
      var appSettings = JsonConvert.DeserializeObject<XProtectApplicationSettings>(File.ReadAllText(fileName));
      SetCurrentApplicationSettings(appSettings);
    }

    protected override void SetDefaultConfiguration()
    {
      var appSettings = new XProtectApplicationSettings();
      SetCurrentApplicationSettings(appSettings);
    }

    public override void SetCurrentApplicationSettings(ApplicationSettings appSettings)
    {
      base.SetCurrentApplicationSettings(appSettings);
      
      var xProtectAppSettings = appSettings as XProtectApplicationSettings;
      if (xProtectAppSettings != null)
      {
        // This only updates the controller's address. No socket is opened until the next event is
        // sent.
        MessageBus.Send(new ConnectXProtectServerMessage(xProtectAppSettings.XProtectServer.HostName, xProtectAppSettings.XProtectServer.Port));
      }
    }
  }
}
