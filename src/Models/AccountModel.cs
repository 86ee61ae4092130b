namespace DataDownloader.Models
{
    /// <summary>
    ///     the vendor account that orders are placed with
    /// </summary>
    public class AccountModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
