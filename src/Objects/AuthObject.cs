namespace DataDownloader.Objects
{
    /// <summary>
    ///     the account sent with each JSON request
    /// </summary>
    public class AuthObject
    {
        public string user { get; set; }
        public string pass { get; set; }
    }
}
