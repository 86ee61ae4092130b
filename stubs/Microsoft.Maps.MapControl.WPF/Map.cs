// Stand-in for the Bing Maps WPF control (not served by NuGet). A renderer is not rebuilt: this
// map draws no tiles. It layers its children, holds centre, zoom and mode, and converts a point of
// the viewport to a location with the Web Mercator projection, so that the views built on it run.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>
    /// The map control: its children are layered over the (undrawn) map.
    /// </summary>
    public class Map : ItemsControl
    {
        private const double TileSize = 256;

        static Map()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(Map),
                new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }

        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(Location), typeof(Map),
                new FrameworkPropertyMetadata(new Location(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register("ZoomLevel", typeof(double), typeof(Map),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(MapMode), typeof(Map), new PropertyMetadata(new RoadMode()));

        public Location Center
        {
            get { return (Location)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public MapMode Mode
        {
            get { return (MapMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// How long the map fades between two modes.
        /// </summary>
        public Duration ModeCrossFadeDuration { get; set; }

        /// <summary>
        /// The location under a point of the control, from the centre and the zoom level.
        /// </summary>
        public Location ViewportPointToLocation(Point viewportPoint)
        {
            double worldSize = TileSize * Math.Pow(2, ZoomLevel);
            double centerLatitude = Center.Latitude * Math.PI / 180;
            double centerX = (Center.Longitude + 180) / 360 * worldSize;
            double centerY = (0.5 - Math.Log((1 + Math.Sin(centerLatitude)) / (1 - Math.Sin(centerLatitude))) / (4 * Math.PI)) * worldSize;

            double x = centerX + viewportPoint.X - ActualWidth / 2;
            double y = centerY + viewportPoint.Y - ActualHeight / 2;

            double longitude = x / worldSize * 360 - 180;
            double latitude = 90 - 360 * Math.Atan(Math.Exp((y / worldSize - 0.5) * 2 * Math.PI)) / Math.PI;
            return new Location(latitude, longitude);
        }

        /// <summary>
        /// Changes the zoom level by the given step; the view uses it to zoom at the mouse.
        /// </summary>
        internal void ZoomAboutViewportPoint(double zoomLevelIncrement, Point zoomTargetInViewport)
        {
            ZoomLevel += zoomLevelIncrement;
        }
    }

    /// <summary>
    /// Shows a collection of items on the map.
    /// </summary>
    public class MapItemsControl : ItemsControl
    {
    }

    /// <summary>
    /// A pin at a location on the map.
    /// </summary>
    public class Pushpin : ContentControl
    {
        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(Location), typeof(Pushpin), new PropertyMetadata(null));

        public Location Location
        {
            get { return (Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }
    }
}
