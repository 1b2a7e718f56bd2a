/*
 * Shows the details of one selected item, which is either a device controller or a plain device,
 * and lets the user copy, edit or test its reported name. Setting SelectedItem first clears every
 * field and unhooks the previous controller, then fills fields from the new item, stores it, and
 * finally hides empty text blocks and sets which buttons are enabled. For a controller it
 * subscribes to PropertyChanged, so the fields refresh on the UI thread when the controller
 * changes. Edits and tests are not carried out here. They are sent as messages on the default
 * MvvmLight messenger for other code to handle.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CALBETOR.Integration.App.Globalization;
using CALBETOR.Integration.Controllers;
using CALBETOR.Integration.Messages;
using CALBETOR.Utilities.Extensions;

using GalaSoft.MvvmLight.Messaging;

namespace CALBETOR.Integration.App.Views
{
    /// <summary>
    /// Interaction logic for DeviceDetailsView.xaml
    /// </summary>
    public partial class DeviceDetailsView : UserControl
    {
        public DeviceDetailsView()
        {
            InitializeComponent();

            // Driven completely by the app's Properties
            Nullable<Visibility> val = Application.Current.Properties[CommonAppProperties.DeviceNameEditButtonVisibility] as Nullable<Visibility>;
            if (val.HasValue)
            {
                m_EditButton.Visibility = val.Value;
            }

            // Make sure we don't send the Copy command to the Border
            m_ReportedNameTextBox.CommandBindings.Add(new CommandBinding(
                ApplicationCommands.Copy, OnCopyReportedName));

            // The tooltip names the head-end using the title held in the app's Properties.
            m_TestButton.ToolTip = string.Format(Globalization.Resources.TestDeviceButtonToolTip_headend,
                Application.Current.Properties[CommonAppProperties.HeadEndTitle]);
        }

        public object SelectedItem
        {
            get
            {
                return m_SelectedItem;
            }
            set
            {
                // ClearView runs before m_SelectedItem is replaced, because it reads SelectedItem
                // to find the old controller and detach its handler.
                ClearView();

                if (value is ICDDeviceControllerInfo)
                {
                    SelectDeviceController(value as ICDDeviceControllerInfo);
                }
                else if (value is ICDDeviceInfo)
                {
                    SelectDeviceInfo(value as ICDDeviceInfo);
                }
                else
                {
                    // Null and any other type are stored as null. The name and type getters then
                    // return empty strings, and every button ends up disabled.
                    value = null; // We don't want/know this type
                }

                m_SelectedItem = value;

                // This must run after m_SelectedItem is assigned, because SelectedItemIsHyperzone
                // reads the type of the new selection.
                UpdateTextBlockVisibility();
            }
        }

        /// <summary>
        /// True only for a controller. This value is the first argument of
        /// ReportedNameChangedMessage.
        /// </summary>
        public bool SelectedItemIsAPU
        {
            get
            {
                return m_SelectedItem is ICDDeviceControllerInfo;
            }
        }

        /// <summary>
        /// When nothing is selected, the type compared here is an empty string.
        /// </summary>
        public bool SelectedItemIsHyperzone
        {
            get
            {
                return ICDDeviceType == CanonicalDeviceController.c_HyperzoneDeviceType;
            }
        }

        private IMessenger MessageBus
        {
            get
            {
                return Messenger.Default;
            }
        }

        /// <summary>
        /// A controller is identified by DeviceName and a plain device by FullName. The same names
        /// are used to look up reported names and are sent in the edit and test messages.
        /// </summary>
        private string ICDDeviceName
        {
            get
            {
                if (SelectedItem is ICDDeviceControllerInfo)
                {
                    return (SelectedItem as ICDDeviceControllerInfo).DeviceName;
                }
                else if (SelectedItem is ICDDeviceInfo)
                {
                    return (SelectedItem as ICDDeviceInfo).FullName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// For a controller, the type comes from the DeviceInfo of its underlying DeviceController.
        /// </summary>
        private string ICDDeviceType
        {
            get
            {
                if (SelectedItem is ICDDeviceControllerInfo)
                {
                    return (SelectedItem as ICDDeviceControllerInfo).DeviceController.DeviceInfo.DeviceType;
                }
                else if (SelectedItem is ICDDeviceInfo)
                {
                    return (SelectedItem as ICDDeviceInfo).DeviceType;
                }

                return string.Empty;
            }
        }

        private void ClearView()
        {
            // Clear items
            m_ReportedNameTextBox.Text = string.Empty;
            m_AddressTextBlock.Text = string.Empty;
            m_ConnectionTextBlock.Text = string.Empty;
            m_ConnectionErrorDetailsTextBlock.Text = string.Empty;
            m_DeviceCategoryTextBlock.Text = string.Empty;
            m_DeviceModelTextBlock.Text = string.Empty;
            m_DeviceOEMTextBlock.Text = string.Empty;
            m_DeviceSerialNumberTextBlock.Text = string.Empty;
            m_DeviceSoftwareVersionTextBlock.Text = string.Empty;

            // Remove property changed handlers from previously selected device
            ICDDeviceControllerInfo oldController = SelectedItem as ICDDeviceControllerInfo;
            if (oldController != null)
            {
                oldController.PropertyChanged -= OnSelectedControllerPropertyChanged;
            }
        }

        /// <summary>
        /// The category block is not toggled here, so its visibility stays as set in XAML.
        /// </summary>
        private void UpdateTextBlockVisibility()
        {
            // Set TextBlock visibility based on whether there is text or not

            m_AddressTextBlock.Visibility = string.IsNullOrEmpty(m_AddressTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_ConnectionTextBlock.Visibility = string.IsNullOrEmpty(m_ConnectionTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_ConnectionErrorDetailsTextBlock.Visibility = string.IsNullOrEmpty(m_ConnectionErrorDetailsTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_DeviceModelTextBlock.Visibility = string.IsNullOrEmpty(m_DeviceModelTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_DeviceOEMTextBlock.Visibility = string.IsNullOrEmpty(m_DeviceOEMTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_DeviceSerialNumberTextBlock.Visibility = string.IsNullOrEmpty(m_DeviceSerialNumberTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            m_DeviceSoftwareVersionTextBlock.Visibility = string.IsNullOrEmpty(m_DeviceSoftwareVersionTextBlock.Text)
                ? Visibility.Collapsed : Visibility.Visible;

            // The reported name comes from CanonicalDeviceController.GetReportedName. When it is
            // empty, test, edit and copy are all disabled.
            bool haveReportedName = !string.IsNullOrEmpty(m_ReportedNameTextBox.Text);

            // Testing is also blocked for the hyperzone device type, even when a name exists.
            m_TestButton.IsEnabled = haveReportedName && !SelectedItemIsHyperzone;
            m_EditButton.IsEnabled = haveReportedName;
            m_CopyButton.IsEnabled = haveReportedName;
        }

        /// <summary>
        /// A null argument leaves the view unchanged. The property-changed handler depends on this
        /// when the selection is no longer a controller.
        /// </summary>
        private void SelectDeviceController(ICDDeviceControllerInfo newSelectedControllerInfo)
        {
            if (newSelectedControllerInfo != null)
            {
                m_ReportedNameTextBox.Text = CanonicalDeviceController.Instance.GetReportedName(newSelectedControllerInfo.DeviceName);
                m_AddressTextBlock.Text = newSelectedControllerInfo.NetworkAddress;
                m_ConnectionTextBlock.Text = newSelectedControllerInfo.ConnectionStateText;
                m_ConnectionErrorDetailsTextBlock.Text = newSelectedControllerInfo.ConnectionErrorText;
                m_DeviceCategoryTextBlock.Text = newSelectedControllerInfo.CategoryText;
                m_DeviceModelTextBlock.Text = newSelectedControllerInfo.Model;
                m_DeviceOEMTextBlock.Text = newSelectedControllerInfo.OEM;
                m_DeviceSerialNumberTextBlock.Text = newSelectedControllerInfo.SerialNumber;
                m_DeviceSoftwareVersionTextBlock.Text = newSelectedControllerInfo.SoftwareVersionString;

                // Handle selected device property changes
                ICDDeviceControllerInfo oldController = SelectedItem as ICDDeviceControllerInfo;
                if (oldController != null)
                {
                    oldController.PropertyChanged -= OnSelectedControllerPropertyChanged;
                }

                newSelectedControllerInfo.PropertyChanged += OnSelectedControllerPropertyChanged;
            }
        }

        /// <summary>
        /// A plain device fills only the name and category. The other fields stay empty from
        /// ClearView and are collapsed, and no change notifications are subscribed.
        /// </summary>
        private void SelectDeviceInfo(ICDDeviceInfo deviceInfo)
        {
            if (deviceInfo != null)
            {
                m_ReportedNameTextBox.Text = CanonicalDeviceController.Instance.GetReportedName(deviceInfo.FullName);
                m_DeviceCategoryTextBlock.Text = deviceInfo.CategoryText;
            }
        }

        /// <summary>
        /// Runs the refresh on the UI thread, using whatever item is selected when the call
        /// actually executes, then recomputes the blocks' visibility and the buttons' states.
        /// </summary>
        private void OnSelectedControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // OnSelectedControllerPropertyChanged() is called on a non-UI thread, so use UIInvoke...
            this.UIInvoke(() => // calls SelectDeviceController()
            {
                // The fields are overwritten in place without clearing first.
                SelectDeviceController(SelectedItem as ICDDeviceControllerInfo);
                UpdateTextBlockVisibility();
            });
        }

        /// <summary>
        /// This is passed as the failure callback in TestICDDeviceMessage, so whichever code
        /// handles the test reports errors through this message box.
        /// </summary>
        private void ShowTestDeviceFailure(string errorDescription)
        {
            MessageBox.Show(errorDescription, Globalization.Resources.TestFailureMessageBoxTitle,
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void OnCopyReportedName(object sender, RoutedEventArgs e)
        {
            // Copies the reported name as displayed, not the device name.
            Clipboard.SetText(m_ReportedNameTextBox.Text);
        }

        private int GetReportedDeviceNameMaxLength()
        {
            int? val = Application.Current.Properties[CommonAppProperties.ReportedDeviceNameMaxLength] as int?;
            // Returns 0 when the property is missing or not an int. The dialog assigns it to
            // TextBox.MaxLength, where 0 means no limit.
            return val.HasValue ? val.Value : 0;
        }

        private void OnEditReportedNameClick(object sender, RoutedEventArgs e)
        {
            string oldReportedDeviceName = m_ReportedNameTextBox.Text;
            // The dialog starts from the reported name currently shown, and its Default button
            // offers the device's own name.
            DeviceNameDialog dlg = new DeviceNameDialog(ICDDeviceName, oldReportedDeviceName, GetReportedDeviceNameMaxLength());
            dlg.Owner = Application.Current.MainWindow;

            dlg.ShowDialog();

            // DialogResult is null when the window is closed without OK or Cancel, so only an
            // explicit true applies the edit.
            if (dlg.DialogResult.HasValue && dlg.DialogResult.Value)
            {
                // The dialog's value is already trimmed of surrounding whitespace.
                m_ReportedNameTextBox.Text = dlg.ReportedDeviceName;

                // The message carries both the new name and the name shown before the edit.
                MessageBus.Send(new ReportedNameChangedMessage(SelectedItemIsAPU,
                    ICDDeviceName, dlg.ReportedDeviceName, oldReportedDeviceName));
            }
        }

        private void OnTestClick(object sender, RoutedEventArgs e)
        {
            // This repeats the button's enable rule as a guard, so an empty reported name never
            // sends a test.
            if (!string.IsNullOrEmpty(m_ReportedNameTextBox.Text))
            {
                MessageBus.Send(new TestICDDeviceMessage(ICDDeviceName, ICDDeviceType, ShowTestDeviceFailure));
            }
        }

        private object m_SelectedItem;
    }
}
