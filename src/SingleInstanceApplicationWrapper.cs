using System;
using Microsoft.VisualBasic.ApplicationServices;
using MeldeVel.View;

namespace MeldeVel
{
    /// <summary>
    /// Keeps the client to one instance: the first start runs the WPF application with the main
    /// window, a second one only brings that window forward.
    /// </summary>
    public class SingleInstanceApplicationWrapper : WindowsFormsApplicationBase
    {
        private App app;

        public SingleInstanceApplicationWrapper()
        {
            IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            app = new App();
            app.InitializeComponent();
            app.Run(new MainWindow());
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                app.MainWindow.Show();
                app.MainWindow.WindowState = System.Windows.WindowState.Normal;
                app.MainWindow.Activate();
            }));
        }
    }
}
