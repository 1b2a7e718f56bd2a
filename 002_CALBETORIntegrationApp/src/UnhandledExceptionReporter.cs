using System.Windows;
using System.Windows.Threading;
using AppResources = CALBETOR.Integration.App.Globalization.Resources;

namespace CALBETOR.Integration.App
{
    /// <summary>
    /// What each program's App does with an exception that reaches the UI dispatcher.
    /// </summary>
    public static class UnhandledExceptionReporter
    {
        /// <summary>
        /// Shows the exception, logs it to the program's log and ends the application.
        /// </summary>
        public static void ReportAndShutdown(DispatcherUnhandledExceptionEventArgs e, log4net.ILog log)
        {
            var errorMessage = string.Format(AppResources.UnhandledExceptionDialogMessage_type_message,
                                             e.Exception.GetType().Name, e.Exception.Message);
            var errorTitle = string.Format(AppResources.UnhandledExceptionDialogTitle_appname,
                                           Application.Current.Properties[CommonAppProperties.ApplicationTitle] as string);
            MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);

            log.ErrorFormat("{0}: {1}", errorTitle, errorMessage);
            // Marked handled so WPF does not raise its own crash handling before the orderly
            // Shutdown.
            e.Handled = true;
            Application.Current.Shutdown(-1);
        }
    }
}
