using Microsoft.Maps.MapControl.WPF;

namespace DataDownloader.Common
{
    /// <summary>
    ///     where merra 1,merra 2 and era5 points begin
    /// </summary>
    public static class MapSourceOriginPoints
    {
        /// <summary>
        /// A const of a class type can only be null, so all three fields always hold null.
        /// </summary>
        public const Location Merra1OriginPointLocation = null;
        public const Location Merra2OriginPointLocation = null;
        public const Location Era5 = null;
    }
}
