/*
 * Carries one exception record through the messenger so a listening service can store it.
 */
using DataDownloader.Helpers.ExceptionManagment.Model;

namespace DataDownloader.Helpers.ExceptionManagment.Messages
{
    public class ExceptionManagementMessage
    {
        public ExceptionManagementData exceptionData { get; set; }

    }
}
