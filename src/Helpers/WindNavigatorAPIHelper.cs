using DataDownloader.Constants;
using DataDownloader.Objects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;


namespace DataDownloader.Helpers
{
    /// <summary>
    /// Talks to the order server. Every request is a JSON POST through ConnectionHelper, responses
    /// are classified by substring search before deserializing, and failures are shown in message
    /// boxes.
    /// </summary>
    class WindNavigatorAPIHelper
    {
        /// <summary>
        /// Static, so setting WindnavigatorServerURL changes the address for every instance. Null
        /// or empty means the built-in default.
        /// </summary>
        private static string windnavigatorServerURL;

        public string GetWindnavigatorServerUrl()
        {
            return WindnavigatorServerURL;
        }

        public static string WindnavigatorServerURL
        {
            get
            {
                // If the WindnavigatorServerURL is not set, default to using the production server
                if (string.IsNullOrEmpty(windnavigatorServerURL))
                {
                    string serverUrl = "https://api.vendor.example";
                    string path = "/api_v1";
                    return serverUrl + path;
                }
                else
                {
                    return windnavigatorServerURL;
                }
            }
            set
            {
                windnavigatorServerURL = value;
            }
        }

        public string GetAppName()
        {
            return "Windographer";
        }

        public string GetDataContentType()
        {
            return "application/json";
        }

        public string GetProtocolMethod()
        {
            return "POST";
        }

        public bool CheckConnectionToWindNavigatorServer(ProxySettings ps)
        {
            ConnectionHelper ch = new ConnectionHelper();
            return ch.CheckForConnectionToServer(GetWindnavigatorServerUrl(), ps, GetDataContentType(), GetProtocolMethod(), GetAppName());
        }

