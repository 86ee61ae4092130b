// Stand-in for the Bing Maps WPF control's Location (the control is not served by NuGet).
// A plain class with value equality, so that view models holding locations load without WPF.
namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>
    /// A point on the earth in degrees of latitude and longitude.
    /// </summary>
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Location(Location location) : this(location.Latitude, location.Longitude)
        {
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override bool Equals(object obj)
        {
            Location other = obj as Location;
            return other != null && other.Latitude == Latitude && other.Longitude == Longitude;
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public static bool operator ==(Location left, Location right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(Location left, Location right)
        {
            return !(left == right);
        }
    }
}
