namespace DataDownloader.Objects
{
    /// <summary>
    ///     asks for the list of an item's files; auth and fetch are filled in place
    /// </summary>
    public class CartDataListRequest
    {
        public AuthObject auth { get; } = new AuthObject();
        public CartDataListFetch fetch { get; } = new CartDataListFetch();
    }

    public class CartDataListFetch
    {
        public int item_id { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    ///     asks for one file (item_element) of an item; auth and fetch are filled in place
    /// </summary>
    public class DownloadRequest
    {
        public AuthObject auth { get; } = new AuthObject();
        public DownloadFetch fetch { get; } = new DownloadFetch();
    }

    public class DownloadFetch : CartDataListFetch
    {
        public string item_element { get; set; }
    }
}
