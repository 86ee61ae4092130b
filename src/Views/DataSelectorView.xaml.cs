namespace DataDownloader.Views
{
    /// <summary>
    ///     the account, connection, data source and map centre; bound to a DataSelectorViewModel
    /// </summary>
    public partial class DataSelectorView
    {
        public DataSelectorView()
        {
            InitializeComponent();
        }
    }
}
