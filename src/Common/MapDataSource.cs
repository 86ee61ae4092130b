namespace DataDownloader.Common
{
    /// <summary>
    ///     map data source that is being displayed, or NONE for none
    /// </summary>
    public enum MapDataSource
    {
        /// <summary>
        /// NONE is the default value, 0, meaning no source is shown.
        /// </summary>
        NONE,
        MERRA1,
        MERRA2,
        ERA5

    }
}
