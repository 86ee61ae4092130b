/*
 * Tests that orders saved to the orders file are loaded into the requested-data list when a
 * MainViewModel is built. They also check that an item sent with the "MessengerAddRequestedData"
 * token joins that list and causes the whole list to be written back. ReadOrders and Fields let a
 * test compare each written OrderInfo with the expected one, value by value over nine fields.
 * ProgramState guarantees that no orders file exists before each test.
 */
using System;
using System.Collections.Generic;
using DataDownloader.Common;
using DataDownloader.Helpers;
using DataDownloader.Models;
using DataDownloader.Objects;
using DataDownloader.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DataDownloader.Tests
{
    public class RequestedDataTests : ProgramState
    {
        /// <summary>
        /// Fails the test if the import reports false, so callers always get the parsed list.
        /// </summary>
        private static List<OrderInfo> ReadOrders()
        {
            List<OrderInfo> orders = new List<OrderInfo>();
            Assert.True(new WDDHelpers().ImportOrderInformationFromFile(ref orders));
            return orders;
        }

        private static object[] Fields(OrderInfo o)
        {
            return new object[] { o.OrderID, o.ItemID, o.ProductType, o.StartTime, o.Latitude, o.Longitude, o.Status, o.LargeIntegerStartTime, o.FileName };
        }

        [Fact]
        public void RestoredOrdersKeepTheirFieldsAndAreWrittenBackUnchanged()
        {
            DateTime requested = new DateTime(2026, 3, 4, 5, 6, 7);
            List<OrderInfo> saved = new List<OrderInfo>
            {
                new OrderInfo { OrderID = 5001, ItemID = 1, ProductType = "ERA5", StartTime = "03/04/2026 05:06:07", Latitude = 45.5, Longitude = -105.25, Status = (int)RequestStatus.Complete, LargeIntegerStartTime = requested.ToFileTime(), FileName = "C:\\data\\era5.txt" },
                new OrderInfo { OrderID = 5002, ItemID = 2, ProductType = "MERRA2", StartTime = "03/04/2026 05:07:00", Latitude = -12.5, Longitude = 0.625, Status = (int)RequestStatus.Processing, LargeIntegerStartTime = requested.ToFileTime(), FileName = "" }
            };
            new WDDHelpers().ExportOrderInformationToFile(1, saved);

            // Building the main view model is what reads the orders file. No other load call is
            // made.
            RequestedDataViewModel list = new MainViewModel().RequestedData;

            Assert.Equal(2, list.RequestedDataCollection.Count);
            RequestedDataItemViewModel first = list.RequestedDataCollection[0];
            // Latitude and longitude come back as strings ("45.5", "-105.25"). The requested time
            // must equal the one saved as a file time, so the FILETIME round trip is exact.
            Assert.Equal(new object[] { 5001, 1, "ERA5", "45.5", "-105.25", requested, RequestStatus.Complete, "C:\\data\\era5.txt" },
                         new object[] { first.RequestedData.Order, first.RequestedData.ItemId, first.RequestedData.Product, first.RequestedData.Latitude, first.RequestedData.Longitude, first.RequestedData.Requested, first.Status, first.FileName });
            Assert.Equal(RequestStatus.Processing, list.RequestedDataCollection[1].Status);

            // Adding an item rewrites the file with all three entries. The two restored orders
            // must come back unchanged, including the empty file name and the Processing status.
            Messenger.Default.Send(new RequestedDataItemViewModel(new RequestedData { Product = "ERA5", RequestedDateTimeFormatted = "now", Latitude = "1", Longitude = "2", Requested = requested }), "MessengerAddRequestedData");

            List<OrderInfo> written = ReadOrders();
            Assert.Equal(3, written.Count);
            Assert.Equal(Fields(saved[0]), Fields(written[0]));
            Assert.Equal(Fields(saved[1]), Fields(written[1]));
        }

        [Fact]
        public void AnItemSentOnAddIsInTheListAndInOrdersXml()
        {
            MainViewModel main = new MainViewModel();
            DateTime requested = DateTime.Now;
            RequestedDataItemViewModel item = new RequestedDataItemViewModel(new RequestedData
            {
                Order = 5003, ItemId = 3, Requested = requested, RequestedDateTimeFormatted = "now", Product = "MERRA2",
                Latitude = "42.5000", Longitude = "-73.7500", Account = new AccountModel { UserName = "u", Password = "p" }
            });

            Messenger.Default.Send(item, "MessengerAddRequestedData");

            // The list holds the very instance that was sent, not a copy.
            Assert.Same(item, Assert.Single(main.RequestedData.RequestedDataCollection));
            OrderInfo written = Assert.Single(ReadOrders());
            // In the saved record, StartTime takes the formatted text "now", and the strings
            // "42.5000" and "-73.7500" are parsed to 42.5 and -73.75. The status is Processing,
            // the file time comes from Requested, and the file name is empty. The account is not
            // among the compared fields.
            Assert.Equal(new object[] { 5003, 3, "MERRA2", "now", 42.5, -73.75, (int)RequestStatus.Processing, requested.ToFileTime(), "" }, Fields(written));
        }
    }
}
