/*
 * WPF dialog that collects a device host and port and reports Add or Cancel to its caller through
 * DialogResult. The Add button is enabled only while the host text holds non-whitespace
 * characters, checked once on load and again on every host edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALBETOR.Integration.App.Views
{
	public partial class AddDeviceDialog : Window
	{
		public string Host
		{
			get { return m_HostTextBox.Text; }
			set { m_HostTextBox.Text = value; }
		}

		public int Port
		{
			get { return m_PortUpDown.Value.Value; }
			set { m_PortUpDown.Value = value; }
		}

		public AddDeviceDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shared exit path: true means Add and false means Cancel.
		/// </summary>
		private void Close(bool result)
		{
			DialogResult = result;
			Close();
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			// Moves keyboard focus to the first focusable control, so typing can start at once.
			MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			// Syncs the Add button with any Host assigned before the window loaded.
			m_AddDeviceButton.IsEnabled = !string.IsNullOrWhiteSpace(m_HostTextBox.Text);
		}

		private void OnAddButtonClick(object sender, RoutedEventArgs e)
		{
			Close(true);
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			Close(false);
		}

		private void OnHostTextChanged(object sender, TextChangedEventArgs e)
		{
			m_AddDeviceButton.IsEnabled = !string.IsNullOrWhiteSpace(m_HostTextBox.Text);
		}
	}
}