        public bool DoesOrderListHaveDuplicates(string productType, double lat, double lon, List<OrderInfo> orderList)
        {
            foreach (OrderInfo order in orderList)
            {
                // Doubles compare exactly. Coordinates loaded from the orders file round-trip
                // through G17 and equal the stored values, but a difference in the last digit
                // counts as another order. Product types compare case-sensitively.
                if (order.Latitude.Equals(lat))
                {
                    if(order.Longitude.Equals(lon))
                    {
                        if (order.ProductType.Equals(productType))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        public string FormatJSONOrderRequest(string productType, double lat, double lon, string username, string password)
        {
            string request = "";

            AuthObject authObject = new AuthObject();
            authObject.pass = password;
            authObject.user = username;

            // x carries the longitude and y the latitude in every branch. An unknown product type
            // gives an empty request, which RequestDataByLatLonFromServer still sends.
            switch (productType)
            {
                // order single 1 path of single data
                case "MERRA":
                    MERRAOrder merraOrder = new MERRAOrder();
                    MERRAOrderObject merraOrderObject = new MERRAOrderObject();
                    MERRADataSet merraData = new MERRADataSet();

                    merraOrderObject.item_type = "vmm-reanalysis-single";
                    merraOrderObject.order_type = "order";
                    merraOrderObject.x = lon;
                    merraOrderObject.y = lat;

                    merraData.HourlyMERRA = 50;

                    merraOrder.auth = authObject;
                    merraOrder.order = merraOrderObject;
                    merraOrder.order.dataset = merraData;

                    request = Newtonsoft.Json.JsonConvert.SerializeObject(merraOrder);

                    break;

                case "MERRA2":
                    MERRA2Order merra2Order = new MERRA2Order();
                    MERRA2OrderObject merra2OrderObject = new MERRA2OrderObject();
                    MERRA2DataSet merra2Data = new MERRA2DataSet();

                    merra2OrderObject.item_type = "vmm-reanalysis-single";
                    merra2OrderObject.order_type = "order";
                    merra2OrderObject.x = lon;
                    merra2OrderObject.y = lat;

                    merra2Data.HourlyMERRA2 = 50;

                    merra2Order.auth = authObject;
                    merra2Order.order = merra2OrderObject;
                    merra2Order.order.dataset = merra2Data;

                    request = Newtonsoft.Json.JsonConvert.SerializeObject(merra2Order);
                    break;

                case "ERA5":
                    ERA5Order era5Order = new ERA5Order();
                    ERA5OrderObject era5OrderObject = new ERA5OrderObject();
                    ERA5DataSet era5Data = new ERA5DataSet();

                    era5OrderObject.item_type = "vmm-reanalysis-single";
                    era5OrderObject.order_type = "order";
                    era5OrderObject.x = lon;
                    era5OrderObject.y = lat;

                    era5Data.ERA5 = 100;

                    era5Order.auth = authObject;
                    era5Order.order = era5OrderObject;
                    era5Order.order.dataset = era5Data;

                    request = Newtonsoft.Json.JsonConvert.SerializeObject(era5Order);
                    break;

                default:
                    request = "";
                    break;
            }
            return request;
        }


        /// <summary>
        /// Verifies the username and password are accepted by Windnavigator without placing an order for data
        /// </summary>
        /// <param name="username">Windnavigator username</param>
        /// <param name="password">Windnavigator password</param>
        /// <param name="proxySettings">User's proxy settings for the application</param>
        /// <param name="productName">Product Name: Windographer or Windographer Lite</param>
        /// <returns>True if user is verified in Windnavigator; otherwise false</returns>
        public bool VerifyUsernameAndPasswordOnServer(string username, string password, ProxySettings proxySettings, string productName, bool showPopUps)
        {
            // Empty credentials are rejected without contacting the server.
            if (username.Length == 0 || password.Length == 0)
            {
                if(showPopUps)
                {
                    MessageBox.Show("The username and password you entered is not valid. Please check your Account Settings and try again.\n\nIf you have not already done so, please register for a free Windnavigator account.", productName + " " + VersionInformation.VERSION);
                }
                return false;
            }
           
            // Create the JSON request message
            string orderRequestMessage = "{\"auth\":{\"user\":" + JsonConvert.ToString(username) + ",\"pass\":" + JsonConvert.ToString(password) + "},\"fetch\":{}}";

            // Holds the reponse sent from Windnavigator
            string response = "";

            // Send the message
            try
            {
                // SendJSONMessageToServer returns true whenever the request call returns. Problems
                // show up either as an exception, caught below and reported as false with no
                // message box, or in the response text.
                if (!SendJSONMessageToServer(orderRequestMessage, ref response, proxySettings))
                {
                    System.Console.WriteLine(response);
                    return false;
                }
            }
            catch(Exception ex)
            {
                return false;
            }

            // If there is a status coming back, return whether it is -4 (unrecognized account) or 1 (authentication did pass). 
            if (response.IndexOf("response_status") >= 0)
            {
                if (JsonConvert.DeserializeObject<RequestResponse>(response).response_status.status == -4)
                {
                    if (showPopUps && MessageBox.Show("No Windnavigator account matches the username and password you have entered. Please click Account Settings to correct your settings, and sign up for a free Windnavigator account if you have not already done so. \n\nWould you like to visit the Windnavigator website to sign up for a free account?", productName + " " + VersionInformation.VERSION, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start("https://dashboards.vendor.example/register");
                    }

                    return false;
                }
                else
                {
                    return true;
                }
            }

            // An answer with no response_status at all, such as an empty or non-JSON one, is
            // reported as a connection problem.
            if(showPopUps)
            {
                MessageBox.Show("Windographer Data Downloader cannot connect to the Windnavigator server.\n\nIf you are behind a firewall, on a corporate network with a proxy, or using a VPN connection that could be blocking communication please try connecting using a network without such limitations.\n\nPlease contact support@vendor.example if the problem persists.", productName + " " + VersionInformation.VERSION);
            }
            
            return false;
        }

        public bool RequestDataByLatLonFromServer(string productType, double lat, double lon, string username, string password, ref int orderID, ref int itemID, ProxySettings proxySettings)
        {
            // Default to unknown
            string response = "";

            //Format MERRA, MERRA2 and ERA orderRequestMessages accordingly 
            var orderRequestMessage = FormatJSONOrderRequest(productType, lat, lon, username, password);

            // Send the JSON request
            if (!SendJSONMessageToServer(orderRequestMessage, ref response, proxySettings))
            {
                return false;
            }

            // If its an order from the cart, respond w/ the order id
            if (response.IndexOf("cart_list") >= 0)
            {
                JSONOrderResponse r = JsonConvert.DeserializeObject<JSONOrderResponse>(response);

                // Statuses 0 and above count as success. IDs come from the first cart entry by
                // parsing their text form; one that does not parse becomes -1 while the call still
                // returns true. An empty cart_list gives false with no message.
                if (r.response_status.status > -1)
                {
                    // If the response returns something then we have a winner
                    if (r.cart_list.Count > 0)
                    {
                        // If this fails then we just set it to -1
                        if (!int.TryParse(r.cart_list[0].order_id.ToString(), out orderID))
                        {
                            orderID = -1;
                        }

                        // If this fails then we just set it to -1
                        if (!int.TryParse(r.cart_list[0].item_id.ToString(), out itemID))
                        {
                            itemID = -1;
                        }

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // A negative status shows the server's message and returns false.
                    MessageBox.Show(r.response_status.message, "Windographer Data Downloader");
                }
                return false;
            }

            // When we do the ID request sometimes a failure outputs this
            else if (response.IndexOf("response_status") >= 0)  // Something went wrong
            {
                // Tell us the problem and return
                RequestResponse r = JsonConvert.DeserializeObject<RequestResponse>(response);

                // Test for bad username/password combo
                if (response.IndexOf("Incorrect user\\/pass") >= 0)
                {
                    if (MessageBox.Show("No Windnavigator account matches the username and/or password you have entered. Please click Account Settings to correct your settings, and sign up for a free Windnavigator account if you have not already done so. \n\nWould you like to visit the Windnavigator website to sign up for a free account?", "Windographer Data Downloader " + VersionInformation.VERSION, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start("https://dashboards.vendor.example/register");
                    }
                }
                else
                {
                    MessageBox.Show(r.response_status.message, "Windographer Data Downloader");
                }

                return false;
            }

            // Something went wrong or there was a proxy if we didn't land in the above to return loops
            MessageBox.Show("Windographer Data Downloader cannot connect to the Windnavigator server.\n\nIf you are behind a firewall, on a corporate network with a proxy, or using a VPN connection that could be blocking communication please try connecting using a network without such limitations.\n\nPlease contact support@vendor.example if the problem persists.", "Windographer Data Downloader");
            return false;
        }

        
        /// <summary>
        /// Downloads the MERRA-2/NCEP2 file from the Windnavigator server. 
        /// </summary>
        public bool DownloadFileFromServer(string username, string password, int itemID, string fileNameOnServer, string localFilePath, string fileHeader, ProxySettings proxySettings)
        {
            //Check if the directory exists and create it if it does not
            if (localFilePath.Length > 0)
            {
                // Directory.CreateDirectory will no-op if the directory exists. 
                // An exception is thrown if path is a zero-length string.
                Directory.CreateDirectory(Path.GetDirectoryName(localFilePath));
            }

            //Format JSON Request 
            var requestObject = new DownloadRequest() { auth = { user = username, pass = password }, fetch = { item_id = itemID, type = "cart-data", item_element = fileNameOnServer } };

            //Serialize the request and put in a string 
            var orderRequestMessage = Newtonsoft.Json.JsonConvert.SerializeObject(requestObject);

            // Instantiate a ConnectionHelper object in order to carry out the download
            ConnectionHelper ch = new ConnectionHelper();
            // The nested initializers above assign into the auth and fetch objects DownloadRequest
            // already holds rather than creating them, so its constructor must create both. True
            // here means only that DownloadFileToFolder returned without throwing.
            ch.DownloadFileToFolder(GetWindnavigatorServerUrl(), proxySettings, GetDataContentType(), GetProtocolMethod(), orderRequestMessage, GetAppName(), localFilePath, fileNameOnServer, fileHeader);

            return true;
        }

        /// <summary>
        /// Sends an order to Windnavigator
        /// </summary>
        /// <param name="message">JSON message describing the order</param>
        /// <param name="response">The server response</param>
        /// <param name="proxySettings">User's proxy settings in the DataDownloader application</param>
        public bool SendJSONMessageToServer(string message, ref string response, ProxySettings proxySettings)
        {
            // Make sure there is no stale message
            response = "";

            // Instantiate the connection helper
            ConnectionHelper ch = new ConnectionHelper();
            // If this call throws, response stays empty rather than holding an older answer. The
            // method returns true whenever the call returns, and callers judge the outcome from
            // the text.
            response = ch.MakeHttpWebRequest(GetWindnavigatorServerUrl(), proxySettings, GetDataContentType(), GetProtocolMethod(), message, GetAppName());

            return true;
        }
        
        /// <summary>
        /// Gets the item status from the server by sending an item number.  The
        /// username and password are checked for as well to make sure the response
        /// is valid. 
        /// </summary>
        /// <param name="ps">User's proxy settings in the DataDownloader application</param>
        public bool GetItemStatusFromServer(string username, string password, int itemID, ref string fileNameOnServer, ProxySettings ps)
        {
            // Create the request string
            CartDataListRequest r = new CartDataListRequest();

            // auth and fetch are used directly, so CartDataListRequest has to create them in its
            // constructor.
            r.auth.pass = password;
            r.auth.user = username;
            r.fetch.item_id = itemID;
            r.fetch.type = "cart-data-list";

            // Make the JSON request
            var orderRequestMessage = Newtonsoft.Json.JsonConvert.SerializeObject(r);
            string response = "";

            // Send the JSON request
            if (!SendJSONMessageToServer(orderRequestMessage, ref response, ps))
            {
                return false;
            }

            // Just assume something is coming back
            fileNameOnServer = "";

            // Only the first file name is used. An empty list returns false with fileNameOnServer
            // left empty.
            if (response.IndexOf("cart_data_list") >= 0)
            {
                JSONCartDataListResponse dataListResponse = JsonConvert.DeserializeObject<JSONCartDataListResponse>(response);

                if (dataListResponse.cart_data_list.Count > 0)
                {
                    // Use the first one only for now - there should only be one anyway
                    fileNameOnServer = dataListResponse.cart_data_list[0];
                }
                else
                {
                    return false;
                }

                return true;
            }
            else  // Something went wrong
            {
                // A response containing BADPROXY returns false without a message box.
                if (response.IndexOf("BADPROXY") >= 0)
                {
                    return false;
                }

                // Assume a proper way to check for errors is to look for the response header and status
                if (response.IndexOf("response_status") >= 0)
                {
                    // Tell us the problem and return
                    RequestResponse r2 = JsonConvert.DeserializeObject<RequestResponse>(response);

                    // At this time -6 is the code for item is not processed
                    if (r2.response_status.status != -6)
                    {
                        // Test for bad username/password combo
                        if (r2.response_status.message.IndexOf("Incorrect user/pass") >= 0)
                        {
                            // The message here is deserialized, so the slash appears unescaped,
                            // unlike the raw-text search in RequestDataByLatLonFromServer.
                            if (MessageBox.Show("No Windnavigator account matches the username and/or password you have entered. Please click Account Settings to correct your settings, and sign up for a free Windnavigator account if you have not already done so. \n\nWould you like to visit the Windnavigator website to sign up for a free account?", "Windographer Data Downloader " + VersionInformation.VERSION, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                Process.Start("https://dashboards.vendor.example/register");
                            }
                        }
                        else
                        {
                            MessageBox.Show(r2.response_status.message, "Windographer Data Downloader");
                        }
                    }
                    // Status -6 and every other error end here with false; only -6 skips the
                    // message box.
                    return false;
                }
            }
            
            // got to this point, something is wrong or there was a proxy issue meaning no json was returned
            MessageBox.Show("Windographer Data Downloader cannot connect to the Windnavigator server.\n\nIf you are behind a firewall, on a corporate network with a proxy, or using a VPN connection that could be blocking communication please try connecting using a network without such limitations.\n\nPlease contact support@vendor.example if the problem persists.", "Windographer Data Downloader");
            return false;
        }

        /// <summary>
        /// Sends a command to the grid info API 
        /// Returns the lat/lon of the nearest ERA5, MERRA or MERRA2 grid point given the lat/lon from the format tool. 
        /// This ensures we send the server grid-x and grid-y when we download the data/mer/order it
        /// </summary>
        /// <returns>Returns true if the return is valid & sends the lat/lon values on a success, otherwise false</returns>
        public bool GetNearestGridLocationAndLatLongFromServer(string productType, double lat, double lon, ref double gridX, ref double gridY, ref double nearestLat, ref double nearestLon, ProxySettings proxySettings)
        {
            // setup request and response messages 
            string message = "{\"fetch\":{\"type\":\"grid-info\",\"grid-name\":\"" + productType + "\",\"query\":\"nearest\",\"lat\":" + lat.ToString("G17", CultureInfo.InvariantCulture) + ",\"long\":" + lon.ToString("G17", CultureInfo.InvariantCulture) + "}}";
            // The request is built by hand. lat and lon use G17 with the invariant culture, so the
            // decimal point is always "." as JSON needs. Longitude goes out under the key "long"
            // while the answer uses "lon", and no credentials are sent.
            string response = "";

            // Check if we can send a message and whether there is an issue with a proxy 
            if (!SendJSONMessageToServer(message, ref response, proxySettings))
            {
                MessageBox.Show("Windographer Data Downloader cannot connect to the Windnavigator server.\n\nIf you are behind a firewall, on a corporate network with a proxy, or using a VPN connection that could be blocking communication please try connecting using a network without such limitations.\n\nPlease contact support@vendor.example if the problem persists.", "Windographer Data Downloader");
                return false;
            }

            // check whether grid-info is returned, if not something went wrong server side 
            if (response.IndexOf("grid-info") >= 0)
            {
                var responseObject = JsonConvert.DeserializeObject<JToken>(response);

                // if valid is true, send back the nearest grid location values 
                if (bool.Parse(responseObject["is-valid"].ToString()))
                {
                    nearestLat = double.Parse(responseObject["lat"].ToString());
                    nearestLon = double.Parse(responseObject["lon"].ToString());
                    gridX = double.Parse(responseObject["grid-x"].ToString());
                    gridY = double.Parse(responseObject["grid-y"].ToString());
                    return true;
                }
                // if valid is false, display the error message
                else
                {
                    MessageBox.Show(responseObject["message"].ToString(), "Windographer Data Downloader");
                    return false;
                }
            }
            else
            {
                // No answer, or one that is not the server's JSON (a proxy's error page, say), has no
                // message of its own, so it is reported as a failed connection
                JObject errorObject = null;
                try
                {
                    errorObject = JObject.Parse(response);
                }
                catch (JsonReaderException)
                {
                }
                MessageBox.Show(errorObject?["message"]?.ToString() ?? "Windographer Data Downloader cannot connect to the Windnavigator server.\n\nIf you are behind a firewall, on a corporate network with a proxy, or using a VPN connection that could be blocking communication please try connecting using a network without such limitations.\n\nPlease contact support@vendor.example if the problem persists.", "Windographer Data Downloader");
                return false;
            }
        }
    }
}
