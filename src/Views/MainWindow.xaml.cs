/*
 * Builds the main view model as the window's data context. Shows message boxes for the account,
 * proxy and connection errors that view models send over the messenger. Passes the window's load
 * and close on to the view model as opening and closing.
 */
using System.Windows;
using DataDownloader.Constants;
using DataDownloader.ViewModels;
using GalaSoft.MvvmLight.Messaging;

namespace DataDownloader.Views
{
    /// <summary>
    ///     the map, the data selector beside it, the requested-data list, and the messages that
    ///     only the user can be told
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _mainViewModel;

        public MainWindow()
        {
            InitializeComponent();
            Title = VersionInformation.PRODUCT_NAME + " " + VersionInformation.VERSION_DESCRIPTION;

            _mainViewModel = new MainViewModel();
            DataContext = _mainViewModel;

            // The bool sent with each of these messages is not read; every send shows its box.
            Messenger.Default.Register<bool>(this, "MessengerPasswordInvalid", invalid =>
                MessageBox.Show("The account was not accepted. Please check the account name and password.", Title));
            Messenger.Default.Register<bool>(this, "MessengerProxyIsInvalid", invalid =>
                MessageBox.Show("The proxy settings are not valid. Please check the proxy address and port.", Title));
            Messenger.Default.Register<bool>(this, "MessengerIsInternetDisconnected", disconnected =>
                MessageBox.Show("There is no connection to the order server.", Title));

            // Opening is sent only once the window has loaded, after all view models exist and are
            // registered.
            Loaded += (sender, e) => _mainViewModel.Opening();
            Closing += (sender, e) => _mainViewModel.Closing();
        }
    }
}
