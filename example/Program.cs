using System;
using System.IO;
using System.Windows;
using JALLATIX.CU.CheckPoint;
using JALLATIX.EIVS.Framework;
using JALLATIX.EIVS.Server;

namespace CheckPoint.Example
{
    /// <summary>
    /// The shortest client: a main window with the stand-in desktop, the stand-in server loaded
    /// from server-data.xml, and the check point command run once the window is shown.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var mainWindow = new Window { Title = "Check point example", Width = 1280, Height = 800 };
            PlatformServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data.xml"));
            DesktopHelper.MainWindow = mainWindow;
            DesktopHelper.Desktop = new Desktop(mainWindow);
            mainWindow.Loaded += (sender, e) => new CommandWrapper().Run();
            application.Run(mainWindow);
        }
    }
}
