using System;

namespace DataDownloader.Models
{
    /// <summary>
    ///     one ordered time series: its ids on the server, when and what was ordered, and by whom
    /// </summary>
    public class RequestedData
    {
        public int Order { get; set; }
        public int ItemId { get; set; }
        public DateTime Requested { get; set; }
        public string RequestedDateTimeFormatted { get; set; }
        public string Product { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public AccountModel Account { get; set; }
    }
}
