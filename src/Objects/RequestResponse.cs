using System.Collections.Generic;

namespace DataDownloader.Objects
{
    /// <summary>
    ///     the status that comes with every JSON answer of the server
    /// </summary>
    public class RequestResponse
    {
        public ResponseStatus response_status { get; set; }
    }

    /// <summary>
    ///     1 for success; a negative status with a message otherwise (-4 bad account, -6 item not processed)
    /// </summary>
    public class ResponseStatus
    {
        public int status { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    ///     answer to an order: the ids of the order and of its item
    /// </summary>
    public class JSONOrderResponse : RequestResponse
    {
        public List<CartItem> cart_list { get; set; }
    }

    public class CartItem
    {
        public int order_id { get; set; }
        public int item_id { get; set; }
    }

    /// <summary>
    ///     answer to a cart-data-list request: the names of the item's files on the server
    /// </summary>
    public class JSONCartDataListResponse : RequestResponse
    {
        public List<string> cart_data_list { get; set; }
    }
}
