/*
 * Wraps one ordered series for the list, with setters that notify bindings. CheckAndDownload asks
 * the API helper whether the item is ready, then builds a local path from the ordered point and
 * product, downloads, and records the path and new status. A false answer leaves the item
 * unchanged, so a later call checks again.
 */
using System;
using DataDownloader.Common;
using DataDownloader.Helpers;
using DataDownloader.Models;
using DataDownloader.Objects;
using GalaSoft.MvvmLight;

namespace DataDownloader.ViewModels
{
    /// <summary>
    ///     one ordered time series in the requested-data list: Processing until its file is
    ///     downloaded, then Complete
    /// </summary>
    public class RequestedDataItemViewModel : ViewModelBase
    {
        private DateTime _timeStarted;
        /// <summary>
        /// Starts as Processing; only a successful CheckAndDownload moves it on, and nothing here
        /// moves it back.
        /// </summary>
        private RequestStatus _status = RequestStatus.Processing;
        private string _fileName;

        public RequestedDataItemViewModel(RequestedData requestedData)
        {
            RequestedData = requestedData;
        }

        public RequestedData RequestedData { get; private set; }

        public DateTime TimeStarted
        {
            get { return _timeStarted; }
            set
            {
                // Comparing first keeps bindings from hearing a change when the same value is set
                // again.
                if (value != _timeStarted)
                {
                    _timeStarted = value;
                    RaisePropertyChanged("TimeStarted");
                }
            }
        }

        public RequestStatus Status
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    RaisePropertyChanged("Status");
                }
            }
        }

        /// <summary>
        ///     local path of the downloaded file
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (value != _fileName)
                {
                    _fileName = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        ///     asks the server once whether the item's file is ready and, when it is, downloads it
        ///     to the downloads folder and completes the item
        /// </summary>
        public void CheckAndDownload(AccountModel account, ProxySettings proxySettings)
        {
            WindNavigatorAPIHelper helper = new WindNavigatorAPIHelper();
            // Passed by ref so the status check can hand back the server's file name, which the
            // download call then asks for.
            string fileNameOnServer = "";
            if (helper.GetItemStatusFromServer(account.UserName, account.Password, RequestedData.ItemId, ref fileNameOnServer, proxySettings))
            {
                // Latitude and Longitude are held as strings, so they are parsed here with the
                // current culture; text that is not a number throws FormatException, and null
                // becomes 0.
                string localFilePath = WDDHelpers.GetDownloadsFolder() + "\\" + WDDHelpers.GetIdealFileName(
                    Convert.ToDouble(RequestedData.Latitude), Convert.ToDouble(RequestedData.Longitude), RequestedData.Product);
                helper.DownloadFileFromServer(account.UserName, account.Password, RequestedData.ItemId, fileNameOnServer, localFilePath,
                    WDDHelpers.GetFileHeader(), proxySettings);
                // Set only after the download call returns, so an exception from it leaves
                // FileName and Status as they were.
                FileName = localFilePath;
                Status = RequestStatus.Complete;
            }
        }
    }
}
