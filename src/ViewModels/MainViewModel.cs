using DataDownloader.Helpers.ExceptionManagment.Service;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;

namespace DataDownloader.ViewModels
{
    /// <summary>
    ///     creates the program's view models in the order they depend on each other, and tells them
    ///     when the program opens and closes
    /// </summary>
    public class MainViewModel
    {
        /// <summary>
        ///     kept so that error reports sent over the messenger are collected from the start
        /// </summary>
        private readonly ExceptionManagementService _exceptionManagementService;

        public MainViewModel()
        {
            _exceptionManagementService = new ExceptionManagementService();
            // The map must exist before the data selector, which sends the saved product while it is built.
            Map = new MapViewModel();
            DataSelector = new DataSelectorViewModel();
            RequestedData = new RequestedDataViewModel();

            // The data selector missed the centre that the map sent while it was built.
            Messenger.Default.Send<Location>(Map.CenterOfMapCoordinate, "MessengerCenterCoordinate");
        }

        public MapViewModel Map { get; private set; }

        public DataSelectorViewModel DataSelector { get; private set; }

        public RequestedDataViewModel RequestedData { get; private set; }

        /// <summary>
        ///     hands the saved account and proxy on
        /// </summary>
        public void Opening()
        {
            Messenger.Default.Send<bool>(true, "MessengerOpeningStart");
        }

        /// <summary>
        ///     saves the settings
        /// </summary>
        public void Closing()
        {
            Messenger.Default.Send<bool>(true, "MessengerClosingWDDSaveSettings");
        }
    }
}
