namespace DataDownloader.ViewModels
{
    using DataDownloader.Common;
    using DataDownloader.Helpers;
    using DataDownloader.Objects;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using Microsoft.Maps.MapControl.WPF;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// The map viewmodel class.
    /// </summary>
    public class MapViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Private variables
        /// </summary>
        private MapMode _mapModeSelected;

        private int _pushPinAmountToDisplay;
        private double _mapZoomLevel;

        /// <summary>
        /// Boolean values to determine which of the radio buttons are checked
        /// </summary>
        private bool _isRoadMapSelected;

        private bool _isSatelliteSelected;
        private bool _isHybridSelected;

        /// <summary>
        /// Private variables to store location coordinates
        /// </summary>
        private Location _centerOfMapCoordinate;

        private Location _centerMapPushPinCoordinate;
        private Location _selectedPinPointLocation;

        /// <summary>
        /// Collection of pushpoin information objects for all the displayed pushpoins on the map
        /// </summary>
        private ObservableCollection<PushPinInformation> _pushPinInformationCollection;

        /// <summary>
        /// The selected data source from the available radio buttons
        /// </summary>
        private MapDataSource _selectedDataSource;

        /// <summary>
        /// Boolean value that determines visibility of the please select grid point message, governed by the pushpin selection
        /// </summary>
        private bool _isPleaseSelectGridPointTabVisible;

        #endregion Properties

        /// <summary>
        /// This is for the default map location, used when no valid coordinates are provided.
        /// </summary>
        private Location DefaultMapLocation = new Location(42.6468, -73.7553);

        /// <summary>
        /// The mapviewmodel constructor.
        /// </summary>
        public MapViewModel()
        {
            // Initialize the map
            InitializeMap();

            #region Messenger functions recieving the messages

            // Create a new map center pin whenever the map center is changed
            MessengerInstance.Register<Location>(this, "MessengerCenterCoordinate", (coordinate) =>
            {
                // The center-coordinate setter sends this same token, so moving the map re-centres
                // the central pin and rebuilds the surrounding pins.
                UpdateCenterMapPinCoordinate(coordinate);
            }, false);

            // A messenger message that recieves a signal to reset the IsPushPinSelected
            // to false on all datainformation objects upon opening an info view for a pushpin
            MessengerInstance.Register<bool>(this, "MessengerClearIsSelectedCollectionCommand", (infoViewOpen) =>
            {
                // The bool payload is ignored; every message on this token clears the selection
                // flag on all pins.
                ClearIsSelectedCollection();
            }, false);

            // Change the datasource and thus all pushpins when a user picks another radio button
            MessengerInstance.Register<MapDataSource>(this, "MessengerSelectedDataSourceChange", (datasource) =>
            {
                ChangeDataSource(datasource);
            }, false);

            // Reloads the surrounding pins at the new count while keeping the previously selected
            // pin marked.
            MessengerInstance.Register<int>(this, "MessengerPushPinAmountSlider", (pushPinAmount) =>
            {
                PushPinAmountSlider(pushPinAmount);
            }, false);

            // Recieve information from the Download view to move the map
            MessengerInstance.Register<Location>(this, "MessengerUpdateMapViaTextBoxes", (enteredLocationCoordinate) =>
            {
                // The setter moves the center pin and tells the data selector.
                CenterOfMapCoordinate = enteredLocationCoordinate;
            }, false);

            // Set the selected product type to show selected grid pushpins
            MessengerInstance.Register<string>(this, "MessengerSetProductType", (selectedProductType) =>
            {
                UpdateSelectedProductTypeOnOpening(selectedProductType);
            }, false);

            // The payload is the selection state of a pin, so the message is shown while a pin is
            // selected and hidden when it is cleared.
            MessengerInstance.Register<bool>(this, "MessengerIsPleaseSelectPushPinMessageVisible", (pushpinSelected) =>
            {
                TogglePleaseSelectPushPinMessageVisibility(pushpinSelected);
            }, false);

            // Each pin sends its location here whenever its selection flag changes, including when
            // it is cleared; the selection message that follows clears it again for a cleared pin,
            // so this holds only the selected pin.
            MessengerInstance.Register<Location>(this, "MessengerUpdateDataSelectorPinLocation", (selectedPushPinLocation) =>
            {
                SetSelectedPushPinLocation(selectedPushPinLocation);
            }, false);

            #endregion Messenger functions recieving the messages
        }

