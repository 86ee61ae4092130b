namespace DataDownloader.Common
{
    /// <summary>
    ///     indicates if a download request is completed or is in process
    /// </summary>
    public enum RequestStatus
    {
        /// <summary>
        /// Complete also marks the state in which a new download may be requested.
        /// </summary>
        Complete,  //downlaod is complete or request a download
        Processing //downlaod is being processed
    }
}
