/*
 * Binds the application's persisted settings to the shared DataConduIT controller singleton and
 * answers DataConduIT messages on the messenger. Saving builds a fresh OnGuardApplicationSettings;
 * the base class fills its common part, and this class copies the controller's host, username and
 * password into it, then writes it as JSON. Loading and defaults go the other way through
 * SetCurrentApplicationSettings. Connect messages overwrite the controller's credentials, and info
 * requests are answered with a DataConduITServerInfoMessage built from them.
 */
using System.IO;
using CALBETOR.Integration.App.OnGuard.Data;
using CALBETOR.Integration.App.OnGuard.Messages;
using CALBETOR.Integration.Controllers;
using CALBETOR.Integration.Data;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;

namespace CALBETOR.Integration.App.OnGuard.Controllers
{
    #region public class OnGuardAppController : AppController

    public class OnGuardAppController : AppController
    {
        private readonly DataConduITController m_DataConduITController;
        public OnGuardAppController()
            : base()
        {
            m_DataConduITController = DataConduITController.Instance;

            MessageBus.Register<ConnectDataConduITServerMessage>(this, OnConnectDataConduITServerMessage);
            MessageBus.Register<GetDataConduITServerInfoMessage>(this, OnGetDataConduITServerInfoMessage);
        }

        protected override void SaveConfiguration(string fileName)
        {
            // DataConduIT
            var settings = new OnGuardApplicationSettings();
            WriteApplicationSettings(settings);

            // Json.NET honours the DataContract attributes, so only DataMember properties are
            // written: the password is stored as the DPAPI-protected EncryptedPassword bytes, not
            // as the SecureString.
            var text = JsonConvert.SerializeObject(settings);
            File.WriteAllText(fileName, text);
        }

        public override void WriteApplicationSettings(ApplicationSettings appSettings)
        {
            base.WriteApplicationSettings(appSettings);

            // Settings of any other type get only the base class handling.
            var settings = appSettings as OnGuardApplicationSettings;
            if (settings != null)
            {
                settings.DataConduITServer.HostName = m_DataConduITController.ServerAddress;
                settings.DataConduITServer.Username = m_DataConduITController.Username;
                settings.DataConduITServer.Password = m_DataConduITController.Password;
            }
        }

        protected override void LoadConfiguration(string fileName)
        {
            // Deserializing sets EncryptedPassword, whose setter decrypts it into Password before
            // the values reach the controller.
            var settings = JsonConvert.DeserializeObject<OnGuardApplicationSettings>(File.ReadAllText(fileName));
            SetCurrentApplicationSettings(settings);
        }

        protected override void SetDefaultConfiguration()
        {
            // A new instance has an empty host name and a null username and password, and these
            // replace the controller's DataConduIT details.
            var settings = new OnGuardApplicationSettings();
            SetCurrentApplicationSettings(settings);
        }

        public override void SetCurrentApplicationSettings(ApplicationSettings appSettings)
        {
            base.SetCurrentApplicationSettings(appSettings);

            var settings = appSettings as OnGuardApplicationSettings;
            if (settings != null)
            {
                m_DataConduITController.ServerAddress = settings.DataConduITServer.HostName;
                m_DataConduITController.Username = settings.DataConduITServer.Username;
                m_DataConduITController.Password = settings.DataConduITServer.Password;
            }
        }


        private void OnConnectDataConduITServerMessage(ConnectDataConduITServerMessage message)
        {
            m_DataConduITController.Password = message.Password;
            m_DataConduITController.Username = message.Username;
            m_DataConduITController.ServerAddress = message.Host;
        }

        private void OnGetDataConduITServerInfoMessage(GetDataConduITServerInfoMessage message)
        {
            // The reply goes out on the same messenger; ConfigurationDialog registers for it
            // before it sends its request.
            var response = new DataConduITServerInfoMessage(
                m_DataConduITController.ServerAddress, m_DataConduITController.Username,
                m_DataConduITController.Password);
            MessageBus.Send(response);
        }
    }
    #endregion
}
