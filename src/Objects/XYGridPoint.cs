namespace DataDownloader.Objects
{
    /// <summary>
    ///     a reanalysis grid point as its column (x) and row (y) on the grid
    /// </summary>
    public struct XYGridPoint
    {
        public double x;
        public double y;
    }
}
