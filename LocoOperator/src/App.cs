using Xamarin.Forms;

namespace LocoOperator
{
    /// <summary>
    /// The Forms application that MainActivity loads; its one page is MainPage.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new MainPage();
        }
    }
}
