using System;
using DataDownloader.Models;
using GalaSoft.MvvmLight;

namespace DataDownloader.ViewModels
{
    /// <summary>
    ///     one ordered time series in the requested-data list
    /// </summary>
    public class RequestedDataItemViewModel : ViewModelBase
    {
        private DateTime _timeStarted;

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
                if (value != _timeStarted)
                {
                    _timeStarted = value;
                    RaisePropertyChanged("TimeStarted");
                }
            }
        }
    }
}
