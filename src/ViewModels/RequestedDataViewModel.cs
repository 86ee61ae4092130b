/*
 * Keeps the list of placed orders. It loads them from the saved order file when built and adds the
 * items that arrive over the messenger. Every 10 seconds it has each Processing item check its
 * order on the server and download the file. It saves the list again after an item is added or
 * completes. Account and proxy arrive by messenger from the data selector and are handed to each
 * check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DataDownloader.Common;
using DataDownloader.Helpers;
using DataDownloader.Helpers.ExceptionManagment.Messages;
using DataDownloader.Helpers.ExceptionManagment.Model;
using DataDownloader.Models;
using DataDownloader.Objects;
using GalaSoft.MvvmLight;

namespace DataDownloader.ViewModels
{
    /// <summary>
    ///     the orders placed so far: kept in orders.xml, checked every 10 seconds until each file is
    ///     downloaded
    /// </summary>
    public class RequestedDataViewModel : ViewModelBase
    {
        private readonly DispatcherTimer _timer;

        /// <summary>
        ///     the latest account and proxy from the data selector, for items that carry no account
        /// </summary>
        private AccountModel _account;
        private ProxySettings _proxySettings = new ProxySettings();
        /// <summary>
        /// Set while a check pass runs. The timer keeps ticking while a pass awaits its downloads,
        /// so without this flag a second pass could check the same items at the same time.
        /// </summary>
        private bool _isChecking;

        public RequestedDataViewModel()
        {
            RequestedDataCollection = new ObservableCollection<RequestedDataItemViewModel>();
            // ImportOrders adds straight to the collection, not through AddRequestedData, so
            // loading the saved orders does not write the file back.
            ImportOrders();

            MessengerInstance.Register<RequestedDataItemViewModel>(this, "MessengerAddRequestedData", item => AddRequestedData(item));
            MessengerInstance.Register<AccountModel>(this, "MessengerSendAccountObject", account => _account = account);
            MessengerInstance.Register<ProxySettings>(this, "MessengerSendProxyObject", proxySettings => _proxySettings = proxySettings);

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
            // Tick runs on the UI thread, and the async handler returns at its first await, so
            // further ticks can come while a pass is still running.
            _timer.Tick += async (sender, e) => await CheckOrders();
            // The first check comes ten seconds after construction, not at once.
            _timer.Start();
        }

        public ObservableCollection<RequestedDataItemViewModel> RequestedDataCollection { get; private set; }

        private void AddRequestedData(RequestedDataItemViewModel item)
        {
            RequestedDataCollection.Add(item);
            // Each new order is saved at once, so it survives a restart even before its first
            // check.
            ExportOrders();
        }

        /// <summary>
        ///     checks each Processing item away from the UI thread, then tells the data selector
        ///     whether any is still Processing
        /// </summary>
        private async Task CheckOrders()
        {
            if (_isChecking)
            {
                return;
            }
            _isChecking = true;

            bool isAnyCompleted = false;
            // ToList takes a snapshot. While a pass awaits, an order sent over the messenger can
            // be added to the collection, and enumerating the live collection at that point would
            // throw.
            foreach (RequestedDataItemViewModel item in RequestedDataCollection.Where(i => i.Status == RequestStatus.Processing).ToList())
            {
                // The item's own account is used first, then the latest one from the data
                // selector. With neither, the item stays Processing and is tried again on the next
                // tick.
                AccountModel account = item.RequestedData.Account ?? _account;
                if (account == null)
                {
                    continue;
                }
                try
                {
                    // The check and download run on a pool thread so the window stays responsive.
                    // The loop then resumes on the UI thread, so the collection and the flag are
                    // only touched there.
                    await Task.Run(() => item.CheckAndDownload(account, _proxySettings));
                }
                catch (Exception e)
                {
                    // A failing item is reported to the exception viewer, and the pass goes on
                    // with the next item.
                    MessengerInstance.Send(new ExceptionManagementMessage
                    {
                        exceptionData = new ExceptionManagementData { ExceptionMessage = e.Message, InnerException = e.ToString(), Module = GetType().Name, Severity = ExceptionSeverity.Medium }
                    });
                }
                // Only Processing items are checked, so Complete here means the item finished
                // during this pass.
                isAnyCompleted |= item.Status == RequestStatus.Complete;
            }
            if (isAnyCompleted)
            {
                ExportOrders();
            }

            // Sent after every pass, even when nothing was checked, so the data selector learns
            // when the last order finishes.
            MessengerInstance.Send<bool>(RequestedDataCollection.Any(i => i.Status == RequestStatus.Processing), "MessengerAreOrdersBeingProcessed");
            _isChecking = false;
        }

        private void ImportOrders()
        {
            List<OrderInfo> orders = new List<OrderInfo>();
            new WDDHelpers().ImportOrderInformationFromFile(ref orders);
            foreach (OrderInfo order in orders)
            {
                // Requested is kept as a Windows file time. FromFileTime gives local time, and
                // ToFileTime in ExportOrders converts it back.
                RequestedData requestedData = new RequestedData
                {
                    Order = order.OrderID,
                    ItemId = order.ItemID,
                    Product = order.ProductType,
                    RequestedDateTimeFormatted = order.StartTime,
                    Latitude = order.Latitude.ToString(),
                    Longitude = order.Longitude.ToString(),
                    Requested = DateTime.FromFileTime(order.LargeIntegerStartTime)
                };
                RequestedDataCollection.Add(new RequestedDataItemViewModel(requestedData)
                {
                    TimeStarted = requestedData.Requested,
                    Status = (RequestStatus)order.Status,
                    FileName = order.FileName
                });
            }
        }

        private void ExportOrders()
        {
            List<OrderInfo> orders = RequestedDataCollection.Select(item => new OrderInfo
            {
                OrderID = item.RequestedData.Order,
                ItemID = item.RequestedData.ItemId,
                ProductType = item.RequestedData.Product,
                StartTime = item.RequestedData.RequestedDateTimeFormatted,
                Latitude = Convert.ToDouble(item.RequestedData.Latitude),
                Longitude = Convert.ToDouble(item.RequestedData.Longitude),
                Status = (int)item.Status,
                LargeIntegerStartTime = item.RequestedData.Requested.ToFileTime(),
                FileName = item.FileName
            }).ToList();
            new WDDHelpers().ExportOrderInformationToFile(1, orders);
        }
    }
}