        #region Getter and Setter properties

        /// <summary>
        /// Map style bound to the map control; UpdateMapType rebuilds it from the three
        /// radio-button flags.
        /// </summary>
        public MapMode MapModeSelected
        {
            get => _mapModeSelected; set
            {
                if (value != _mapModeSelected)
                {
                    _mapModeSelected = value;
                    RaisePropertyChanged(propertyName: nameof(MapModeSelected));
                }
            }
        }

        /// <summary>
        /// Number of nearest grid points requested for display; zero is replaced by 200 in
        /// GetMapData.
        /// </summary>
        public int PushPinAmountToDisplay
        {
            get => _pushPinAmountToDisplay; set
            {
                if (value != _pushPinAmountToDisplay)
                {
                    _pushPinAmountToDisplay = value;
                    RaisePropertyChanged(nameof(PushPinAmountToDisplay));
                }
            }
        }

        /// <summary>
        /// Zoom level bound to the map; ZoomIn and ZoomOut move it in steps of 0.2.
        /// </summary>
        public double MapZoomLevel
        {
            get => _mapZoomLevel; set
            {
                if (value != _mapZoomLevel)
                {
                    _mapZoomLevel = value;
                    RaisePropertyChanged(propertyName: nameof(MapZoomLevel));
                }
            }
        }

        public bool IsRoadMapSelected
        {
            get => _isRoadMapSelected; set
            {
                if (value != _isRoadMapSelected)
                {
                    _isRoadMapSelected = value;
                    RaisePropertyChanged(nameof(IsRoadMapSelected));
                }
            }
        }

        public bool IsSatelliteSelected
        {
            get => _isSatelliteSelected; set
            {
                if (value != _isSatelliteSelected)
                {
                    _isSatelliteSelected = value;
                    RaisePropertyChanged(nameof(IsSatelliteSelected));
                }
            }
        }

        public bool IsHybridSelected
        {
            get => _isHybridSelected; set
            {
                if (value != _isHybridSelected)
                {
                    _isHybridSelected = value;
                    RaisePropertyChanged(nameof(IsHybridSelected));
                }
            }
        }

        /// <summary>
        /// Setting a new center notifies the download view and clears the selected pushpin
        /// coordinate before raising the change.
        /// </summary>
        public Location CenterOfMapCoordinate
        {
            get => _centerOfMapCoordinate; set
            {
                if (value != _centerOfMapCoordinate)
                {
                    _centerOfMapCoordinate = value;
                    // I created this message to update the location textboxes on the downloadview, observed by used in the download viewmodel and used in the download view.
                    // This is consistently updated when the map moves due to this 'if' statement
                    MessengerInstance.Send<Location>(_centerOfMapCoordinate, "MessengerCenterCoordinate");

                    // I send this message also here too when the map is moved to remove the pushpin selected for information coordinates
                    MessengerInstance.Send<bool>(true, "MessengerClearSelectedPushPinCoordinate");
                    RaisePropertyChanged(propertyName: nameof(CenterOfMapCoordinate));
                }
            }
        }

        /// <summary>
        /// Each new center pin rebuilds the whole pushpin collection and hides the grid-point
        /// message, so callers that also call CreateSurroundingPins build the collection twice.
        /// </summary>
        public Location CenterMapPushPinCoordinate
        {
            get => _centerMapPushPinCoordinate; set
            {
                if (value != _centerMapPushPinCoordinate)
                {
                    _centerMapPushPinCoordinate = value;

                    // Update surrounding pins depending on the central pushpin position
                    CreateSurroundingPins(CenterMapPushPinCoordinate);
                    IsPleaseSelectGridPointTabVisible = false;

                    RaisePropertyChanged(propertyName: nameof(CenterMapPushPinCoordinate));
                }
            }
        }

