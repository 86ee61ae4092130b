using System;
using DataDownloader.Common;

namespace DataDownloader.Helpers.ExceptionManagment.Model
{
    /// <summary>
    /// Marked serializable, so renaming or retyping a property changes the serialized shape.
    /// </summary>
    [Serializable]
    public class ExceptionManagementData
    {
        /// <summary>
        ///     timestamp of when the exception occurred
        /// </summary>
        public DateTime TimeStamp { get; set; }
        /// <summary>
        ///     message of the exception
        /// </summary>
        public string ExceptionMessage { get; set; }
        /// <summary>
        ///     exception within the exception
        /// </summary>
        public string InnerException { get; set; }
        /// <summary>
        ///     class name where exception occurs
        /// </summary>
        public string Module { get; set; }
        /// <summary>
        ///     how severe is the exception
        /// </summary>
        public ExceptionSeverity Severity { get; set; }
    }
}
