/*
 * On startup, shows a new MainPage as the application's root visual.
 */
using System.Windows;

namespace SilverlightControlsExample
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
