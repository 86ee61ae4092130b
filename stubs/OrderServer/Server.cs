// Stand-in for the vendor's order server, which can't be had here. It answers the program's JSON
// requests over HTTP on 127.0.0.1 only: account checks, orders of one grid point's time series,
// the status of an ordered item, the item's file (computed, not stored) and the nearest grid point.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OrderServer
{
    /// <summary>
    /// The order server: known accounts, the items ordered so far, and how long an item takes to be ready.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// Grid spacing in degrees of latitude and longitude, by grid name.
        /// </summary>
        private static readonly Dictionary<string, double[]> Grids = new Dictionary<string, double[]>
        {
            { "MERRA", new[] { 0.5, 2.0 / 3.0 } },
            { "MERRA2", new[] { 0.5, 0.625 } },
            { "ERA5", new[] { 0.25, 0.25 } }
        };

        /// <summary>
        /// The grid of each dataset an order may name.
        /// </summary>
        private static readonly Dictionary<string, string> DatasetGrids = new Dictionary<string, string>
        {
            { "HourlyMERRA", "MERRA" },
            { "HourlyMERRA2", "MERRA2" },
            { "ERA5", "ERA5" }
        };

        private const int HoursInFile = 7 * 24;

        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _accounts;
        private readonly TimeSpan _delay;
        private readonly List<Item> _items = new List<Item>();
        private int _nextOrderId = 5001;
        private int _nextItemId = 1;

        public Server(int port, IDictionary<string, string> accounts, double delaySeconds)
        {
            _accounts = accounts;
            _delay = TimeSpan.FromSeconds(delaySeconds);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Url = "http://127.0.0.1:" + port + "/api_v1";
        }

        /// <summary>
        /// The API URL to point the program at.
        /// </summary>
        public string Url { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            Answer answer;
            try
            {
                answer = Respond(JObject.Parse(body));
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException || e is ArgumentException || e is FormatException)
            {
                Console.WriteLine("invalid request");
                answer = Status(-1, "Invalid request: " + e.Message);
            }

            byte[] data = Encoding.UTF8.GetBytes(answer.Text);
            context.Response.StatusCode = answer.IsError ? 400 : 200;
            context.Response.ContentType = answer.ContentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private Answer Respond(JObject request)
        {
            JObject fetch = request["fetch"] as JObject;
            string type = fetch == null ? null : (string)fetch["type"];
            Console.WriteLine(request["order"] != null ? "order" : (type ?? "account check"));

            if (type == "grid-info")
            {
                return GridInfo((string)fetch["grid-name"], (double)fetch["lat"], (double)fetch["long"]);
            }

            JObject auth = request["auth"] as JObject;
            if (auth == null)
            {
                return Status(-1, "No account given");
            }
            string user = (string)auth["user"];
            string pass;
            if (user == null || !_accounts.TryGetValue(user, out pass) || pass != (string)auth["pass"])
            {
                return Status(-4, "Incorrect user/pass");
            }

            if (request["order"] != null)
            {
                return PlaceOrder(user, (JObject)request["order"]);
            }
            switch (type)
            {
                case null:
                    return Status(1, "Account verified");
                case "cart-data-list":
                case "cart-data":
                    Item item = _items.FirstOrDefault(i => i.ItemId == (int)fetch["item_id"] && i.User == user);
                    if (item == null)
                    {
                        return Status(-2, "Unknown item");
                    }
                    if (DateTime.UtcNow < item.Placed + _delay)
                    {
                        return Status(-6, "Item not processed");
                    }
                    if (type == "cart-data-list")
                    {
                        JObject list = StatusObject(1, "OK");
                        list["cart_data_list"] = new JArray(item.FileName);
                        return new Answer(list);
                    }
                    if ((string)fetch["item_element"] != item.FileName)
                    {
                        return Status(-2, "Unknown item element");
                    }
                    return new Answer { Text = FileText(item), ContentType = "text/plain" };
                default:
                    return Status(-1, "Unknown request type");
            }
        }

        private Answer PlaceOrder(string user, JObject order)
        {
            JObject dataset = order["dataset"] as JObject;
            JProperty named = dataset == null ? null : dataset.Properties().FirstOrDefault(p => DatasetGrids.ContainsKey(p.Name));
            if (named == null)
            {
                return Status(-2, "Unknown dataset");
            }
            double lat = (double)order["y"];
            double lon = (double)order["x"];
            if (!IsOnEarth(lat, lon))
            {
                return Status(-3, "The point is not on the earth");
            }

            string grid = DatasetGrids[named.Name];
            Item item = new Item
            {
                OrderId = _nextOrderId++,
                ItemId = _nextItemId++,
                User = user,
                Grid = grid,
                Latitude = Snap(lat, Grids[grid][0]),
                Longitude = Snap(lon, Grids[grid][1]),
                Height = (int)named.Value,
                Placed = DateTime.UtcNow
            };
            item.FileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1:0.000}_{2:0.000}_{3}m_{4}.txt",
                grid, item.Latitude, item.Longitude, item.Height, item.ItemId);
            _items.Add(item);

            JObject answer = StatusObject(1, "OK");
            answer["cart_list"] = new JArray(new JObject { { "order_id", item.OrderId }, { "item_id", item.ItemId } });
            return new Answer(answer);
        }

        private static Answer GridInfo(string gridName, double lat, double lon)
        {
            double[] spacing = null;
            bool isValid = gridName != null && Grids.TryGetValue(gridName, out spacing) && IsOnEarth(lat, lon);
            string message = isValid ? "OK" : "Unknown grid or a point not on the earth";
            JObject answer = StatusObject(isValid ? 1 : -1, message);
            answer["type"] = "grid-info";
            answer["is-valid"] = isValid;
            if (!isValid)
            {
                answer["message"] = message;
                return new Answer(answer);
            }
            int gridY = (int)Math.Round(lat / spacing[0]);
            int gridX = (int)Math.Round(lon / spacing[1]);
            answer["lat"] = gridY * spacing[0];
            answer["lon"] = gridX * spacing[1];
            answer["grid-x"] = gridX;
            answer["grid-y"] = gridY;
            return new Answer(answer);
        }

        /// <summary>
        /// A header naming product, grid point and height, then a week of hourly rows of wind speed
        /// and direction computed from the point, the height and the hour.
        /// </summary>
        private static string FileText(Item item)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "Product: {0}, grid point: {1:0.000}, {2:0.000}, height: {3} m",
                item.Grid, item.Latitude, item.Longitude, item.Height));
            text.AppendLine("Date/Time (UTC),Speed (m/s),Direction (deg)");
            DateTime start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            double shear = Math.Pow(item.Height / 10.0, 1.0 / 7.0);
            for (int hour = 0; hour < HoursInFile; hour++)
            {
                double speed = (5 + 0.05 * Math.Abs(item.Latitude) + 2 * Math.Sin(2 * Math.PI * (hour + item.Longitude / 15) / 24)) * shear;
                double direction = (360 + 270 + 60 * Math.Sin(2 * Math.PI * hour / HoursInFile) + item.Latitude) % 360;
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm},{1:0.00},{2:0.0}",
                    start.AddHours(hour), speed, direction));
            }
            return text.ToString();
        }

        private static bool IsOnEarth(double lat, double lon)
        {
            return Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180;
        }

        private static double Snap(double value, double spacing)
        {
            return Math.Round(value / spacing) * spacing;
        }

        private static JObject StatusObject(int status, string message)
        {
            return new JObject { { "response_status", new JObject { { "status", status }, { "message", message } } } };
        }

        private static Answer Status(int status, string message)
        {
            return new Answer(StatusObject(status, message));
        }

        /// <summary>
        /// The text sent back; a negative status is sent with HTTP 400.
        /// </summary>
        private class Answer
        {
            public Answer()
            {
            }

            /// <summary>
            /// JSON with its slashes written \/, as the vendor's server writes them.
            /// </summary>
            public Answer(JObject json)
            {
                Text = json.ToString(Formatting.None).Replace("/", "\\/");
                ContentType = "application/json";
                IsError = (int)json["response_status"]["status"] < 0;
            }

            public string Text { get; set; }
            public string ContentType { get; set; }
            public bool IsError { get; set; }
        }

        private class Item
        {
            public int OrderId { get; set; }
            public int ItemId { get; set; }
            public string User { get; set; }
            public string Grid { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public int Height { get; set; }
            public DateTime Placed { get; set; }
            public string FileName { get; set; }
        }
    }
}
