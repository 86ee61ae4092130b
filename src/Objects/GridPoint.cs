namespace DataDownloader.Objects
{
    /// <summary>
    ///     a reanalysis grid point in degrees of latitude and longitude
    /// </summary>
    public struct GridPoint
    {
        public double lat;
        public double lon;
    }
}
