/*
 * Fills the About window from CommonConstants, localized resources and values that other code
 * places in Application.Current.Properties. Those values are the app title, whether to show a
 * logo, and an optional custom license text. The close button closes the window. The hyperlink
 * opens a website address taken from resources, and any failure is logged instead of being
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using log4net;

using CALBETOR.Integration.App.Globalization;

namespace CALBETOR.Integration.App.Views
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            // We cannot touch XAML control elements until after we call InitializeComponent()
            this.Title = string.Format(Globalization.Resources.AboutDialogTitle_appname, Application.Current.Properties[CommonAppProperties.ApplicationTitle]);

            // The summary shows the same app title property that the window title is formatted
            // with.
            m_AboutSummary.Text = (string)Application.Current.Properties[CommonAppProperties.ApplicationTitle];
            m_VersionTextBlock.Text = string.Format(Globalization.Resources.AboutDialogAppVersionText_version, CommonConstants.AppVersion);
            m_CopyrightTextBlock.Text = CommonConstants.AppCopyright;

            // The logo is visible only when the property holds a bool set to true. A missing or
            // non-bool value collapses it.
            m_GenetecLogo.Visibility = Application.Current.Properties[CommonAppProperties.GenetecLogoVisibility] is bool &&
                                       (bool)Application.Current.Properties[CommonAppProperties.GenetecLogoVisibility]
                                       ? Visibility.Visible : Visibility.Collapsed;

            string customEULA = Application.Current.Properties[CommonAppProperties.EULA] as string;
            // If the EULA property is absent or not a string, the license text from resources is
            // shown instead.
            m_LicenseTextBox.Text = (customEULA == null ? Globalization.Resources.LicenseAgreement : customEULA);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnCALBETORHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // Process.Start on an address opens it with the system's default handler. It can
            // throw, for example when no handler is registered, so the call is guarded.
            try
            {
                // Start will use the default browser
                Process.Start(Globalization.Resources.CALBETORWebsiteUrl);
            }
            catch (Exception ex)
            {
                s_log.Error("Exception in OnCALBETORHyperlinkClick", ex);
            }
        }

        /// <summary>
        /// The logger is named after this type, so its entries can be filtered in the log
        /// configuration.
        /// </summary>
        private static readonly ILog s_log = LogManager.GetLogger(typeof(AboutDialog));
    }
}
