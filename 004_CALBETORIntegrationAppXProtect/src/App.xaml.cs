namespace CALBETOR.Integration.App.XProtect
{
  using System.Windows;
  using System.Windows.Threading;
  using Controllers;
  using Integration.App.Views;

  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(App));

    public const string ProgramDataDirectory = @"Northwind Perimeter/XProtect Middleware";
    public const string ApplicationTitle = @"Northwind Perimeter XProtect Integrator";

    private readonly XProtectAppController m_AppController;

    /// <summary>
    /// Sets the properties that the shared views read, configures logging under the program data
    /// folder, and creates the controllers.
    /// </summary>
    public App()
    {
      InitializeComponent();
      Globalization.Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;

      // Set up properties to alter the default app behaviour
      Current.Properties[CommonAppProperties.ApplicationTitle] = ApplicationTitle;
      Current.Properties[CommonAppProperties.HeadEndTitle] = @"Milestone XProtect";
      Current.Properties["ProgramDataDirectory"] = ProgramDataDirectory;
      Current.Properties["UserManualFilename"] = @"Northwind Perimeter XProtect Integrator.pdf";

      LoggingConfigurator.Configure();

      // Create controllers
      m_AppController = new XProtectAppController();
    }

    public void ShowMainWindow()
    {
      // MainWindow may not exist yet when a second instance signals early.
      var window = Current.MainWindow as MainWindow;
      if (window != null)
        window.BringToFront();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      // Any exception reaching the UI dispatcher is shown, logged and then ends the app.
      DispatcherUnhandledException += OnAppDispatcherUnhandledException;

      System.Threading.Thread.CurrentThread.Name = "UI Thread";

      var mainWindow = new MainWindow();
      mainWindow.Show();
    }

    private void OnAppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      UnhandledExceptionReporter.ReportAndShutdown(e, s_log);
    }
  }
}
