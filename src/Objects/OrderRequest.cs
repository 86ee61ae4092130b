namespace DataDownloader.Objects
{
    /// <summary>
    ///     JSON order of one grid point's time series: the account and the order itself
    /// </summary>
    public class OrderRequest<TOrderObject>
    {
        public AuthObject auth { get; set; }
        public TOrderObject order { get; set; }
    }

    /// <summary>
    ///     the order: x is the longitude, y the latitude, the dataset names the product and height
    /// </summary>
    public class OrderObject<TDataSet>
    {
        public string item_type { get; set; }
        public string order_type { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public TDataSet dataset { get; set; }
    }

    public class MERRAOrder : OrderRequest<MERRAOrderObject>
    {
    }

    public class MERRAOrderObject : OrderObject<MERRADataSet>
    {
    }

    /// <summary>
    ///     MERRA-1 hourly data at the height in metres
    /// </summary>
    public class MERRADataSet
    {
        public int HourlyMERRA { get; set; }
    }

    public class MERRA2Order : OrderRequest<MERRA2OrderObject>
    {
    }

    public class MERRA2OrderObject : OrderObject<MERRA2DataSet>
    {
    }

    /// <summary>
    ///     MERRA-2 hourly data at the height in metres
    /// </summary>
    public class MERRA2DataSet
    {
        public int HourlyMERRA2 { get; set; }
    }

    public class ERA5Order : OrderRequest<ERA5OrderObject>
    {
    }

    public class ERA5OrderObject : OrderObject<ERA5DataSet>
    {
    }

    /// <summary>
    ///     ERA5 hourly data at the height in metres
    /// </summary>
    public class ERA5DataSet
    {
        public int ERA5 { get; set; }
    }
}
