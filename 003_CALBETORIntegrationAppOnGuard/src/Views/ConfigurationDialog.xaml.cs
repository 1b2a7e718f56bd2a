/*
 * Code-behind for the DataConduIT configuration dialog, exposing the host, username and password
 * fields to App. Its constructor registers for DataConduITServerInfoMessage, immediately asks for
 * the current server details and fills the fields from the reply. A stored password is never put
 * into the password box. The box gets placeholder characters, while the stored SecureString is
 * cached and returned until the user edits the box.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using CALBETOR.Integration.App.OnGuard.Messages;
using CALBETOR.Utilities.Extensions;
using GalaSoft.MvvmLight.Messaging;

namespace CALBETOR.Integration.App.OnGuard.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationDialog.xaml
    /// </summary>
    public partial class ConfigurationDialog
    {
        #region public string Host

        public string Host
        {
            get { return m_RemoteDataConduITServerNameTextBox.Text; }
            set { m_RemoteDataConduITServerNameTextBox.Text = value; }
        }

        #endregion

        #region public string Username

        public string Username
        {
            get { return m_DataConduITUserNameTextBox.Text; }
            set { m_DataConduITUserNameTextBox.Text = value; }
        }

        #endregion 

        #region public SecureString Password

        /// <summary>
        /// Holds the stored password from the info reply; it becomes null once the user changes the
        /// password box, so Password then returns what was typed.
        /// </summary>
        private SecureString m_CachedPassword;

        public SecureString Password
        {
            get { return m_CachedPassword ?? m_DataConduITPasswordBox.SecurePassword; }
            set { m_CachedPassword = value; }
        }

        #endregion

        #region private IMessenger MessageBus

        private IMessenger MessageBus
        {
            get
            {
                return Messenger.Default;
            }
        }

        #endregion

        #region public ConfigurationDialog()

        public ConfigurationDialog()
        {
            InitializeComponent();

            // Registration comes before the request so that a reply delivered during Send is not
            // missed.
            MessageBus.Register<DataConduITServerInfoMessage>(this, OnDataConduITServerInfoMessage);
            MessageBus.Send(new GetDataConduITServerInfoMessage());
        }        

        #endregion

        #region EventHandler logic

        private void OnDataConduITServerInfoMessage(DataConduITServerInfoMessage message)
        {
            this.UIInvoke(() =>
            {
                // An empty host leaves the controls as they are; a username is only applied when a
                // host is present.
                if (string.IsNullOrEmpty(message.Host) == false)
                {
                    m_UseRemoteDataConduITServerCheckBox.IsChecked = true;
                    Host = message.Host;

                    if (string.IsNullOrEmpty(message.Username) == false)
                    {
                        m_RemoteUserAccountRadioButton.IsChecked = true;
                        Username = message.Username;

                        // Password
                        m_DataConduITPasswordBox.Password = new StringBuilder().Insert(0, "*", message.Username.Length).ToString();
                        // The placeholder length follows the username, so a 5-character username
                        // shows five asterisks. The cache is set after it because changing the box
                        // runs OnPasswordChanged, which clears the cache.
                        Password = message.Password;
                    }
                }
            }, DispatcherPriority.Normal);
        }

        private void Close(bool result)
        {
            // Set DialogResult
            DialogResult = result;
            Close();
        }        

        #endregion

        #region UI EventHandlers

        private void OnUseRemoteServerUnchecked(object sender, RoutedEventArgs e)
        {
            // Skips events raised before the dialog finishes initializing. Selecting the local
            // account here also triggers its handler, which clears the username and password.
            if (!IsInitialized) return;
            Host = null;
            m_LocalUserAccountRadioButton.IsChecked = true;
        }

        private void OnUseLocalAccountChecked(object sender, RoutedEventArgs e)
        {
            if (!IsInitialized) return;
            Username = null;
            m_DataConduITPasswordBox.Clear();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            m_CachedPassword = null;
        }
        #endregion

        /// <summary>
        /// Rejects each typed chunk that does not parse as an integer, so '7' passes while 'a' or
        /// '-' is blocked.
        /// </summary>
        private void txtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int num;
            e.Handled = !int.TryParse(e.Text, out num);            
        }
    }
}
