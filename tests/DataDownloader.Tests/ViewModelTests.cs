/*
 * Tests of the map and data-selector view models, each built through a fresh MainViewModel with no
 * settings file. Covered are grid pins for the chosen dataset, coordinates typed into the
 * selector, switching datasets, selecting pins and the pin-count slider. Also covered are map
 * modes and zoom limits, and settings saved on closing and restored at the next start. Pin 0 of
 * the collection is always the centre pin at the chosen point, and the remaining pins are grid
 * points, which AssertGrid checks against a dataset's spacing.
 */
using System;
using System.Linq;
using DataDownloader.Common;
using DataDownloader.Helpers;
using DataDownloader.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Xunit;

namespace DataDownloader.Tests
{
    public class ViewModelTests : ProgramState
    {
        /// <summary>
        /// This is true when the value is a whole number of grid steps. For example, 42.5 / 0.5 =
        /// 85 is on the grid, but 42.6468 / 0.5 = 85.2936 is not. The 1e-9 tolerance absorbs
        /// floating-point error in values such as -73.75 / 0.625 = -118.
        /// </summary>
        private static bool IsOnGrid(double value, double resolution)
        {
            double steps = value / resolution;
            return Math.Abs(steps - Math.Round(steps)) < 1e-9;
        }

        private static void AssertGrid(MapViewModel map, double latRes, double lonRes)
        {
            // Skip(1) leaves out the centre pin, which sits on the typed point rather than on the
            // grid.
            var gridPins = map.PushPinInformationCollection.Skip(1).ToList();
            Assert.NotEmpty(gridPins);
            Assert.All(gridPins, pin =>
            {
                Assert.True(IsOnGrid(pin.PushPinLocation.Latitude, latRes), "latitude " + pin.PushPinLocation.Latitude);
                Assert.True(IsOnGrid(pin.PushPinLocation.Longitude, lonRes), "longitude " + pin.PushPinLocation.Longitude);
            });
        }

        [Fact]
        public void StartShowsTheCentrePinAndMerra2PinsAroundTheDefaultCentre()
        {
            MainViewModel main = new MainViewModel();

            PushPinInformation centre = main.Map.PushPinInformationCollection[0];
            Assert.True(centre.IsInitiatingPushPin);
            // With no settings file the map opens on 42.6468, -73.7553 and MERRA2, whose grid is
            // 0.5 degrees by 0.625 degrees.
            Assert.Equal(new Location(42.6468, -73.7553), centre.PushPinLocation);
            Assert.Equal(new Location(42.6468, -73.7553), main.Map.CenterOfMapCoordinate);
            AssertGrid(main.Map, 0.5, 0.625);
            Assert.Equal("42.6468", main.DataSelector.LatitudeCoordinate);
            Assert.Equal("-73.7553", main.DataSelector.LongitudeCoordinate);
        }

        [Fact]
        public void CoordinatesEnteredInTheDataSelectorMoveTheMap()
        {
            MainViewModel main = new MainViewModel();

            // Hemisphere letters are accepted: W turns the longitude negative, and the fields then
            // show plain signed numbers.
            main.DataSelector.SetLatitudeCoordinate("45.5N");
            main.DataSelector.SetLongitudeCoordinate("105.2W");

            Location typed = new Location(45.5, -105.2);
            Assert.Equal(typed, main.Map.CenterOfMapCoordinate);
            Assert.Equal(typed, main.Map.PushPinInformationCollection[0].PushPinLocation);
            Assert.Equal("45.5", main.DataSelector.LatitudeCoordinate);
            Assert.Equal("-105.2", main.DataSelector.LongitudeCoordinate);
        }

        [Fact]
        public void ChoosingEra5RebuildsThePinsOnItsGrid()
        {
            MainViewModel main = new MainViewModel();

            // Both check boxes are set before the command runs, because the command reads them to
            // choose the source.
            main.DataSelector.IsMerra2Checked = false;
            main.DataSelector.IsEra5Checked = true;
            main.DataSelector.SetDataSourceCommand.Execute(null);

            Assert.Equal(MapDataSource.ERA5, main.Map.SelectedDataSource);
            AssertGrid(main.Map, 0.25, 0.25);
            // Every point on a 0.5 degree grid also lies on a 0.25 degree grid, so AssertGrid
            // alone would pass with the old MERRA2 pins. A pin off the 0.5 grid shows the pins
            // were rebuilt.
            Assert.Contains(main.Map.PushPinInformationCollection, pin => !IsOnGrid(pin.PushPinLocation.Latitude, 0.5));
        }

