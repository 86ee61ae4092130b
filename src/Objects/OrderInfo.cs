namespace DataDownloader.Objects
{
    /// <summary>
    ///     one order as it is kept in orders.xml
    /// </summary>
    public class OrderInfo
    {
        public int OrderID { get; set; }
        public int ItemID { get; set; }
        public string ProductType { get; set; }
        public string StartTime { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        ///     the order's RequestStatus as a number
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        ///     the time the order was placed, as a Windows file time
        /// </summary>
        public long LargeIntegerStartTime { get; set; }
        /// <summary>
        ///     local path of the downloaded file, empty until it is downloaded
        /// </summary>
        public string FileName { get; set; }
    }
}
