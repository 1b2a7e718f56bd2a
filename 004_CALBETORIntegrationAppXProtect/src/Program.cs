namespace CALBETOR.Integration.App.XProtect
{
  using System;
  using Utilities.Windows;

  class Program
  {
    [STAThread]
    public static void Main(string[] args)
    {
      var application = new App();

      // http://blogs.msdn.com/b/codefx/archive/2012/02/09/create-single-instance-app-with-wcf-remoting-and-named-pipe-tutorial.aspx
      // http://blogs.msdn.com/b/codefx/archive/2012/02/24/single-instance-app-sample-code-of-wcf-remoting-and-named-pipe.aspx

      var manager = new SingleInstanceManager<App>(application,
        null, // not performing anything special if first instance
        x =>
        {
          // If not first instance bring our window to the front and shutdown.
          application.ShowMainWindow();
        });

      // Hands control to the single-instance manager; a second launch only brings the existing
      // main window to the front and then shuts down.
      manager.Run(args);
    }
  }
}
