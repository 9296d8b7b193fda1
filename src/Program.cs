using System;
using System.Reflection;
using System.Windows.Forms;

namespace BravoNix
{
    static class Program
    {
        /// <summary>
        /// Shows the splash screen while the main window builds its parts, then runs the window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Both settings must be made before the first form is created, here the splash screen.
            Application.SetCompatibleTextRenderingDefault(false);
            BelmeRixProgSplashScreen Splash = new BelmeRixProgSplashScreen();
            Assembly App = Assembly.GetExecutingAssembly();
            Splash.AppVersion = "Version " + App.GetName().Version.ToString();
            AssemblyCopyrightAttribute Copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(App, typeof(AssemblyCopyrightAttribute));
            Splash.CopyRight = (Copyright == null) ? "" : Copyright.Copyright;
            Splash.Show();
            Application.Run(new BelmeRix_Programmer(Splash));
        }
    }
}
