using System.Windows;

namespace RensaLix
{
    /// <summary>
    /// The start: keeps the start argument (a file opened with the program) where MainControl
    /// reads it, then opens SplashWindow, which checks the files and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Length > 0)
            {
                Properties["Arguments"] = e.Args[0];
                Properties["ArgumentsName"] = System.IO.Path.GetFileName(e.Args[0]);
            }
            new SplashWindow().Show();
        }
    }
}
