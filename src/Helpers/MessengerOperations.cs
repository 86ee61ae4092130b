using DataDownloader.Helpers.ExceptionManagment.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace DataDownloader.Helpers
{
    /// <summary>
    ///     messages sent on the default messenger
    /// </summary>
    public static class MessengerOperations
    {
        /// <summary>
        ///     tells the exception viewer that the list of error reports changed
        /// </summary>
        /// <param name="source">name of the sender</param>
        public static void SendExceptionViewerNotification(string source)
        {
            Messenger.Default.Send(new UpdateExceptionViewerMessage() { Source = source });
        }
    }
}
