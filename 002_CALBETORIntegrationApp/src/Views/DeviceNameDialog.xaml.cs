/*
 * A modal dialog for editing a device's reported name, with a Default button that restores the
 * device's own name. The caller reads ReportedDeviceName after ShowDialog and uses it only when
 * DialogResult is true. Each text change checks the text against an optional pattern and warning
 * from the app's Properties, then refreshes which buttons are enabled.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using CALBETOR.Integration.App.Globalization;

namespace CALBETOR.Integration.App.Views
{
    /// <summary>
    /// Interaction logic for DeviceNameDialog.xaml
    /// </summary>
    public partial class DeviceNameDialog : Window
    {
        public DeviceNameDialog(string icdDeviceName, string reportedDeviceName, int maxNameLength)
        {
            InitializeComponent();

            // ICDDeviceName is assigned before the text, because setting the text raises
            // TextChanged. That event compares the text with ICDDeviceName.
            ICDDeviceName = icdDeviceName;
            ReportedDeviceName = reportedDeviceName;
            ReportedDeviceNameMaxLength = maxNameLength;
            // This explicit sync covers the case where setting the text raised no TextChanged, for
            // example when the text was already equal.
            SynchronizeButtonEnableState();
        }

        private string ICDDeviceName { get; set; }

        public string ReportedDeviceName
        {
            get
            {
                // The value is trimmed when read, so "  Lobby " is returned as "Lobby".
                return m_ReportedDeviceNameTextBox.Text.Trim();
            }
            private set
            {
                m_ReportedDeviceNameTextBox.Text = value;
            }
        }

        private int ReportedDeviceNameMaxLength
        {
            set
            {
                m_ReportedDeviceNameTextBox.MaxLength = value;
            }
        }

        private void Close(bool result)
        {
            DialogResult = result;
            Close();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void SynchronizeButtonEnableState()
        {
            // OK stays disabled for empty or whitespace-only text, because the trimmed result
            // would be empty.
            m_OkButton.IsEnabled = !string.IsNullOrWhiteSpace(m_ReportedDeviceNameTextBox.Text);
            // The comparison uses the untrimmed text, so "Lobby " still counts as different from a
            // device named "Lobby".
            m_DefaultButton.IsEnabled = m_ReportedDeviceNameTextBox.Text != ICDDeviceName;
        }

        private void OnTextBoxValueChanged(object sender, TextChangedEventArgs e)
        {
            string customRegex = Application.Current.Properties[CommonAppProperties.DeviceNameValidationRegex] as string;
            string customWarningText = Application.Current.Properties[CommonAppProperties.DeviceNameValidationWarning] as string;

            // The warning appears only when both properties are strings and the text does not
            // match the pattern. It does not disable OK.
            if (customRegex != null && customWarningText != null &&
                !Regex.IsMatch(m_ReportedDeviceNameTextBox.Text, customRegex))
            {
                m_WarningLabel.Content = customWarningText;
            }
            else
            {
                m_WarningLabel.Content = "";
            }

            SynchronizeButtonEnableState();
        }

        private void OnDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // After this, the text equals ICDDeviceName, so the Default button becomes disabled.
            ReportedDeviceName = ICDDeviceName;
            SynchronizeButtonEnableState();
        }
    }
}
