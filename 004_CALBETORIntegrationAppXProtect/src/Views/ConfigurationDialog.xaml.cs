/*
 * Edits the XProtect host and port. When built, it requests the current server over the bus and
 * fills its fields from the reply, leaving them as they are when the host is empty. OK and Cancel
 * set DialogResult, which the caller checks before using Host and Port.
 */
namespace CALBETOR.Integration.App.XProtect.Views
{
  using System;
  using System.Windows;
  using GalaSoft.MvvmLight.Messaging;
  using Integration.Messages;
  using Messages;
  using Utilities.Extensions;

  public partial class ConfigurationDialog
  {
    public string Host
    {
      get
      {
        return m_RemoteXProtectServerNameTextBox.Text;
      }
      set
      {
        m_RemoteXProtectServerNameTextBox.Text = value;
      }
    }

    public int Port
    {
      get
      {
        // An empty port box reads as 0.
        return m_RemoteXProtectServerPortUpDown.Value ?? 0;
      }
      set
      {
        m_RemoteXProtectServerPortUpDown.Value = value;
      }
    }

    private IMessenger MessageBus
    {
      get { return Messenger.Default; }
    }

    public ConfigurationDialog()
    {
      InitializeComponent();

      // Registering comes before the request because the bus delivers the reply during Send, and a
      // later registration would miss it.
      MessageBus.Register<XProtectServerInfoMessage>(this, OnXProtectServerInfoMessage);
      MessageBus.Send(new GetXProtectServerInfoMessage());
    }
    
    private void OnXProtectServerInfoMessage(XProtectServerInfoMessage message)
    {
      this.UIInvoke(() =>
      {
        if (!String.IsNullOrEmpty(message.Host))
        {
          Host = message.Host;
          Port = message.Port;
        }
      });
    }
    
    void Close(bool result)
    {
      DialogResult = result;
      Close();
    }

    private void OnUseRemoteServerUnchecked(object sender, RoutedEventArgs e)
    {
      // Skips clearing the host until the dialog has finished initializing.
      if (!IsInitialized)
      {
        return;
      }
      
      Host = null;
    }

    void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
      Close(true);
    }

    void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      Close(false);
    }
  }
}
