using System.Windows;

namespace DataDownloader
{
    /// <summary>
    ///     the program: opens the main window
    /// </summary>
    public partial class App : Application
    {
    }
}
