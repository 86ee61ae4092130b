namespace DataDownloader.Objects
{
    /// <summary>
    ///     the user's proxy: used only when ProxySetting is true
    /// </summary>
    public class ProxySettings
    {
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public bool ProxySetting { get; set; }
    }
}
