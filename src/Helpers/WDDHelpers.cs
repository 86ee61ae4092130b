using DataDownloader.Constants;
using DataDownloader.Objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace DataDownloader.Helpers
{
    /// <summary>
    /// Builds the data paths (folder parts joined with backslashes, Windows style), computes
    /// reanalysis grid points from the per-product resolutions below, and reads and writes the
    /// orders and settings XML files.
    /// </summary>
    class WDDHelpers
    {
        /// <summary>
        /// Grid spacing in degrees per product type; index n on an axis lies at n times its
        /// resolution. A product type without a pair here makes the grid methods return nothing.
        /// </summary>
        private double merraLatResolution = 0.5; // North South
        private double merraLonResolution = 0.6666666666666666; // East West (2/3)
        private double merra2LatResolution = 0.5; // North South
        private double merra2LonResolution = 0.625; // East West (5/8)
        private double era5LatResolution = 0.25; // 0.25 North South
        private double era5LonResolution = 0.25; // 0.25 East West

        public static string GetCommonApplicationDataFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + GetApplicationDataSubFolder();
        }

        public static string GetApplicationDataSubFolder()
        {
            return "Windographer";
        }

        public static string GetSettingsFileNameXML()
        {
            return "settings.xml";
        }

        public static string GetOrdersFileNameXML()
        {
            return "orders.xml";
        }

        public static string GetSettingsFolder()
        {
            // Both XML files live here: common application data, then the sub-folder, then the
            // application folder, then Settings.
            return GetCommonApplicationDataFolder() + "\\" + GetApplicationFolder() + "\\" + "Settings";
        }


        public static string GetDownloadsFolder()
        {
            return GetCommonApplicationDataFolder() + "\\" + GetApplicationFolder() + "\\" + "Downloads"; 
        }

        public static string GetApplicationFolder()
        {
            return "DataDownloader";
        }

        /// <summary>
        /// Uses a hemisphere letter instead of a sign and three decimals. Lat -12.3456 and lon 45.1
        /// give "S12.346" and "E45.100", and zero counts as north or east. The number format
        /// follows the current culture.
        /// </summary>
        public static string GetIdealFileName(double lat, double lon, string productType)
        {
            string latStr = lat < 0 ? ("S" + Math.Abs(lat).ToString("0.000")) : ("N" + Math.Abs(lat).ToString("0.000"));
            string lonStr = lon < 0 ? ("W" + Math.Abs(lon).ToString("0.000")) : ("E" + Math.Abs(lon).ToString("0.000"));

            string productTypeForFileName = "UNKNOWN";

            if (productType != null)
            {
                // Anything but ASCII letters and digits is removed, so "MERRA-2" becomes "MERRA2".
                // A null product type becomes "UNKNOWN".
                productTypeForFileName = Regex.Replace(productType, "[^a-zA-Z0-9]", "");
            }

            return "Windnavigator_" + productTypeForFileName + "_" + latStr + "_" + lonStr + ".txt";
        }

        public static string GetFileHeader()
        {
            return "Reanalysis data requested by Windographer Data Downloader " + VersionInformation.VERSION;
        }

        /// <summary>
        /// Sets the points to the reanalysis grid boxes that clip the box cropped at xxx kilometers around the given lat/lon point
        /// </summary>
        public void GetNearestGridPointsByKM(string productType, double lat, double lon, ref List<GridPoint> points, int kilometers)
        {
            // The number of kilometres in a lat and lon value (varies per lat/lon)
            double kmInALat = 110.574;
            // A degree of longitude shrinks with cos(lat). At lat 60 it is 111.320 × 0.5 = 55.66
            // km, so kilometers = 100 spans about 1.80 degrees of longitude but only 100 / 110.574
            // ≈ 0.90 degrees of latitude.
            double kmInALon = 111.320 * Math.Cos(lat * Math.PI / 180.0);

            // The distance in kilometers for the square perimeter of the grid boxes averaged
            double vertical = kilometers / kmInALat;
            double horizontal = kilometers / kmInALon;

            // The boundary lat/lon
            double latRes = -1;
            double lonRes = -1;

            // Product types match case-sensitively. Any other value, null included, leaves both
            // resolutions at -1.
            switch (productType)
            {
                case "MERRA":
                    latRes = merraLatResolution;
                    lonRes = merraLonResolution;
                    break;
                case "MERRA2":
                    latRes = merra2LatResolution;
                    lonRes = merra2LonResolution;
                    break;
                case "ERA5":
                    latRes = era5LatResolution;
                    lonRes = era5LonResolution;
                    break;
            }

            if((latRes <= 0) || (lonRes <= 0))
            {
                // points is left as passed in, not cleared, when the product type is unknown.
                return; //product type was not found 
            }

            // The box is centred on the point, so each edge sits half of horizontal or vertical
            // away from it.
            double westMostLon = lon - (horizontal / 2.0);
            double eastMostLon = lon + (horizontal / 2.0);
            double southMostLat = lat - (vertical / 2.0);
            double northMostLat = lat + (vertical / 2.0);

            // Lat/lon oddities -180 is -180 but 360 is 0 

            // Bounding Box Clipping the Circle 
            int westMostX = (int)Math.Floor((westMostLon / lonRes) + 1); //always round up 
            // westMostX is floor(w / res) + 1, the first index strictly east of the west edge.
            // eastMostX is the last index at or west of the east edge, and south/north work the
            // same way. With lonRes 0.625 and edges at -1.0 and 1.0 degrees, -1.6 gives -1 and 1.6
            // gives 1, so the columns are -1, 0 and 1 (-0.625, 0, 0.625). A box narrower than one
            // grid step can give west > east, and then no points are added.
            int eastMostX = (int)Math.Floor((eastMostLon / lonRes)); //always round down + 1
            int southMostY = (int)Math.Floor((southMostLat / latRes) + 1); //always round up 
            int northMostY = (int)Math.Floor((northMostLat / latRes)); //always round down  + 1

            // Ensure the points are cleared
            if (points.Count > 0)
            {
                points.Clear();
            }

            // Indices are not wrapped, so a box reaching past 180 east or west yields longitudes
            // outside -180..180. Conversion can only fail on the product type, which is already
            // checked, so every column × row pair is added.
            for (int x = westMostX; x <= eastMostX; x++)
            {
                for(int y = southMostY; y <= northMostY; y++)
                {
                    GridPoint p = new GridPoint();
                    if(ConvertXYToLatLon(productType, x, y, ref p))
                    {
                        points.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Collects grid points in square rings around the grid cell that contains lat/lon, nearest
        /// rings first. The first ring is the four corners of that cell, taken clockwise from its
        /// top-left corner and ending at its bottom-left one. Each later ring is the perimeter of a
        /// square two steps wider, so the running totals are 4, 16, 36, 64 points. points is not
        /// cleared here, so entries already in it count toward gridPointCount. An unknown product
        /// type leaves the list unchanged.
        /// </summary>
        public void GetNearestGridPoints(string productType, double lat, double lon, ref List<GridPoint> points, int gridPointCount)
        {
            // Set the max value
            int maxGridPointCount = 600;

            if (gridPointCount > maxGridPointCount)
            {
                gridPointCount = maxGridPointCount;
            }

            // How many points to add as the spiral grows
            int step = 2;

            // How many points to add this revolution
            int neededCount= 2;

            // Get the nearest grid point
            XYGridPoint xy = new XYGridPoint();

            // Get the bottom left x,y
            if (GetNearestBottomLeftXYGridPoint(productType, lat, lon, ref xy))
            {
                // Each full ring walks up, right, down and left by neededCount - 1 steps and so
                // ends on the corner it started from. Only the early returns leave a ring
                // unfinished. That happens whenever the cap falls between ring totals, as 600 does
                // (576 after twelve rings, 676 after thirteen).
                while (points.Count < gridPointCount)
                {
                    // Store the start position of the x,y values so we can grow from start
                    XYGridPoint startXY = xy;

                    // Add all points up (clockwise)
                    for(int i = 1; i < neededCount; i++)
                    {
                        // When we have enough gridpoints, stop
                        if (points.Count >= gridPointCount) return;

                        // Go up a square
                        startXY.y = (startXY.y + 1);

                        // Add the grid box func
                        GridPoint tmpGridPoint = new GridPoint();
                        // A point at longitude 360 or above is skipped without being counted, so
                        // the spiral keeps growing until enough points below that longitude are
                        // found.
                        if(ConvertXYToLatLon(productType, startXY.x, startXY.y, ref tmpGridPoint) && tmpGridPoint.lon < 360)
                        {
                            points.Add(tmpGridPoint);
                        }
                    }
                    
                    // Add all points to the right (clockwise)
                    for (int i = 1; i < neededCount; i++)
                    {
                        // When we have enough gridpoints, stop
                        if (points.Count >= gridPointCount) return;

                        // Go to the right a square
                        startXY.x = (startXY.x + 1);

                        // Add the grid box func
                        GridPoint tmpGridPoint = new GridPoint();
                        if (ConvertXYToLatLon(productType, startXY.x, startXY.y, ref tmpGridPoint) && tmpGridPoint.lon < 360)
                        {
                            points.Add(tmpGridPoint);
                        }
                    }

                    // Add all points down (clockwise)
                    for (int i = 1; i < neededCount; i++)
                    {
                        // When we have enough gridpoints, stop
                        if (points.Count >= gridPointCount) return;

                        // Go down a square
                        startXY.y = (startXY.y - 1);

                        // Add the grid box func
                        GridPoint tmpGridPoint = new GridPoint();
                        if (ConvertXYToLatLon(productType, startXY.x, startXY.y, ref tmpGridPoint) && tmpGridPoint.lon < 360)
                        {
                            points.Add(tmpGridPoint);
                        }
                    }

                    // Add all points to the left (clockwise)
                    for (int i = 1; i < neededCount; i++)
                    {
                        // When we have enough gridpoints, stop
                        if (points.Count >= gridPointCount) return;

                        // Go to the left a square
                        startXY.x = (startXY.x - 1);

                        // Add the grid box func
                        GridPoint tmpGridPoint = new GridPoint();
                        if (ConvertXYToLatLon(productType, startXY.x, startXY.y, ref tmpGridPoint) && tmpGridPoint.lon < 360)
                        {
                            points.Add(tmpGridPoint);
                        }
                    }

                    // Get the new starting bottom left point
                    xy.x = (xy.x - 1);
                    // Moving the start one step diagonally down-left makes the next ring enclose
                    // the previous one. From a start corner (x0, y0), the second ring runs from
                    // (x0 - 1, y0 - 1) up to (x0 - 1, y0 + 2) and on round through (x0 + 2, y0 +
                    // 2) and (x0 + 2, y0 - 1), with sides three steps long instead of one.
                    xy.y = (xy.y - 1);

                    // Increment needed
                    neededCount = (neededCount + step); 
                }                
            }
        }

        /// <summary>
        /// Gets the grid xy point of the bottom left of the grid containing the given lat and lon
        /// </summary>
        private bool GetNearestBottomLeftXYGridPoint(string productType, double lat, double lon, ref XYGridPoint xyGridPoint)
        {
            // The boundary lat/lon
            double latRes = -1;
            double lonRes = -1;

            switch (productType)
            {
                case "MERRA":
                    latRes = merraLatResolution;
                    lonRes = merraLonResolution;
                    break;
                case "MERRA2":
                    latRes = merra2LatResolution;
                    lonRes = merra2LonResolution;
                    break;
                case "ERA5":
                    latRes = era5LatResolution;
                    lonRes = era5LonResolution;
                    break;
            }

            if ((latRes <= 0) || (lonRes <= 0))
            {
                return false; //product type was not found 
            }

            // Math.Floor rounds toward negative infinity, so for negative coordinates it still
            // picks the index to the south and west. ERA5 example: lat 10.3 gives y = floor(41.2)
            // = 41 (10.25), and lon -3.1 gives x = floor(-12.4) = -13 (-3.25).
            xyGridPoint.x = Math.Floor(lon / lonRes);
            xyGridPoint.y = Math.Floor(lat / latRes);
            return true;
        }

        /// <summary>
        /// Converts the x/y to a lat/lon (grid point)
        /// </summary>
        private bool ConvertXYToLatLon(string productType, double x, double y, ref GridPoint latlonGridPoint)
        {
            // The boundary lat/lon
            double latRes = -1;
            double lonRes = -1;

            switch (productType)
            {
                case "MERRA":
                    latRes = merraLatResolution;
                    lonRes = merraLonResolution;
                    break;
                case "MERRA2":
                    latRes = merra2LatResolution;
                    lonRes = merra2LonResolution;
                    break;
                case "ERA5":
                    latRes = era5LatResolution;
                    lonRes = era5LonResolution;
                    break;
            }
            if ((latRes <= 0) || (lonRes <= 0))
            {
                return false; //product type was not found 
            }

            // Index 0 is the equator and the prime meridian. No range check or wrapping is done,
            // so any index maps to a coordinate.
            latlonGridPoint.lat = y * latRes;
            latlonGridPoint.lon = x * lonRes;
            return true;
        }
        
        /// <summary>
        /// Exports the order information to the orders XML file.  Creates the file if 
        /// it doesn't exist and creates the folder directory if it doesn't exist.
        /// </summary>
        /// <returns>True if successful; otherwise false</returns>
        public bool ExportOrderInformationToFile(int schema, List<OrderInfo> orders)
        {
            try
            {
                // Create the store if it doesn't exist
                Directory.CreateDirectory(GetSettingsFolder());

                // Delete the file if it exists, this way everything gets recreated exactly the same all the time
                if (File.Exists(GetSettingsFolder() + "\\" + GetOrdersFileNameXML()))
                {
                    File.Delete(GetSettingsFolder() + "\\" + GetOrdersFileNameXML());
                }

                // Create the XML file
                using (XmlWriter writer = XmlWriter.Create(GetSettingsFolder() + "\\" + GetOrdersFileNameXML()))
                {
                    // ImportOrderInformationFromFile reads these elements by exactly these names
                    // and in exactly this order, so a change here must be matched there.
                    // item_count tells it how many order_n elements follow, numbered from 1.
                    writer.WriteStartDocument();
                    writer.WriteStartElement("orders");
                    writer.WriteElementString("schema", schema.ToString());
                    writer.WriteElementString("item_count", orders.Count.ToString());

                    int i = 1;

                    foreach (OrderInfo o in orders)
                    {
                        writer.WriteStartElement("order_" + i.ToString());
                        i++;

                        writer.WriteElementString("orderid", o.OrderID.ToString());
                        writer.WriteElementString("itemid", o.ItemID.ToString());
                        writer.WriteElementString("product_type", o.ProductType);
                        writer.WriteElementString("start_time", o.StartTime);
                        // Always use the invariant culture when serializing double to string
                        writer.WriteElementString("latitude", o.Latitude.ToString("G17", CultureInfo.InvariantCulture));
                        writer.WriteElementString("longitude", o.Longitude.ToString("G17", CultureInfo.InvariantCulture));
                        writer.WriteElementString("processed", o.Status.ToString());
                        writer.WriteElementString("li_start_time", o.LargeIntegerStartTime.ToString());

                        // Export file name
                        writer.WriteElementString("file_name", o.FileName);

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, folder creation included, is logged to the console and reported as
                // false.
                Console.WriteLine("*** WARNING: EXPORT ORDERS *** - " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Exports the settings to the settings XML file.  Creates the file if 
        /// it doesn't exist and creates the folder directory if it doesn't exist.
        /// </summary>
        /// <returns>True if successful; otherwise false</returns>
        public bool ExportSettingsToFile(int schema, double lat, double lon, string username, string password, bool proxySetting,
                                                int proxyPort, string proxyAddress, int selectedMapType, string selectedProductType)
        {
            try
            {
                // Create the store if it doesn't exist
                Directory.CreateDirectory(GetSettingsFolder());

                // Create the XML file
                using (XmlWriter writer = XmlWriter.Create(GetSettingsFolder() + "\\" + GetSettingsFileNameXML()))
                {
                    // ImportSettingsFromFile expects these elements in this order. user, pass and
                    // proxy_address are the only ones it accepts as empty elements.
                    writer.WriteStartDocument();
                    writer.WriteStartElement("settings");

                    // Version number
                    writer.WriteElementString("schema", schema.ToString());

                    // Latitude
                    // Always use the invariant culture when serializing double to string
                    writer.WriteElementString("latitude", lat.ToString("G17", CultureInfo.InvariantCulture));

                    // Longitude
                    // Always use the invariant culture when serializing double to string
                    writer.WriteElementString("longitude", lon.ToString("G17", CultureInfo.InvariantCulture));

                    // Optional
                    writer.WriteElementString("user", username);
                    writer.WriteElementString("pass", password);
                    writer.WriteElementString("proxy_setting", proxySetting.ToString());
                    writer.WriteElementString("proxy_port", proxyPort.ToString());
                    writer.WriteElementString("proxy_address", proxyAddress);

                    // Selected Map Type
                    writer.WriteElementString("map_type", selectedMapType.ToString());

                    // Product type
                    writer.WriteElementString("data_source", selectedProductType);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("*** WARNING: EXPORT SETTINGS *** - " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Imports the orders from the xml file.  Assumes the file is already in place.
        /// </summary>
        /// <returns>True if successful; otherwise false</returns>
        public bool ImportOrderInformationFromFile(ref List<OrderInfo> orders)
        {
            // Create the store if it doesn't exist
            Directory.CreateDirectory(GetSettingsFolder());

            // Clear the order list
            if (orders.Count > 0)
            {
                orders.Clear();
            }

            // Folder creation above sits outside this try, so a failure there reaches the caller
            // instead of returning false. Orders are added as they are parsed, so on an error the
            // list keeps those read so far and false is returned.
            try
            {
                // Read the XML file
                if (File.Exists(GetSettingsFolder() + "\\" + GetOrdersFileNameXML()))
                {
                    using (XmlReader reader = XmlReader.Create(GetSettingsFolder() + "\\" + GetOrdersFileNameXML()))
                    {
                        // Moves onto the first node. ReadStartElement then skips the declaration
                        // and throws unless the root is "orders".
                        reader.Read();

                        // The first node is "orders"
                        reader.ReadStartElement("orders");

                        // Schema
                        reader.ReadStartElement("schema");

                        // Ignore the schema number for now - can used in the future for updates etc.
                        reader.ReadString();

                        // Every ReadStartElement/ReadEndElement checks names in the order the
                        // export writes them. A missing, renamed or reordered element throws, and
                        // the import returns false.
                        reader.ReadEndElement();

                        // Item Count
                        reader.ReadStartElement("item_count");

                        int iValue = -1;
                        if (!int.TryParse(reader.ReadString(), out iValue))
                        {
                            // An unparsable count becomes -1, so no order elements are read.
                            iValue = -1;
                        }

                        // The item count            
                        int itemCount = iValue;

                        reader.ReadEndElement();

                        // Count up the items
                        for (int i = 0; i < itemCount; i++)
                        {
                            // Unparsable numbers fall back to -1 field by field instead of failing
                            // the whole order.
                            OrderInfo order = new OrderInfo();

                            // The order text i.e. "order_1, order_2, etc" 
                            string tagName = "order_" + (i + 1).ToString();

                            // The order element
                            reader.ReadStartElement(tagName);

                            // OrderID
                            reader.ReadStartElement("orderid");

                            // Try to get the integer out, if we can't get it then we just set it to -1
                            if (!int.TryParse(reader.ReadString(), out iValue))
                            {
                                iValue = -1;
                            }

                            reader.ReadEndElement();
                            order.OrderID = iValue;

                            // Item ID
                            reader.ReadStartElement("itemid");

                            // Try to get the integer out, if we can't get it then we just set it to -1
                            if (!int.TryParse(reader.ReadString(), out iValue))
                            {
                                iValue = -1;
                            }

                            reader.ReadEndElement();
                            order.ItemID = iValue;

                            // Product type
                            reader.ReadStartElement("product_type");

                            string productType = reader.ReadString();

                            reader.ReadEndElement();
                            order.ProductType = productType;

                            // Start time
                            reader.ReadStartElement("start_time");

                            string startTime = reader.ReadString();

                            reader.ReadEndElement();
                            order.StartTime = startTime;

                            // Latitude
                            reader.ReadStartElement("latitude");

                            double doubleValue = -1;

                            // Try to get the double out, if we can't get it then we just set it to -1
                            if (!double.TryParse(reader.ReadString(), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                            {
                                doubleValue = -1;
                            }

                            reader.ReadEndElement();
                            order.Latitude = doubleValue;

                            // Longitude
                            reader.ReadStartElement("longitude");

                            doubleValue = -1;

                            // Try to get the double out, if we can't get it then we just set it to -1
                            if (!double.TryParse(reader.ReadString(), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                            {
                                doubleValue = -1;
                            }

                            reader.ReadEndElement();
                            order.Longitude = doubleValue;

                            // Processed
                            reader.ReadStartElement("processed");

                            // Try to get the integer out, if we can't get it then we just set it to -1
                            if (!int.TryParse(reader.ReadString(), out iValue))
                            {
                                iValue = -1;
                            }

                            reader.ReadEndElement();
                            order.Status = iValue;

                            // Large integer start time
                            reader.ReadStartElement("li_start_time");

                            string largeIntegerStartTime = reader.ReadString();
                            long liStartTime;
                            if (!long.TryParse(largeIntegerStartTime, out liStartTime))
                            {
                                liStartTime = -1;
                            }
                            reader.ReadEndElement();
                            order.LargeIntegerStartTime = liStartTime;

                            // File name if it's available
                            string fileName = "";
                            // file_name may be absent, empty or filled. An empty <file_name /> has
                            // no end tag, so it is stepped over with Read. An absent one consumes
                            // nothing. Both leave FileName empty.
                            if (reader.IsStartElement("file_name") && !reader.IsEmptyElement)
                            {
                                fileName = reader.ReadString();
                                // Only read the endelement if it's not an empty element 
                                reader.ReadEndElement();
                            }
                            else if (reader.IsStartElement("file_name"))
                            {
                                reader.Read();
                            }
                            order.FileName = fileName;

                            // Closes order_n; any element after file_name inside it makes this
                            // throw.
                            reader.ReadEndElement();

                            orders.Add(order);
                        }
                        reader.ReadEndElement();
                    }

                    return true;
                }

                // A missing file gives false with an empty list.
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("***WARNING: ORDERS IMPORT *** - " + e);
                return false;
            }
        }

        /// <summary>
        /// Each ref is overwritten as its element is read. On a failure part-way, earlier values
        /// are already replaced and later ones keep what the caller passed. Fallbacks: schema -1,
        /// lat and lon 0, proxySetting false, proxyPort -1, selectedMapType -1.
        /// </summary>
        public bool ImportSettingsFromFile(ref int schema, ref double lat, ref double lon, ref string username, ref string password, ref bool proxySetting,
                                                    ref int proxyPort, ref string proxyAddress, ref int selectedMapType, ref string selectedProductType)
        {
            // Create the store if it doesn't exist
            Directory.CreateDirectory(GetSettingsFolder());

            try
            {
                // Read the XML file
                if (File.Exists(GetSettingsFolder() + "\\" + GetSettingsFileNameXML()))
                {
                    using (XmlReader reader = XmlReader.Create(GetSettingsFolder() + "\\" + GetSettingsFileNameXML()))
                    {
                        reader.Read();

                        // The first node is "settings"
                        reader.ReadStartElement("settings");

                        // Schema
                        reader.ReadStartElement("schema");

                        // Get the schema
                        if (!int.TryParse(reader.ReadString(), out schema))
                        {
                            schema = -1;
                        }
                        reader.ReadEndElement();

                        // Latitude
                        reader.ReadStartElement("latitude");

                        // Always use the invariant culture when de-serializing string to double
                        if (!double.TryParse(reader.ReadString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lat))
                        {
                            lat = 0;
                        }

                        reader.ReadEndElement();

                        // Longitude
                        reader.ReadStartElement("longitude");

                        // Always use the invariant culture when de-serializing string to double
                        if (!double.TryParse(reader.ReadString(), NumberStyles.Any, CultureInfo.InvariantCulture, out lon))
                        {
                            lon = 0;
                        }

                        reader.ReadEndElement();

                        // Optional
                        if (reader.IsStartElement("user") && !reader.IsEmptyElement)
                        {
                            // For an empty <user /> the value is not touched, so the caller's
                            // username stays as passed. pass and proxy_address are handled the
                            // same way.
                            username = reader.ReadString();
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Read();
                        }

                        if (reader.IsStartElement("pass") && !reader.IsEmptyElement)
                        {
                            password = reader.ReadString();
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Read();
                        }

                        reader.ReadStartElement("proxy_setting");

                        // bool.TryParse accepts the "True"/"False" that bool.ToString writes, in
                        // any letter case.
                        if (!bool.TryParse(reader.ReadString(), out proxySetting))
                        {
                            proxySetting = false;
                        }
                        reader.ReadEndElement();

                        reader.ReadStartElement("proxy_port");

                        if (!int.TryParse(reader.ReadString(), out proxyPort))
                        {
                            proxyPort = -1;
                        }
                        reader.ReadEndElement();

                        if (reader.IsStartElement("proxy_address") && !reader.IsEmptyElement)
                        {
                            proxyAddress = reader.ReadString();
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Read();
                        }

                        // Selected Map Type
                        reader.ReadStartElement("map_type");
                        if (!int.TryParse(reader.ReadString(), out selectedMapType))
                        {
                            selectedMapType = -1;
                        }

                        reader.ReadEndElement();

                        // Product Type
                        reader.ReadStartElement("data_source");
                        selectedProductType = reader.ReadString();
                        reader.ReadEndElement();

                        // End the settings tag
                        reader.ReadEndElement();
                    }

                    return true;
                }

                // A missing file gives false and leaves every ref unchanged.
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("***WARNING: SETTINGS IMPORT *** - " + e);
                return false;
            }
        }

        public string GetDateFormatWithTime()
        {
            // A thread that is never started is created only to read its CurrentCulture, the
            // default for new threads, not a culture the calling thread may have set. Under en-US
            // this gives "M/d/yyyy HH:mm:ss", always with a 24-hour clock.
            Thread formattingThread = new Thread(() =>
            {
                ; //Do nothing
            });

            return formattingThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss";
        }

        /// <summary>
        /// Bounds are inclusive: lat -90..90 and lon -180..180 pass.
        /// </summary>
        public bool AreGridCoordinatesValid(double lat, double lon)
        {
            // If it's on the earth (doesn't necessarily need to be on land)
            if (lat > 90 || lat < -90) // If it's not between -90 and + 90
            {
                return false;
            }

            if ( lon > 180 || lon < -180)
            {
                return false;
            }
            return true;
        }
    }
}
