/*
 * Keeps an in-memory list of exception records and notifies the exception viewer after each
 * addition. Records come from direct AddException calls or from ExceptionManagementMessage
 * broadcasts on the default MVVM Light messenger, which the constructor subscribes to.
 * GetExceptionList exposes the live list, and ClearExceptionList empties it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DataDownloader.Helpers.ExceptionManagment.Interface;
using DataDownloader.Helpers.ExceptionManagment.Messages;
using DataDownloader.Helpers.ExceptionManagment.Model;
using DataDownloader.Common;
using GalaSoft.MvvmLight.Messaging;

namespace DataDownloader.Helpers.ExceptionManagment.Service
{
    public class ExceptionManagementService: IExceptionManagementService
    {
        private ExceptionManagementData _latestException;

        private List<ExceptionManagementData> _exceptionList;
        public ExceptionManagementService()
        {
            // The list is created before subscribing because AddException uses the field without a
            // null check.
            _exceptionList = new List<ExceptionManagementData>();
            InitializeMessages();
           
        }

        public List<ExceptionManagementData> ExceptionList
        {
            get
            {
                // Recreates the list if it is null, so readers never receive null.
                if (_exceptionList == null)
                {
                    _exceptionList = new List<ExceptionManagementData>();
                }
                return _exceptionList;
            }
        }

        private void InitializeMessages()
        {
            // Passing false lets the messenger hold this service weakly instead of keeping it
            // alive.
            Messenger.Default.Register<ExceptionManagementMessage>(this, (message) =>
            {
                _latestException = message.exceptionData;
                // Rebuilds the record from its fields, so the stored timestamp is the arrival
                // time, not the sender's TimeStamp.
                this.AddException(_latestException.ExceptionMessage, _latestException.InnerException, _latestException.Module, _latestException.Severity);
                
            }, false);
        }

        /// <summary>
        ///     create new exception management data object 
        /// </summary>
        /// <param name="exceptionMessage">message of exception</param>
        /// <param name="innerException"></param>
        /// <param name="module">e.g. class name</param>
        /// <param name="severity">how severe is the exception</param>
        public void AddException(string exceptionMessage, string innerException, string module, ExceptionSeverity severity)
        {
            ExceptionManagementData exp = new ExceptionManagementData()
            {
                TimeStamp = System.DateTime.Now,
                ExceptionMessage = exceptionMessage,
                InnerException = innerException,
                Module = module,
                Severity = severity
            };
            // There is no duplicate check, so the same data sent twice gives two records.
            _exceptionList.Add(exp);
            // publish exception to the exception viewer
            MessengerOperations.SendExceptionViewerNotification(this.ToString());
        }
        /// <summary>
        ///     returns exception list
        /// </summary>
        /// <returns>list of exceptions</returns>
        public List<ExceptionManagementData> GetExceptionList()
        {
            // Returns the live list, not a copy, so callers see later additions and can modify the
            // store.
            return ExceptionList;
        }
        /// <summary>
        ///     clears exception list
        /// </summary>
        public void ClearExceptionList()
        {
            ExceptionList.Clear();
        }
    }
}
