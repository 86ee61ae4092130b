namespace DataDownloader.Helpers.ExceptionManagment.Messages
{
    /// <summary>
    ///     sends notification to exception viewer to update the view
    /// </summary>
    public class UpdateExceptionViewerMessage
    {
        /// <summary>
        ///     name of the class used to send message.
        /// </summary>
        public string Source { get; set; }
    }
}
