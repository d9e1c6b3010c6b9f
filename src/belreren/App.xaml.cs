using App.Player;

namespace belreren
{
    using System.Windows;
    using System.Windows.Threading;

    public sealed partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            MainWindow2 window = new MainWindow2(e.Args);
            MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// A fault on the UI thread is shown on the error page instead of ending the program.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MainWindow2.ShowOverlayElement(new ErrorDetailsPage(e.Exception.ToString()));
            e.Handled = true;
        }
    }
}
