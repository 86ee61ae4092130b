/*
 * Drives WindNavigatorAPIHelper and ConnectionHelper against the order server from OrderServer.
 * That server listens on a free loopback port, knows one account and makes items ready one second
 * after they are ordered. The helper's server URL is a static value: the constructor points it at
 * this server and Dispose puts the earlier value back. This is why the assembly-wide setting that
 * turns off parallel tests matters here too. Send, PlaceOrder and ItemStatus wrap the JSON round
 * trip, so each test only checks statuses and contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DataDownloader.Constants;
using DataDownloader.Helpers;
using DataDownloader.Objects;
using Newtonsoft.Json;
using OrderServer;
using Xunit;

namespace DataDownloader.Tests
{
    /// <summary>
    ///     The helper's server calls against the stand-in order server, started on a free loopback port.
    /// </summary>
    public class ServerCallTests : IDisposable
    {
        private const string User = "tester@downloader.example";
        private const string Pass = "YOUR_PASSWORD";

        /// <summary>
        /// This is captured at field initialisation, which runs before the constructor replaces the
        /// URL.
        /// </summary>
        private readonly string _previousUrl = WindNavigatorAPIHelper.WindnavigatorServerURL;
        private readonly Server _server;
        private readonly WindNavigatorAPIHelper _helper = new WindNavigatorAPIHelper();
        private readonly ProxySettings _noProxy = new ProxySettings();

        public ServerCallTests()
        {
            // A delay of one second means ItemStatus answers -6 until one second after the order.
            _server = new Server(FreePort(), new Dictionary<string, string> { { User, Pass } }, 1);
            _server.Start();
            WindNavigatorAPIHelper.WindnavigatorServerURL = _server.Url;
        }

        public void Dispose()
        {
            _server.Dispose();
            WindNavigatorAPIHelper.WindnavigatorServerURL = _previousUrl;
        }

        /// <summary>
        ///     a loopback port that nothing listens on
        /// </summary>
        private static int FreePort()
        {
            // Port 0 makes the system choose an unused port. The listener is stopped at once, so
            // the port is free again when it is returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private T Send<T>(string message)
        {
            string response = "";
            // This asserts only that the exchange succeeded. The status inside the response is
            // left to the caller to check.
            Assert.True(_helper.SendJSONMessageToServer(message, ref response, _noProxy));
            return JsonConvert.DeserializeObject<T>(response);
        }

        private CartItem PlaceOrder()
        {
            // This orders ERA5 at 45.51, -105.26. The server snaps to its 0.25 degree grid: 45.51
            // / 0.25 = 182.04 rounds to 182, giving 45.5, and -105.26 / 0.25 = -421.04 rounds to
            // -421, giving -105.25.
            JSONOrderResponse order = Send<JSONOrderResponse>(_helper.FormatJSONOrderRequest("ERA5", 45.51, -105.26, User, Pass));
            Assert.Equal(1, order.response_status.status);
            return order.cart_list[0];
        }

        private JSONCartDataListResponse ItemStatus(int itemId)
        {
            CartDataListRequest request = new CartDataListRequest();
            request.auth.user = User;
            request.auth.pass = Pass;
            request.fetch.item_id = itemId;
            request.fetch.type = "cart-data-list";
            return Send<JSONCartDataListResponse>(JsonConvert.SerializeObject(request));
        }

        [Fact]
        public void TheConnectionCheckIsTrueOnlyWhereTheServerAnswers()
        {
            Assert.True(_helper.CheckConnectionToWindNavigatorServer(_noProxy));

            // A fresh free port has nothing listening, so the check must report false.
            WindNavigatorAPIHelper.WindnavigatorServerURL = "http://127.0.0.1:" + FreePort() + "/api_v1";
            Assert.False(_helper.CheckConnectionToWindNavigatorServer(_noProxy));
        }

        [Fact]
        public void TheTesterAccountIsAcceptedAndAWrongPasswordIsNot()
        {
            Assert.Equal(1, Send<RequestResponse>(ConnectionTester.JSON_MESSAGE_GOOD_PASSWORD).response_status.status);
            Assert.Equal(-4, Send<RequestResponse>(ConnectionTester.JSON_MESSAGE_BAD_PASSWORD).response_status.status);
        }

        [Fact]
        public void AnOrderGetsIdsAndItsFileIsListedOnceReady()
        {
            CartItem item = PlaceOrder();
            Assert.True(item.order_id > 0);
            Assert.True(item.item_id > 0);

            // Sleeping 1100 ms puts the second query past the one-second delay.
            Assert.Equal(-6, ItemStatus(item.item_id).response_status.status);
            Thread.Sleep(1100);
            JSONCartDataListResponse ready = ItemStatus(item.item_id);
            Assert.Equal(1, ready.response_status.status);
            // The listed file name carries the snapped point with three decimals.
            Assert.Contains("45.500_-105.250", Assert.Single(ready.cart_data_list));
        }

        [Fact]
        public void TheDownloadedFileHasTheHeaderThenTheServersRowsForThePoint()
        {
            CartItem item = PlaceOrder();
            Thread.Sleep(1100);
            string fileName = ItemStatus(item.item_id).cart_data_list[0];
            // The folder is never created here, so the download must create it. Directory.Delete
            // in the finally block depends on that, and it also removes the folder when an
            // assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string localFile = Path.Combine(folder, "data.txt");
            try
            {
                Assert.True(_helper.DownloadFileFromServer(User, Pass, item.item_id, fileName, localFile, WDDHelpers.GetFileHeader(), _noProxy));

                string[] lines = File.ReadAllLines(localFile);
                Assert.Equal(WDDHelpers.GetFileHeader(), lines[0]);
                Assert.Contains("45.500, -105.250", lines[1]);
                Assert.Contains("100 m", lines[1]);
                Assert.True(lines.Length > 100);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OnlyAProxyThatAnswersIsValidAndAClosedOneIsReportedAsBadProxy()
        {
            ConnectionHelper connection = new ConnectionHelper();
            ProxySettings closedProxy = new ProxySettings { ProxyAddress = "127.0.0.1", ProxyPort = FreePort(), ProxySetting = true };
            // Requests to the loopback address skip any proxy, so the server is named by a host
            // that only the proxy could reach.
            string url = "http://order-server.invalid/api_v1";

            Assert.False(connection.IsProxySettingsValid(url, closedProxy));
            // The order server itself stands in for a proxy on its own port, so getting any answer
            // through it is what makes the settings valid.
            ProxySettings answeringProxy = new ProxySettings { ProxyAddress = "127.0.0.1", ProxyPort = new Uri(_server.Url).Port, ProxySetting = true };
            Assert.True(connection.IsProxySettingsValid(url, answeringProxy));
            // A proxy that cannot be reached is reported as the string "BADPROXY" rather than as
            // an exception.
            Assert.Equal("BADPROXY", connection.MakeHttpWebRequest(url, closedProxy, "application/json", "POST", ConnectionTester.JSON_MESSAGE_GOOD_PASSWORD, "test"));
        }
    }
}