        [Fact]
        public void OpeningAPinSelectsItAndOpeningAnotherClearsTheFirst()
        {
            MainViewModel main = new MainViewModel();
            PushPinInformation first = main.Map.PushPinInformationCollection[1];
            PushPinInformation second = main.Map.PushPinInformationCollection[2];

            first.OpenPushPinInformationViewCommand.Execute(null);
            // The selected coordinates are shown with four decimals.
            Assert.Equal(first.PushPinLocation.Latitude.ToString("0.0000"), main.DataSelector.SelectedLatitudeCoordinate);
            Assert.Equal(first.PushPinLocation.Longitude.ToString("0.0000"), main.DataSelector.SelectedLongitudeCoordinate);
            Assert.True(main.Map.IsPleaseSelectGridPointTabVisible);

            second.OpenPushPinInformationViewCommand.Execute(null);
            // Only one pin stays selected: opening the second clears the first.
            Assert.False(first.IsPushPinSelected);
            Assert.True(second.IsPushPinSelected);
            Assert.Equal(second.PushPinLocation, main.Map.SelectedPinPointLocation);
            Assert.Equal(second.PushPinLocation.Longitude.ToString("0.0000"), main.DataSelector.SelectedLongitudeCoordinate);
        }

        [Fact]
        public void TheSliderChangesTheNumberOfPinsAndKeepsTheMerra2Grid()
        {
            MainViewModel main = new MainViewModel();
            int before = main.Map.PushPinInformationCollection.Count;

            main.DataSelector.PushPinSliderValue = 100;

            // A slider value of 100 gives fewer pins than the default, yet at least two, the
            // centre pin and one grid pin.
            Assert.InRange(main.Map.PushPinInformationCollection.Count, 2, before - 1);
            AssertGrid(main.Map, 0.5, 0.625);
        }

        [Fact]
        public void MapTypeAndZoomCommands()
        {
            MapViewModel map = new MainViewModel().Map;

            // Satellite selected gives aerial mode without labels. Neither road nor satellite
            // selected gives aerial with labels, and road gives RoadMode.
            map.IsRoadMapSelected = false;
            map.IsSatelliteSelected = true;
            map.UpdateMapTypeCommand.Execute(null);
            Assert.False(((AerialMode)map.MapModeSelected).Labels);
            map.IsSatelliteSelected = false;
            map.UpdateMapTypeCommand.Execute(null);
            Assert.True(((AerialMode)map.MapModeSelected).Labels);
            map.IsRoadMapSelected = true;
            map.UpdateMapTypeCommand.Execute(null);
            Assert.IsType<RoadMode>(map.MapModeSelected);

            map.ZoomInMapCommand.Execute(null);
            // Each zoom step is 0.2 from the default of 8.0, so the values are compared to 9
            // decimals to allow for rounding.
            Assert.Equal(8.2, map.MapZoomLevel, 9);
            map.ZoomOutMapCommand.Execute(null);
            Assert.Equal(8.0, map.MapZoomLevel, 9);
            map.MapZoomLevel = 20;
            // Zoom stops at 20 going in and at 0 going out.
            map.ZoomInMapCommand.Execute(null);
            Assert.Equal(20, map.MapZoomLevel);
            map.MapZoomLevel = 0;
            map.ZoomOutMapCommand.Execute(null);
            Assert.Equal(0, map.MapZoomLevel);
        }

        [Fact]
        public void ASavedEra5OpensMapAndSelectorOnEra5()
        {
            // The arguments 10 and 20 become the saved map centre, and the final "ERA5" becomes
            // the saved data source.
            new WDDHelpers().ExportSettingsToFile(1, 10, 20, "", "", false, 0, "", 1, "ERA5");

            MainViewModel main = new MainViewModel();

            Assert.True(main.DataSelector.IsEra5Checked);
            Assert.Equal(MapDataSource.ERA5, main.DataSelector.SelectedDataSourceEnum);
            Assert.Equal(MapDataSource.ERA5, main.Map.SelectedDataSource);
            Assert.Equal(new Location(10, 20), main.Map.CenterOfMapCoordinate);
            AssertGrid(main.Map, 0.25, 0.25);
        }

        [Fact]
        public void ClosingSavesTheCentreAndAccountAndTheNextStartRestoresThem()
        {
            MainViewModel main = new MainViewModel();
            main.DataSelector.SetLatitudeCoordinate("45.5N");
            main.DataSelector.SetLongitudeCoordinate("105.2W");
            main.DataSelector.AccountName = "user@example.com";
            main.DataSelector.EnteredPassword = "secret";

            main.Closing();

            string saved = System.IO.File.ReadAllText(SettingsFile);
            // The account name and password must not appear as typed in the settings file, yet the
            // next start must restore them.
            Assert.DoesNotContain("user@example.com", saved);
            Assert.DoesNotContain("secret", saved);

            // Resetting the messenger keeps the first view model from hearing the messages of the
            // second.
            Messenger.Reset();
            MainViewModel next = new MainViewModel();
            Assert.Equal(new Location(45.5, -105.2), next.Map.CenterOfMapCoordinate);
            Assert.Equal("45.5", next.DataSelector.LatitudeCoordinate);
            Assert.Equal("user@example.com", next.DataSelector.AccountName);
            Assert.Equal("secret", next.DataSelector.EnteredPassword);
        }

        [Fact]
        public void ClosingWithoutMovingTheMapSavesItsCentre()
        {
            new MainViewModel().Closing();

            Messenger.Reset();
            // Closing without moving the map still saves the default centre, so that centre is the
            // one restored.
            Assert.Equal(new Location(42.6468, -73.7553), new MainViewModel().Map.CenterOfMapCoordinate);
        }
    }
}
