/*
 * Defines a store of exception records: adding one from its message, inner exception, module and
 * severity, reading the whole list, and emptying it.
 */
using DataDownloader.Helpers.ExceptionManagment.Model;
using System.Collections.Generic;
using DataDownloader.Common;


namespace DataDownloader.Helpers.ExceptionManagment.Interface
{
    public interface IExceptionManagementService
    {
        void AddException(string exceptionMessage, string innerException, string module, ExceptionSeverity severity);

        List<ExceptionManagementData> GetExceptionList();
        void ClearExceptionList();
    }
}