        public Location SelectedPinPointLocation
        {
            get => _selectedPinPointLocation; set
            {
                if (value != _selectedPinPointLocation)
                {
                    _selectedPinPointLocation = value;
                    RaisePropertyChanged(propertyName: nameof(SelectedPinPointLocation));
                }
            }
        }

        public ObservableCollection<PushPinInformation> PushPinInformationCollection
        {
            get => _pushPinInformationCollection; set
            {
                if (value != _pushPinInformationCollection)
                {
                    _pushPinInformationCollection = value;
                    RaisePropertyChanged(propertyName: nameof(PushPinInformationCollection));
                }
            }
        }

        public MapDataSource SelectedDataSource
        {
            get => _selectedDataSource; set
            {
                if (value != _selectedDataSource)
                {
                    _selectedDataSource = value;
                    RaisePropertyChanged(propertyName: nameof(SelectedDataSource));
                }
            }
        }

        public bool IsPleaseSelectGridPointTabVisible
        {
            get => _isPleaseSelectGridPointTabVisible; set
            {
                if (value != _isPleaseSelectGridPointTabVisible)
                {
                    _isPleaseSelectGridPointTabVisible = value;
                    RaisePropertyChanged(nameof(IsPleaseSelectGridPointTabVisible));
                }
            }
        }

        #endregion Getter and Setter properties

        #region ICommands and RelayCommands

        private ICommand _updateMapTypeCommand;

        public ICommand UpdateMapTypeCommand
        {
            get
            {
                // Created once on first access and reused, so bindings always see the same command
                // instance.
                if (_updateMapTypeCommand == null) _updateMapTypeCommand = new RelayCommand(UpdateMapType);

                return _updateMapTypeCommand;
            }
        }

        private ICommand _centerMapCommand;

        public ICommand CenterMapCommand
        {
            get
            {
                if (_centerMapCommand == null) _centerMapCommand = new RelayCommand(CenterMap);

                return _centerMapCommand;
            }
        }

        private ICommand _zoomInMapCommand;

        public ICommand ZoomInMapCommand
        {
            get
            {
                if (_zoomInMapCommand == null) _zoomInMapCommand = new RelayCommand(ZoomIn);

                return _zoomInMapCommand;
            }
        }

        private ICommand _zoomOutMapCommand;

        public ICommand ZoomOutMapCommand
        {
            get
            {
                if (_zoomOutMapCommand == null) _zoomOutMapCommand = new RelayCommand(ZoomOut);

                return _zoomOutMapCommand;
            }
        }
        #endregion ICommands and RelayCommands

        /// <summary>
        /// Sets the map mode according to the selected radio button
        /// </summary>
        private void UpdateMapType()
        {
            // The flags are checked in order road, satellite, hybrid; if none is set the map falls
            // back to hybrid.
            if (IsRoadMapSelected)
            {
                // Road
                MapModeSelected = new RoadMode();
            }
            else if (IsSatelliteSelected)
            {
                // Aerial
                MapModeSelected = new AerialMode(false);
            }
            else
            {
                // Hybrid
                MapModeSelected = new AerialMode(true);
            }
        }

        /// <summary>
        /// Zooms into the map
        /// </summary>
        private void ZoomIn()
        {
            // 20 is the max zoom level
            if (MapZoomLevel < 20)
            {
                // The last step stops at the limit, so from 19.9 one click reaches 20.
                MapZoomLevel = Math.Min(MapZoomLevel + 0.2, 20);
            }
        }

        /// <summary>
        /// Zooms out the map
        /// </summary>
        private void ZoomOut()
        {
            // 0 is the min zoom level
            if (MapZoomLevel > 0)
            {
                // From 0.1 one click gives 0, because the last step stops at the limit.
                MapZoomLevel = Math.Max(MapZoomLevel - 0.2, 0);
            }
        }

        private void CenterMap()
        {
        }

