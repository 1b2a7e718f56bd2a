/*
 * Shows one reusable window that logs canonical device events as they arrive on the messenger. The
 * instance is created once at type initialization and registers for CanonicalDeviceMessage in its
 * private constructor. Each message becomes one formatted line, old lines are trimmed from the top
 * so the log stays close to the visible area, and closing only hides the window.
 */
namespace CALBETOR.Integration.App.Views {
    using Globalization;
    using System;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Messaging;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CALBETOR.Integration.Messages;
    using CALBETOR.Utilities.Extensions;

    /// <summary>
    /// Interaction logic for ICDEventWindow.xaml
    /// </summary>
    public partial class ICDEventWindow : Window {

        #region Singleton class.
        static readonly ICDEventWindow singleton = new ICDEventWindow();

        public static ICDEventWindow Singleton { get { return singleton; } }

        private IMessenger MessageBus { get { return Messenger.Default; } }
        #endregion

        #region Constructors.
        ICDEventWindow() {
            InitializeComponent();

            //Handle messages from Integration Controller.
            MessageBus.Register<CanonicalDeviceMessage>(this, this.OnCanonicalDeviceMessage);
        }

        /// <summary>
        /// The one window is hidden rather than closed, since a closed window cannot be shown
        /// again from the Help menu.
        /// </summary>
        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            Hide();
        }
        #endregion

        #region Dispatcher-Invoked methods.
        void OnCanonicalDeviceMessage(CanonicalDeviceMessage message) {
            this.UIBeginInvoke(
                delegate {
                    // Removes the first line while any line lies below the last visible one. With
                    // 20 lines and a last visible index of 17, two lines are removed and the loop
                    // stops at 18 lines.
                    while (m_EventDisplay.LineCount - 1 >
                            m_EventDisplay.GetLastVisibleLineIndex()) {
                        m_EventDisplay.Select(
                            0, m_EventDisplay.GetCharacterIndexFromLineIndex(1));
                        m_EventDisplay.SelectedText = String.Empty;
                    }
                    // The newline goes before the new entry only when text already exists, so the
                    // log never starts with a blank line.
                    if (m_EventDisplay.Text.Length > 0) {
                        m_EventDisplay.AppendText("\n");
                    }
                    m_EventDisplay.AppendText(
                        String.Format(
                            Globalization.Resources.CanonicEventWindowReport_device_event,
                            message.ICDDeviceName,
                            message.EventName));
                    m_EventDisplay.ScrollToLine(m_EventDisplay.LineCount - 1);
                });
        }
        #endregion
    }
}
