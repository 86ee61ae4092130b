namespace DataDownloader.ViewModels
{
    using DataDownloader.Common;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using Microsoft.Maps.MapControl.WPF;
    using System.Windows.Input;

    /// <summary>
    /// Class which is used as the item source for push pin information on the
    /// microsoft mapping service
    /// </summary>
    public class PushPinInformation : ViewModelBase
    {
        /// <summary>
        /// One pin on the map: its location, whether it is the center pin, whether it is selected,
        /// and the data source it came from.
        /// </summary>
        private Location _pushPinLocation;
        private bool _isInitiatingPushPin;
        private bool _isPushPinSelected;
        private MapDataSource _dataSource;
        private ICommand _openPushPinInformationViewCommand;

        /// <summary>
        /// The setters run here, so a pin created as selected already sends its location and
        /// message signal while it is being built.
        /// </summary>
        public PushPinInformation(Location pushPinLocation, bool isInitiatingPushPin, bool isPushPinSelected, MapDataSource dataSource)
        {
            // Constructor defaults
            PushPinLocation = pushPinLocation;

            // This is a boolean to see if it's the central map pushpin
            IsInitiatingPushPin = isInitiatingPushPin;
            IsPushPinSelected = isPushPinSelected;
            DataSource = dataSource;
        }

        public Location PushPinLocation
        {
            get => _pushPinLocation;
            set
            {
                if (value != _pushPinLocation)
                {
                    _pushPinLocation = value;
                    RaisePropertyChanged(propertyName: nameof(PushPinLocation));
                }
            }
        }

        public bool IsInitiatingPushPin
        {
            get => _isInitiatingPushPin;
            set
            {
                if (value != _isInitiatingPushPin)
                {
                    _isInitiatingPushPin = value;
                    RaisePropertyChanged(propertyName: nameof(IsInitiatingPushPin));
                }
            }
        }

        /// <summary>
        /// A change in either direction sends this pin's location and its new state, so the map
        /// view model records it and shows or hides the grid-point message.
        /// </summary>
        public bool IsPushPinSelected
        {
            get => _isPushPinSelected;
            set
            {
                if (value != _isPushPinSelected)
                {
                    _isPushPinSelected = value;
                    // Message to link the banner message on the download control pane
                    MessengerInstance.Send<Location>(PushPinLocation, "MessengerUpdateDataSelectorPinLocation");

                    MessengerInstance.Send<bool>(_isPushPinSelected, "MessengerIsPleaseSelectPushPinMessageVisible");

                    RaisePropertyChanged(nameof(IsPushPinSelected));
                }
            }
        }

        public MapDataSource DataSource
        {
            get => _dataSource;
            set
            {
                if (value != _dataSource)
                {
                    _dataSource = value;
                    RaisePropertyChanged(propertyName: nameof(DataSource));
                }
            }
        }

        public ICommand OpenPushPinInformationViewCommand
        {
            get
            {
                // Created once and reused for later bindings.
                if (_openPushPinInformationViewCommand == null) _openPushPinInformationViewCommand = new RelayCommand(OpenPushPinInformationView);

                return _openPushPinInformationViewCommand;
            }
        }

        /// <summary>
        /// The clear message resets every pin in the map collection, this pin included, before the
        /// toggle, so the toggle starts from the state this pin had before the message.
        /// </summary>
        private void OpenPushPinInformationView()
        {
            bool wasSelected = IsPushPinSelected;

            // ANOTHER VERY IMPORTANT MESSAGE, THE INFORMATION VIEW BOOLEAN MESSAGE
            // SIGNAL THIS MESSAGE FIRST SO THAT THE OTHER PUSH PIN INFORMATIONS CAN BE REMOVED FROM THE SELECTED LOCATION
            MessengerInstance.Send<bool>(true, "MessengerClearIsSelectedCollectionCommand");

            // COMMAND TO ADJUST THE HOVER VIEW
            IsPushPinSelected = !wasSelected;
        }
    }
}
