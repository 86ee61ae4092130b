/*
 * Checks WDDHelpers by its observable results: grid point lookups around a point near 42.6, -73.7,
 * round trips of settings and orders through its file export and import methods, output file
 * names, and coordinate bounds. Each test uses the `_helpers` instance, which xUnit creates fresh
 * for every test. The settings test expects its first import to fail, so it relies on no settings
 * file existing before it runs. The class derives from ProgramState.
 */
using System;
using System.Collections.Generic;
using DataDownloader.Helpers;
using DataDownloader.Objects;
using Xunit;

namespace DataDownloader.Tests
{
    public class WDDHelpersTests : ProgramState
    {
        private readonly WDDHelpers _helpers = new WDDHelpers();

        /// <summary>
        /// Each row gives a product's grid spacing in degrees: MERRA 0.5 by 2/3, MERRA2 0.5 by
        /// 0.625, ERA5 0.25 by 0.25.
        /// </summary>
        [Theory]
        [InlineData("MERRA", 0.5, 2.0 / 3.0)]
        [InlineData("MERRA2", 0.5, 0.625)]
        [InlineData("ERA5", 0.25, 0.25)]
        public void GridPointsByKilometresLieOnTheProductsGridInsideTheBox(string product, double latRes, double lonRes)
        {
            List<GridPoint> points = new List<GridPoint>();
            _helpers.GetNearestGridPointsByKM(product, 42.6, -73.7, ref points, 200);

            // A 200 km box extends 100 km each side, converted to degrees at 110.574 km per degree
            // of latitude and 111.320·cos(lat) per degree of longitude; at 42.6° that gives about
            // 0.904° and 1.220°.
            double halfLat = 100 / 110.574;
            double halfLon = 100 / (111.320 * Math.Cos(42.6 * Math.PI / 180.0));
            Assert.NotEmpty(points);
            Assert.All(points, p =>
            {
                // A point lies on the grid when its coordinate divided by the spacing is a whole
                // number to nine places; for example, -73.75 / 0.625 = -118.
                Assert.Equal(Math.Round(p.lat / latRes), p.lat / latRes, 9);
                Assert.Equal(Math.Round(p.lon / lonRes), p.lon / lonRes, 9);
                Assert.InRange(p.lat, 42.6 - halfLat, 42.6 + halfLat);
                Assert.InRange(p.lon, -73.7 - halfLon, -73.7 + halfLon);
            });
        }

        [Fact]
        public void AnUnknownProductHasNoGridPoints()
        {
            List<GridPoint> points = new List<GridPoint>();
            // Both lookups write to the same list, so the list stays empty only if neither method
            // adds anything for an unrecognised product.
            _helpers.GetNearestGridPointsByKM("NCEP", 42.6, -73.7, ref points, 200);
            _helpers.GetNearestGridPoints("NCEP", 42.6, -73.7, ref points, 10);

            Assert.Empty(points);
        }

        [Fact]
        public void NearestGridPointsGiveTheCountAskedForUpTo600()
        {
            List<GridPoint> points = new List<GridPoint>();
            _helpers.GetNearestGridPoints("MERRA2", 42.6, -73.7, ref points, 12);
            Assert.Equal(12, points.Count);
            // 42.5 and -73.75 are the MERRA2 grid values closest to 42.6 and -73.7, since -117 ×
            // 0.625 = -73.125 is farther away.
            Assert.Contains(points, p => p.lat == 42.5 && p.lon == -73.75);

            points.Clear();
            _helpers.GetNearestGridPoints("ERA5", 42.6, -73.7, ref points, 1000);
            // A request for 1000 points comes back capped at 600.
            Assert.Equal(600, points.Count);
        }

        [Fact]
        public void SettingsAreReadBackAsWritten()
        {
            int schema = 0, port = 0, mapType = 0;
            double lat = 0, lon = 0;
            string user = "", pass = "", address = "", product = "";
            bool proxy = false;
            Assert.False(_helpers.ImportSettingsFromFile(ref schema, ref lat, ref lon, ref user, ref pass, ref proxy, ref port, ref address, ref mapType, ref product));

            Assert.True(_helpers.ExportSettingsToFile(1, -33.25, 151.125, "u", "p", true, 3128, "proxy.local", 2, "MERRA1"));
            Assert.True(_helpers.ImportSettingsFromFile(ref schema, ref lat, ref lon, ref user, ref pass, ref proxy, ref port, ref address, ref mapType, ref product));

            // Comparing boxed arrays checks every field in one assertion, and the element types
            // must match as well as the values.
            Assert.Equal(new object[] { 1, -33.25, 151.125, "u", "p", true, 3128, "proxy.local", 2, "MERRA1" },
                         new object[] { schema, lat, lon, user, pass, proxy, port, address, mapType, product });
        }

        [Fact]
        public void OrdersAreReadBackAsWritten()
        {
            List<OrderInfo> orders = new List<OrderInfo>
            {
                new OrderInfo { OrderID = 7, ItemID = 70, ProductType = "ERA5", StartTime = "01/02/2026 10:11:12", Latitude = 45.25, Longitude = -105.5, Status = 1, LargeIntegerStartTime = 134000000000000000, FileName = "" },
                new OrderInfo { OrderID = 8, ItemID = 80, ProductType = "MERRA2", StartTime = "t", Latitude = -0.5, Longitude = 0.625, Status = 0, LargeIntegerStartTime = 1, FileName = "a.txt" }
            };
            Assert.True(_helpers.ExportOrderInformationToFile(1, orders));

            // The placeholder entry makes the count check show that import replaces the list
            // rather than appending to it.
            List<OrderInfo> read = new List<OrderInfo> { new OrderInfo() };
            Assert.True(_helpers.ImportOrderInformationFromFile(ref read));

            Assert.Equal(2, read.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(new object[] { orders[i].OrderID, orders[i].ItemID, orders[i].ProductType, orders[i].StartTime, orders[i].Latitude, orders[i].Longitude, orders[i].Status, orders[i].LargeIntegerStartTime, orders[i].FileName },
                             new object[] { read[i].OrderID, read[i].ItemID, read[i].ProductType, read[i].StartTime, read[i].Latitude, read[i].Longitude, read[i].Status, read[i].LargeIntegerStartTime, read[i].FileName });
            }
        }

        [Fact]
        public void IdealFileNameNamesHemispheresAndProduct()
        {
            // A negative latitude gives S, a positive longitude gives E, values are written to
            // three decimals, and the hyphen is dropped from "MERRA-2".
            Assert.Equal("Windnavigator_MERRA2_S12.500_E45.250.txt", WDDHelpers.GetIdealFileName(-12.5, 45.25, "MERRA-2"));
            // A null product gives UNKNOWN, a latitude of zero counts as N, and -0.1 becomes
            // W0.100.
            Assert.Equal("Windnavigator_UNKNOWN_N0.000_W0.100.txt", WDDHelpers.GetIdealFileName(0, -0.1, null));
        }

        [Fact]
        public void GridCoordinatesAreValidUpToThePolesAndTheDateLine()
        {
            // The bounds ±90 and ±180 are inclusive; anything 0.001 beyond them is rejected.
            Assert.True(_helpers.AreGridCoordinatesValid(90, 180));
            Assert.True(_helpers.AreGridCoordinatesValid(-90, -180));
            Assert.False(_helpers.AreGridCoordinatesValid(90.001, 0));
            Assert.False(_helpers.AreGridCoordinatesValid(-90.001, 0));
            Assert.False(_helpers.AreGridCoordinatesValid(0, 180.001));
            Assert.False(_helpers.AreGridCoordinatesValid(0, -180.001));
        }
    }
}