        /// <summary>
        /// Checks the command line and the XML file for the center of map coords
        /// Sets them to default values if neither provides valid coordinates.
        /// Sets the map to the start location and creates the pushpins
        /// </summary>
        private void InitializeMap()
        {
            // These locals only receive values from the settings import; only the grid latitude
            // and longitude are used here.
            WDDHelpers helpers = new WDDHelpers();
            int schema = 0;
            double gridLat = 0.0;
            double gridLong = 0.0;
            string username = "";
            string password = "";
            bool proxySetting = false;
            int proxyPort = 0;
            string proxyAddress = "";
            int selectedMapType = 0;
            string selectedProductType = "";

            // We have inputs from the command line to keep in mind here
            // All of the settings are from the XML file
            bool xmlSuccessfulImport = helpers.ImportSettingsFromFile(ref schema, ref gridLat, ref gridLong, ref username, ref password, ref proxySetting, ref proxyPort, ref proxyAddress, ref selectedMapType, ref selectedProductType);

            // Now we do things concerning the command line
            FileFunctions fileFunctions = new FileFunctions();
            List<string> cmdLineArguments = new List<string>();
            // Only these two flags are looked for on the command line.
            List<string> flagsInCodeBase = new List<string>() { "-a", "-o" };

            // Must check the command line for a request to work the files
            bool isGridPointAndFileToCreatePresent = fileFunctions.RetrieveCommandLineVariables(Environment.GetCommandLineArgs(), flagsInCodeBase, ref cmdLineArguments);
            // Command-line coordinates take priority over the settings file, but only when exactly
            // two values were found.
            if (isGridPointAndFileToCreatePresent && cmdLineArguments.Count == 2)
            {
                // Invariant culture makes the decimal separator a dot on every machine; text that
                // is not a number is treated as invalid coordinates.
                double gridLatCmdLine;
                double gridLongCmdLine;
                bool areNumbers = double.TryParse(cmdLineArguments[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gridLatCmdLine)
                    & double.TryParse(cmdLineArguments[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out gridLongCmdLine);
                if (areNumbers && helpers.AreGridCoordinatesValid(gridLatCmdLine, gridLongCmdLine))
                {
                    CenterOfMapCoordinate = new Location(gridLatCmdLine, gridLongCmdLine);
                    CenterMapPushPinCoordinate = new Location(gridLatCmdLine, gridLongCmdLine);
                    CreateSurroundingPins(CenterMapPushPinCoordinate);
                }
                else
                {
                    // Invalid coordinates from the command line fall back to the default location
                    // and do not try the settings file.
                    Console.WriteLine("GRID COORDINATES INVALID FROM COMMANDLINE");
                    CenterOfMapCoordinate = DefaultMapLocation;
                    CenterMapPushPinCoordinate = DefaultMapLocation;
                    CreateSurroundingPins(CenterMapPushPinCoordinate);
                }
            }
            else if (xmlSuccessfulImport)
            {
                // If there is nothing on the command line to interrupt the flow, then we go with the XML file content
                // Check if thos coordinates are valid from Xml File
                if (helpers.AreGridCoordinatesValid(gridLat, gridLong))
                {
                    // A successful import does not imply usable coordinates, so they are validated
                    // before use.
                    CenterOfMapCoordinate = new Location(gridLat, gridLong);
                    CenterMapPushPinCoordinate = new Location(gridLat, gridLong);
                    CreateSurroundingPins(CenterMapPushPinCoordinate);
                }
                else
                {
                    // Invalid coordinates from the file fall back to the default location.
                    Console.WriteLine("GRID COORDINATES INVALID FROM XML");
                    CenterOfMapCoordinate = DefaultMapLocation;
                    CenterMapPushPinCoordinate = DefaultMapLocation;
                    CreateSurroundingPins(CenterMapPushPinCoordinate);
                }
            }
            else
            {
                // In the case we dont have any files to import from, and there are not command line arguments above the minimum, use a default set of coordinates
                CenterOfMapCoordinate = DefaultMapLocation;
                // The setter already builds the pins, so the explicit call after it rebuilds the
                // same collection.
                CenterMapPushPinCoordinate = DefaultMapLocation;
                CreateSurroundingPins(CenterMapPushPinCoordinate);
            }

            // Once all of the validation is done, set the rest of the variables we need on opening
            _mapModeSelected = new RoadMode();
            // The pins above were built on MERRA2, the source the data selector opens on, so the
            // source stays MERRA2 until another source is chosen.
            _mapZoomLevel = 8;
            _isRoadMapSelected = true;
            _selectedDataSource = MapDataSource.MERRA2;
            // Assigned after the pins are built, so the first query already found zero and used
            // 200 from GetMapData.
            _pushPinAmountToDisplay = 200;
        }

        private void UpdateCenterMapPinCoordinate(Location coordinate)
        {
            CenterMapPushPinCoordinate = coordinate;
        }

        /// <summary>
        /// Creates the surrounding map pin points based on the center pin
        /// </summary>
        /// <param name="centerPin">The center pin location</param>
        private void CreateSurroundingPins(Location centerPin)
        {
            // Replaces the whole collection instead of editing it, so bindings receive one
            // property change.
            PushPinInformationCollection = CreatePinInformationCollection(centerPin);
        }

        /// <summary>
        /// Dynamically builds all of the data necessary for pushpins using the grid points and the map information
        /// </summary>
        /// <param name="cp">The center pin location</param>
        /// <returns>The pushpin information collection</returns>
        private ObservableCollection<PushPinInformation> CreatePinInformationCollection(Location cp)
        {
            // The first item is always the center pin, followed by the grid points.
            ObservableCollection<PushPinInformation> pushPinInformationCollection = new ObservableCollection<PushPinInformation>();
            PushPinInformation pushPinInformation;

            // Declare a center pin location
            Location center = new Location(cp);

            // Set this variable to null so that the push pin doesn't default to an old location when changing datasource
            SelectedPinPointLocation = null;

            // This also runs during construction, before the data source field has been assigned.
            if (SelectedDataSource == default(MapDataSource))
            {
                SelectedDataSource = MapDataSource.MERRA2;
            }

            // Fill the collection with grid points
            List<GridPoint> gridPointCollection = GetMapData(SelectedDataSource, center);

            // Add the centerpoint with a strong indicator.
            // Add the first element of this collection to be the center Pin
            pushPinInformation = new PushPinInformation(center, true, false, SelectedDataSource);
            pushPinInformationCollection.Add(pushPinInformation);

            // Add all other points to our pushpin collection
            foreach (GridPoint gp in gridPointCollection)
            {
                pushPinInformation = new PushPinInformation(new Location(gp.lat, gp.lon), false, false, SelectedDataSource);
                pushPinInformationCollection.Add(pushPinInformation);
            }

            return pushPinInformationCollection;
        }

        /// <summary>
        /// Changes on the MapView side, this occurs so the pushpin can reset it's binding to false
        /// When an information message is clicked and another one is clicked
        /// </summary>
        private void ClearIsSelectedCollection()
        {
            // Iterate through all of the pushpins
            // Set the IsPushPin Selected messages to false
            // In the specific imstance of having selected another push pin this method will cause the previous pushpin to unselect
            foreach (PushPinInformation item in PushPinInformationCollection)
            {
                // Each change from true to false makes that pin send its location and a
                // hidden-message signal.
                item.IsPushPinSelected = false;
            }
        }

        /// <summary>
        /// Keeps the center pin and replaces every other pin with grid points from the new source;
        /// nothing is rebuilt while the collection is still null.
        /// </summary>
        private void ChangeDataSource(MapDataSource mds)
        {
            SelectedDataSource = mds;

            if (PushPinInformationCollection != null)
            {
                PushPinInformation pushPinInformation;

                // Grab all of the pushpins except the center one
                foreach (PushPinInformation item in PushPinInformationCollection.Where(ppi => ppi.IsInitiatingPushPin != true).ToList())
                {
                    // Remove the pushpin from the collection
                    PushPinInformationCollection.Remove(item);
                }

                // Query the map data
                List<GridPoint> gridPointCollection = GetMapData(mds, CenterMapPushPinCoordinate);

                foreach (GridPoint gp in gridPointCollection)
                {
                    pushPinInformation = new PushPinInformation(new Location(gp.lat, gp.lon), false, false, mds);
                    PushPinInformationCollection.Add(pushPinInformation);
                }
            }
        }

        /// <summary>
        /// MERRA1 is looked up under the grid name "MERRA"; every other source uses its enum name.
        /// </summary>
        private List<GridPoint> GetMapData(MapDataSource ds, Location centerLoc)
        {
            WDDHelpers helpers = new WDDHelpers();
            List<GridPoint> gridPointCollection = new List<GridPoint>();
            string grid = "";
            if (ds == MapDataSource.MERRA1)
            {
                grid = "MERRA";
            }
            else
            {
                grid = ds.ToString();
            }
            if (PushPinAmountToDisplay == 0)
            {
                // When the viewmodel is loading, it passes a zero
                PushPinAmountToDisplay = 200;
            }
            // The helper fills the list by reference with up to PushPinAmountToDisplay points
            // nearest the center.
            helpers.GetNearestGridPointsByKM(grid, centerLoc.Latitude, centerLoc.Longitude, ref gridPointCollection, PushPinAmountToDisplay);
            return gridPointCollection;
        }

        /// <summary>
        /// Stores the new amount and rebuilds the non-center pins with GetMapData.
        /// </summary>
        private void PushPinAmountSlider(int pushPinAmount)
        {
            PushPinInformation pushPinInformation;
            // The selection is captured before the pins are removed so it can be restored on the
            // matching new pin.
            Location selectedPushPin = SelectedPinPointLocation;
            PushPinAmountToDisplay = pushPinAmount;

            if (PushPinInformationCollection != null)
            {
                foreach (PushPinInformation item in PushPinInformationCollection.Where(ppi => ppi.IsInitiatingPushPin != true).ToList())
                {
                    // Remove the pushpin from the collection
                    PushPinInformationCollection.Remove(item);
                }

                // Query the map data
                List<GridPoint> gridPointCollection = GetMapData(SelectedDataSource, CenterMapPushPinCoordinate);

                foreach (GridPoint gp in gridPointCollection)
                {
                    bool isSelected = false;
                    Location gpLocation = new Location(gp.lat, gp.lon);
                    if (selectedPushPin != null)
                    {
                        // Pins are matched by exact location equality; the grid points come from
                        // the same lookup, so the same point gives the same coordinates.
                        if (gpLocation == selectedPushPin)
                        {
                            isSelected = true;
                        }
                    }
                    pushPinInformation = new PushPinInformation(gpLocation, false, isSelected, SelectedDataSource);
                    PushPinInformationCollection.Add(pushPinInformation);
                }
            }
        }

        private void UpdateSelectedProductTypeOnOpening(string selectedProductType)
        {
            // Only these three names change the source; any other string leaves the map unchanged.
            if (selectedProductType == "ERA5")
            {
                SelectedDataSource = MapDataSource.ERA5;
                ChangeDataSource(SelectedDataSource);
            }
            else if (selectedProductType == "MERRA1")
            {
                SelectedDataSource = MapDataSource.MERRA1;
                ChangeDataSource(SelectedDataSource);
            }
            else if (selectedProductType == "MERRA2")
            {
                SelectedDataSource = MapDataSource.MERRA2;
                ChangeDataSource(SelectedDataSource);
            }
        }

        private void TogglePleaseSelectPushPinMessageVisibility(bool isSelected)
        {
            // Follows the selection state sent by a pushpin.
            IsPleaseSelectGridPointTabVisible = isSelected;

            // A cleared pin has just sent its location, so it is dropped here and in the data
            // selector; nothing stays marked for the slider or ordered by the request.
            if (!isSelected)
            {
                SelectedPinPointLocation = null;
                MessengerInstance.Send<bool>(true, "MessengerClearSelectedPushPinCoordinate");
            }
        }

        private void SetSelectedPushPinLocation(Location ppl)
        {
            // Stored so that PushPinAmountSlider can restore the selection after rebuilding the
            // pins.
            SelectedPinPointLocation = ppl;
        }
    }
}
