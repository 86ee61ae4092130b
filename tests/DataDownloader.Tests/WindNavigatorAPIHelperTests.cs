/*
 * Checks that WindNavigatorAPIHelper builds a JSON order carrying credentials, point and a
 * per-product dataset, returns an empty string for an unknown product, and flags an order as a
 * duplicate only when product and coordinates all match.
 */
using System.Collections.Generic;
using DataDownloader.Helpers;
using DataDownloader.Objects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DataDownloader.Tests
{
    public class WindNavigatorAPIHelperTests
    {
        private readonly WindNavigatorAPIHelper _helper = new WindNavigatorAPIHelper();

        [Theory]
        [InlineData("MERRA", "HourlyMERRA", 50)]
        [InlineData("MERRA2", "HourlyMERRA2", 50)]
        [InlineData("ERA5", "ERA5", 100)]
        public void AnOrderNamesAccountPointAndDataset(string product, string dataset, int height)
        {
            // Parsing into a JObject checks the structure regardless of formatting or key order.
            JObject request = JObject.Parse(_helper.FormatJSONOrderRequest(product, 45.5, -105.25, "u", "p"));

            Assert.Equal("u", (string)request["auth"]["user"]);
            Assert.Equal("p", (string)request["auth"]["pass"]);
            Assert.Equal("vmm-reanalysis-single", (string)request["order"]["item_type"]);
            Assert.Equal("order", (string)request["order"]["order_type"]);
            // The order puts longitude in x and latitude in y.
            Assert.Equal(-105.25, (double)request["order"]["x"]);
            Assert.Equal(45.5, (double)request["order"]["y"]);
            // The dataset key and its value differ by product: 50 for both MERRA keys, 100 for
            // ERA5.
            Assert.Equal(height, (int)request["order"]["dataset"][dataset]);
        }

        [Fact]
        public void AnUnknownProductGivesNoOrder()
        {
            Assert.Equal("", _helper.FormatJSONOrderRequest("NCEP", 45.5, -105.25, "u", "p"));
        }

        [Fact]
        public void AnOrderIsADuplicateOnlyForTheSamePointAndProduct()
        {
            List<OrderInfo> orders = new List<OrderInfo> { new OrderInfo { ProductType = "ERA5", Latitude = 45.5, Longitude = -105.25 } };

            Assert.True(_helper.DoesOrderListHaveDuplicates("ERA5", 45.5, -105.25, orders));
            Assert.False(_helper.DoesOrderListHaveDuplicates("MERRA2", 45.5, -105.25, orders));
            // A change in longitude alone is enough to make an order distinct.
            Assert.False(_helper.DoesOrderListHaveDuplicates("ERA5", 45.5, -105.5, orders));
        }
    }
}
