using System.Windows;

namespace ClassifiedCabinetExample
{
    /// <summary>
    /// The example app: its page is the root visual.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += (sender, e) => RootVisual = new MainPage();
        }
    }
}
