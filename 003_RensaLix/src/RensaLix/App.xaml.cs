using System.Windows;

namespace RensaLix
{
    /// <summary>
    /// The start: keeps the start argument (a file opened with the program, or /StartMinimized)
    /// where the windows and MainControl read it, then opens SplashWindow, which checks the files
    /// and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                Properties["Arguments"] = e.Args[0];
                Properties["ArgumentsName"] = e.Args[0];
            }
            new SplashWindow().Show();
        }
    }
}
