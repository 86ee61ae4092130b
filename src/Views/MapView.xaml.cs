using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DataDownloader.ViewModels;
using Microsoft.Maps.MapControl.WPF;

namespace DataDownloader.Views
{
    public partial class MapView
    {
        public MapView()
        {
            InitializeComponent();
            // Shortens the cross-fade when the map switches mode.
            BingMap.ModeCrossFadeDuration = new Duration(TimeSpan.FromMilliseconds(50));
        }

        private Location PlacedCenterPinLocation { get; set; }

        /// <summary>
        /// Double left click on a location stores it as the location to center the map at.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BingMap_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps the map from running its own double-click zoom, so
            // the view stays put while the spot is stored.
            e.Handled = true;

            var clickPoint = e.GetPosition(this);
            PlacedCenterPinLocation = BingMap.ViewportPointToLocation(clickPoint);

            // This view model is created here and dropped when the method returns, so the stored
            // coordinate is held only in that new instance.
            var mvm = new MapViewModel();
            mvm.CenterOfMapCoordinate = PlacedCenterPinLocation;
        }

        /// <summary>
        /// Center the map at the last double clicked location.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CenterMapButton_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Before any double-click there is no stored spot and the button does nothing.
            if (PlacedCenterPinLocation != null)
            {
                BingMap.Center = PlacedCenterPinLocation;
                BingMap.ZoomLevel = 8;
            }
        }

        /// <summary>
        /// Handle mouse wheel events so to zoom map about the mouse point. Implemented to slow down the map zoom.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BingMap_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            // ZoomAboutViewportPoint is not public, so it is looked up by reflection; if the
            // lookup fails the wheel does nothing, since the event is already handled.
            MethodInfo method = BingMap.GetType().GetMethod("ZoomAboutViewportPoint", BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null)
            {
                method.Invoke(BingMap, new object[] {
                    e.Delta / 400d, // delta is 120 for a wheel click; dividing by more than that slows down the zoom.
                    e.GetPosition(BingMap)
                });
            }
        }
    }
}
