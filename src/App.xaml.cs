/*
 * Starts the WPF application on an STA thread and opens SettingsWindow.xaml as its first window.
 */
using System;
using System.Windows;

namespace TetrisClient
{
    public class App : Application
    {
	    public void InitializeComponent()
	    {
			StartupUri=new Uri("SettingsWindow.xaml", UriKind.Relative);
	    }

	    [STAThread]
        public static void Main()
        {
            App application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
