/*
 * Backs a WPF panel where the user chooses a data source, a map point, account details and proxy
 * settings, and talks to the rest of the application only through MVVM Light messenger tokens. The
 * constructor loads saved settings from file and then registers for map-center, push-pin, closing,
 * opening and order-processing messages; the closing handler writes the settings back. Typed
 * latitude and longitude text is turned into signed decimals and, once both halves exist, sent to
 * the map. The request command checks connectivity, proxy and credentials on worker threads before
 * placing an order and broadcasting a new requested-data item. Attached properties at the end let
 * a PasswordBox take part in two-way binding.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Maps.MapControl.WPF;
using DataDownloader.Common;
using DataDownloader.Helpers;
using System.Text.RegularExpressions;
using DataDownloader.Models;
using DataDownloader.Objects;


namespace DataDownloader.ViewModels
{
    public class DataSelectorViewModel : ViewModelBase
    {
		/// <summary>
		/// Assigned 200 directly in the constructor, so no slider message is sent at start-up.
		/// </summary>
		private double _pushPinSliderValue;
		private string _accountName;
		private string _enteredPassword;
		private string _latitudeCoordinate;
		private string _longitudeCoordinate;
		private string _enteredLatitudeCoordinate;
		private string _enteredLongitudeCoordinate;
		private Location _enteredLocationCoordinates;
		private string _selectedLatitudeCoordinate;
		private string _selectedLongitudeCoordinate;
		private bool _isMerra1Checked;
		private bool _isMerra2Checked;
		private bool _isEra5Checked;
		private bool _isManualSettingsChecked;
		private int _proxySetting;
		private string _proxyAddress;
		private string _proxyPortString;
		/// <summary>
		/// Parsed copy of ProxyPortString. It is 0 when the text is empty or not an integer, and it
		/// is the value that goes into ProxySettings and the settings file.
		/// </summary>
		private int _proxyPortInt;
		private string _selectedDataSourceFormattedHeader;
		private string _selectedDataSourceFormatted;
		private int _selectedMapType;
		private MapDataSource _selectedDataSourceEnum;
		private bool _isLatitudeTextBoxFocused;
		private bool _isLongitudeTextBoxFocused;
		private bool _isExpanderOpen = false;
		private bool _areOrdersBeingProcessed;

		/// <summary>
		/// Holds the password text mirrored out of a PasswordBox. Its change callback writes new
		/// values back into the box.
		/// </summary>
		public static readonly DependencyProperty BoundPassword =
			DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(DataSelectorViewModel),
				new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

		/// <summary>
		/// Setting this to true on a PasswordBox subscribes HandlePasswordChanged, which keeps
		/// BoundPassword in step with the box.
		/// </summary>
		public static readonly DependencyProperty BindPassword =
			DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(DataSelectorViewModel), new PropertyMetadata(false, OnBindPasswordChanged));

		/// <summary>
		/// Per-box flag that is true while HandlePasswordChanged copies the box into BoundPassword,
		/// so the change callback does not write the same value back into the box.
		/// </summary>
		private static readonly DependencyProperty UpdatingPassword =
			DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(DataSelectorViewModel), new PropertyMetadata(false));

		#region Commands
		private ICommand _setDataSourceCommand;
		private ICommand _requestDataSetCommand;
		private ICommand _setLatitudeCoordinateCommand;
		private ICommand _setLongitudeCoordinateCommand;

		#endregion

		#region Constructor 
		/// <summary>
		/// InitializeSelectedData runs before any Register call, so the product-type message it
		/// sends goes out before this instance listens. Of the bool messages, only the
		/// orders-processing handler uses its payload.
		/// </summary>
		public DataSelectorViewModel()
		{
			InitializeSelectedData();
			_pushPinSliderValue = 200;

			MessengerInstance.Register<Location>(this, "MessengerCenterCoordinate", coordinate => { UpdateCenterCoordinate(coordinate); });
			MessengerInstance.Register<Location>(this, "MessengerUpdateDataSelectorPinLocation", pushPinLocationSelected => { UpdateSelectedPushPinCoordinate(pushPinLocationSelected); });
			MessengerInstance.Register<bool>(this, "MessengerClosingWDDSaveSettings", closing => { ClosingWDDSaveSettings(); });
			MessengerInstance.Register<bool>(this, "MessengerClearSelectedPushPinCoordinate", clearSelected => { ClearSelectedPushPinCoordinate(); });
			MessengerInstance.Register<bool>(this, "MessengerOpeningStart", opening => { OpeningStart(); });
			MessengerInstance.Register<bool>(this, "MessengerAreOrdersBeingProcessed", processingOrders => { OrdersBeingProcessed(processingOrders); });
		}
		#endregion

		#region Properties
		/// <summary>
		/// The setter sends the new pin count to the map before it raises its own change
		/// notification.
		/// </summary>
		public double PushPinSliderValue
		{
			get {return _pushPinSliderValue;}
			set
			{
				if (value != _pushPinSliderValue)
				{
					_pushPinSliderValue = value;
					SetPushPinAmountViaSlider();
					RaisePropertyChanged("PushPinSliderValue");
				}
			}
		}

		public string AccountName
		{
			get { return _accountName; }
			set
			{
				if (value != _accountName)
				{
					_accountName = value;
					RaisePropertyChanged("AccountName");
				}
			}
		}

		/// <summary>
		/// Kept as plain text. At start-up it is filled from the decrypted settings, and at closing
		/// it is encrypted again.
		/// </summary>
		public string EnteredPassword
		{
			get { return _enteredPassword; }
			set
			{
				if (value != _enteredPassword)
				{
					_enteredPassword = value;
					RaisePropertyChanged("EnteredPassword");
				}
			}
		}

		/// <summary>
		/// The map's current coordinates, set by center messages and by a confirmed text-box entry.
		/// It is the fallback for bad input and the value saved at closing.
		/// </summary>
		public string LatitudeCoordinate
		{
			get { return _latitudeCoordinate; }
			set
			{
				if (value != _latitudeCoordinate)
				{
					_latitudeCoordinate = value;
					RaisePropertyChanged("LatitudeCoordinate");
				}
			}
		}

		public string LongitudeCoordinate
		{
			get { return _longitudeCoordinate; }
			set
			{
				if (value != _longitudeCoordinate)
				{
					_longitudeCoordinate = value;
					RaisePropertyChanged("LongitudeCoordinate");
				}
			}
		}

		/// <summary>
		/// The typed latitude after N/S letters have been turned into a sign. It stays unconfirmed
		/// until both entered halves parse.
		/// </summary>
		public string EnteredLatitudeCoordinate
		{
			get { return _enteredLatitudeCoordinate; }
			set
			{
				if (value != _enteredLatitudeCoordinate)
				{
					_enteredLatitudeCoordinate = value;
					RaisePropertyChanged("EnteredLatitudeCoordinate");
				}
			}
		}

		public string EnteredLongitudeCoordinate
		{
			get { return _enteredLongitudeCoordinate; }
			set
			{
				if (value != _enteredLongitudeCoordinate)
				{
					_enteredLongitudeCoordinate = value;
					RaisePropertyChanged("EnteredLongitudeCoordinate");
				}
			}
		}

		public Location EnteredLocationCoordinates
		{
			get { return _enteredLocationCoordinates; }
			set
			{
				if (value != _enteredLocationCoordinates)
				{
					_enteredLocationCoordinates = value;
					RaisePropertyChanged("EnteredLocationCoordinates");
				}
			}
		}

		/// <summary>
		/// The push-pin point, formatted with four decimals. A null value means no point is
		/// selected, which blocks a request.
		/// </summary>
		public string SelectedLatitudeCoordinate
		{
			get { return _selectedLatitudeCoordinate; }
			set
			{
				if (value != _selectedLatitudeCoordinate)
				{
					_selectedLatitudeCoordinate = value;
					RaisePropertyChanged("SelectedLatitudeCoordinate");
				}
			}
		}

		public string SelectedLongitudeCoordinate
		{
			get { return _selectedLongitudeCoordinate; }
			set
			{
				if (value != _selectedLongitudeCoordinate)
				{
					_selectedLongitudeCoordinate = value;
					RaisePropertyChanged("SelectedLongitudeCoordinate");
				}
			}
		}

		/// <summary>
		/// The radio-button flags, read by SetDataSource in the order MERRA-1, MERRA-2, ERA5.
		/// </summary>
		public bool IsMerra1Checked
		{
			get { return _isMerra1Checked; }
			set
			{
				if (value != _isMerra1Checked)
				{
					_isMerra1Checked = value;
					RaisePropertyChanged("IsMerra1Checked");
				}
			}
		}

		public bool IsMerra2Checked
		{
			get { return _isMerra2Checked; }
			set
			{
				if (value != _isMerra2Checked)
				{
					_isMerra2Checked = value;
					RaisePropertyChanged("IsMerra2Checked");
				}
			}
		}

		public bool IsEra5Checked
		{
			get { return _isEra5Checked; }
			set
			{
				if (value != _isEra5Checked)
				{
					_isEra5Checked = value;
					RaisePropertyChanged("IsEra5Checked");
				}
			}
		}

		public bool IsManualSettingsChecked
		{
			get { return _isManualSettingsChecked; }
			set
			{
				if (value != _isManualSettingsChecked)
				{
					_isManualSettingsChecked = value;
					RaisePropertyChanged("IsManualSettingsChecked");
				}
			}
		}

		public int ProxySetting
		{
			get { return _proxySetting; }
			set
			{
				if (value != _proxySetting)
				{
					_proxySetting = value;
					RaisePropertyChanged("ProxySetting");
				}
			}
		}

		public string ProxyAddress
		{
			get { return _proxyAddress; }
			set
			{
				if (value != _proxyAddress)
				{
					_proxyAddress = value;
					RaisePropertyChanged("ProxyAddress");
				}
			}
		}

		/// <summary>
		/// Each change re-derives _proxyPortInt. For example, "8080" gives 8080, while "80a" and ""
		/// both give 0.
		/// </summary>
		public string ProxyPortString
		{
			get { return _proxyPortString; }
			set
			{
				if (value != _proxyPortString)
				{
					_proxyPortString = value;
					if (String.IsNullOrEmpty(_proxyPortString))
						_proxyPortInt = 0;
					else if (!int.TryParse(_proxyPortString, out _proxyPortInt))
						_proxyPortInt = 0;
					RaisePropertyChanged("ProxyPortString");
				}
			}
		}

		/// <summary>
		/// Has no backing field: it reads and writes a static on the helper class, so a change here
		/// affects every user of that static.
		/// </summary>
		public string APIURLString
		{
			get
			{
				return WindNavigatorAPIHelper.WindnavigatorServerURL;
			}

			set
			{
				if (value != WindNavigatorAPIHelper.WindnavigatorServerURL)
				{
					WindNavigatorAPIHelper.WindnavigatorServerURL = value;
					RaisePropertyChanged("APIURLString");
				}
			}
		}

		public string SelectedDataSourceFormattedHeader
		{
			get { return _selectedDataSourceFormattedHeader; }
			set
			{
				if (value != _selectedDataSourceFormattedHeader)
				{
					_selectedDataSourceFormattedHeader = value;
					RaisePropertyChanged("SelectedDataSourceFormattedHeader");
				}
			}
		}

		public string SelectedDataSourceFormatted
		{
			get { return _selectedDataSourceFormatted; }
			set
			{
				if (value != _selectedDataSourceFormatted)
				{
					_selectedDataSourceFormatted = value;
					RaisePropertyChanged("SelectedDataSourceFormatted");
				}
			}
		}

		public int SelectedMapType
		{
			get { return _selectedMapType; }
			set
			{
				if (value != _selectedMapType)
				{
					_selectedMapType = value;
					RaisePropertyChanged("SelectedMapType");
				}
			}
		}

		/// <summary>
		/// The setter refreshes both display strings before raising its own notification. Any enum
		/// value other than the three listed leaves the previous text in place.
		/// </summary>
		public MapDataSource SelectedDataSourceEnum
		{
			get { return _selectedDataSourceEnum; }
			set
			{
				if (value != _selectedDataSourceEnum)
				{
					_selectedDataSourceEnum = value;

					//Set the text at the top of the form.
					//Set the text of the current selected data source.
					if (SelectedDataSourceEnum == MapDataSource.MERRA1)
					{
						SelectedDataSourceFormattedHeader = "Selected Data Source: MERRA-1";
						SelectedDataSourceFormatted = "MERRA-1";
					}
					else if (SelectedDataSourceEnum == MapDataSource.MERRA2)
					{
						SelectedDataSourceFormattedHeader = "Selected Data Source: MERRA-2";
						SelectedDataSourceFormatted = "MERRA-2";
					}
					else if (SelectedDataSourceEnum == MapDataSource.ERA5)
					{
						SelectedDataSourceFormattedHeader = "Selected Data Source: ERA5";
						SelectedDataSourceFormatted = MapDataSource.ERA5.ToString();
					}

					RaisePropertyChanged("SelectedDataSourceEnum");
				}
			}
		}

		/// <summary>
		/// These two focus flags are flipped by SetLatitudeCoordinate and SetLongitudeCoordinate to
		/// move input between the coordinate boxes.
		/// </summary>
		public bool IsLatitudeTextBoxFocused
		{
			get { return _isLatitudeTextBoxFocused; }
			set
			{
				if (value != _isLatitudeTextBoxFocused)
				{
					_isLatitudeTextBoxFocused = value;
					RaisePropertyChanged("IsLatitudeTextBoxFocused");
				}
			}
		}

		public bool IsLongitudeTextBoxFocused
		{
			get { return _isLongitudeTextBoxFocused; }
			set
			{
				if (value != _isLongitudeTextBoxFocused)
				{
					_isLongitudeTextBoxFocused = value;
					RaisePropertyChanged("IsLongitudeTextBoxFocused");
				}
			}
		}

		public bool IsExpanderOpen
		{
			get { return _isExpanderOpen; }
			set
			{
				if (value != _isExpanderOpen)
				{
					_isExpanderOpen = value;
					RaisePropertyChanged("IsExpanderOpen");
				}
			}
		}

		public bool AreOrdersBeingProcessed
		{
			get { return _areOrdersBeingProcessed; }
			set
			{
				if (value != _areOrdersBeingProcessed)
				{
					_areOrdersBeingProcessed = value;
					RaisePropertyChanged("AreOrdersBeingProcessed");
				}
			}
		}

		#endregion

		#region Commands
		/// <summary>
		/// Each command is created on first access and then cached, so the view always binds to the
		/// same instance.
		/// </summary>
		public ICommand SetDataSourceCommand
		{
			get
			{
				if (_setDataSourceCommand == null)
				{
					_setDataSourceCommand = new RelayCommand(() => SetDataSource());
				}

				return _setDataSourceCommand;
			}
		}

		public ICommand RequestDataSetCommand
		{
			get
			{
				if (_requestDataSetCommand == null)
				{
					_requestDataSetCommand = new RelayCommand(() => RequestDataSet());
				}

				return _requestDataSetCommand;
			}
		}

		/// <summary>
		/// The parameter is the text-box content passed as an object.
		/// </summary>
		public ICommand SetLatitudeCoordinateCommand
		{
			get
			{
				if (_setLatitudeCoordinateCommand == null)
				{
					_setLatitudeCoordinateCommand = new RelayCommand<object>((obj) => SetLatitudeCoordinate(obj));
				}
				return _setLatitudeCoordinateCommand;
			}
		}

		public ICommand SetLongitudeCoordinateCommand
		{
			get
			{
				if (_setLongitudeCoordinateCommand == null)
				{
					_setLongitudeCoordinateCommand = new RelayCommand<object>((obj) => SetLongitudeCoordinate(obj));
				}
				return _setLongitudeCoordinateCommand;
			}
		}

		/// <summary>
		/// Example: "45.5 n" becomes "45.5 N", which contains N, so the result is "45.5". "12.3s"
		/// becomes "-12.3". Text with no direction letter, such as "-33.9", is kept as typed.
		/// Because Convert.ToString turns null into "", a null entry takes the empty path. An empty
		/// entry while LatitudeCoordinate is also empty falls through with "" and moves focus
		/// without sending anything.
		/// </summary>
		public void SetLatitudeCoordinate(object obj)
		{
			Location location = new Location();
			String objValue = Convert.ToString(obj).ToUpper();
			// Nothing was entered, then revert the value back to the value in the other textbox.
			if (string.IsNullOrEmpty(objValue) && !string.IsNullOrEmpty(LatitudeCoordinate))
			{
				EnteredLatitudeCoordinate = LatitudeCoordinate;
			}
			else
			{
				try
				{
					if (objValue.Contains("N"))
					{//contains North
						EnteredLatitudeCoordinate = Regex.Replace(objValue, "[^0-9.]", "");
					}
					else if (objValue.Contains("S"))
					{//contains South
						EnteredLatitudeCoordinate = "-" + Regex.Replace(objValue, "[^0-9.]", "");
					}
					else
					{//No letter direction
						EnteredLatitudeCoordinate = objValue;
					}

					//If the have already migrated through the other textbox, send the message.
					if (!string.IsNullOrEmpty(EnteredLatitudeCoordinate) && !string.IsNullOrEmpty(EnteredLongitudeCoordinate))
					{
						location.Latitude = Convert.ToDouble(EnteredLatitudeCoordinate);
						location.Longitude = Convert.ToDouble(EnteredLongitudeCoordinate);
						EnteredLocationCoordinates = location;

						//Good entry, update the matching textbox.
						LatitudeCoordinate = EnteredLatitudeCoordinate;
						MessengerInstance.Send<Location>(EnteredLocationCoordinates, "MessengerUpdateMapViaTextBoxes");
					}
					//Move the focus to the other textbox.
					IsLatitudeTextBoxFocused = false;
					// This is skipped when parsing throws, so focus stays on the box that held the
					// bad value.
					IsLongitudeTextBoxFocused = true;
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e);
					// Text that is not a number reverts to the map's coordinates, as an empty entry does.
					EnteredLatitudeCoordinate = LatitudeCoordinate;
					EnteredLongitudeCoordinate = LongitudeCoordinate;
				}
			}
		}

		/// <summary>
		/// Mirrors SetLatitudeCoordinate for longitude: W gives a negative value and E a positive
		/// one, W is checked before E, and on success focus returns to the latitude box.
		/// </summary>
		public void SetLongitudeCoordinate(object obj)
		{
			Location location = new Location();
			String objValue = Convert.ToString(obj).ToUpper();
			// Nothing was entered, then revert the value back to the value in the other textbox.
			if (string.IsNullOrEmpty(objValue) && !string.IsNullOrEmpty(LongitudeCoordinate))
			{
				EnteredLongitudeCoordinate = LongitudeCoordinate;
			}
			else
			{
				try
				{
					if (objValue.Contains("W"))
					{//contains West
						EnteredLongitudeCoordinate = "-" + Regex.Replace(objValue, "[^0-9.]", "");
					}
					else if (objValue.Contains("E"))
					{//contains East
						EnteredLongitudeCoordinate = Regex.Replace(objValue, "[^0-9.]", "");
					}
					else
					{//No letter direction
						EnteredLongitudeCoordinate = objValue;
					}

					//If the have already migrated through the other textbox, send the message.
					if (!string.IsNullOrEmpty(EnteredLatitudeCoordinate) && !string.IsNullOrEmpty(EnteredLongitudeCoordinate))
					{
						location.Latitude = Convert.ToDouble(EnteredLatitudeCoordinate);
						location.Longitude = Convert.ToDouble(EnteredLongitudeCoordinate);
						EnteredLocationCoordinates = location;

						//Good entry, update the matching textbox.
						LongitudeCoordinate = EnteredLongitudeCoordinate;
						MessengerInstance.Send<Location>(EnteredLocationCoordinates, "MessengerUpdateMapViaTextBoxes");
					}
					//Move the focus to the other textbox.
					IsLatitudeTextBoxFocused = true;
					IsLongitudeTextBoxFocused = false;
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e);
					// Text that is not a number reverts to the map's coordinates, as an empty entry does.
					EnteredLatitudeCoordinate = LatitudeCoordinate;
					EnteredLongitudeCoordinate = LongitudeCoordinate;
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// RelayCommand takes a parameterless Action, so this wrapper is async void. The try/catch
		/// is the only place that sees failures from the awaited chain.
		/// </summary>
		private async void RequestDataSet()
		{
			// Awaited so that an error in a server call reaches the user instead of being lost.
			try
			{
				await RequestDataSetFromServer();
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, "Windographer Data Downloader");
			}
		}

		/// <summary>
		/// Resends the stored account when either the name or the password is present. It always
		/// sends a proxy object, and when manual settings are off that object is blank with the
		/// proxy flag set to false.
		/// </summary>
		private void OpeningStart()
		{
			AccountModel account = new AccountModel();
			ProxySettings proxysettings = new ProxySettings();
			//Send to messenger that there is data from a previous download.
			if (!String.IsNullOrEmpty(AccountName) || !String.IsNullOrEmpty(EnteredPassword))
			{
				account.UserName = AccountName;
				account.Password = EnteredPassword;
				MessengerInstance.Send<AccountModel>(account, "MessengerSendAccountObject");
			}

			if (IsManualSettingsChecked)
			{
				proxysettings.ProxyAddress = ProxyAddress;
				proxysettings.ProxyPort = _proxyPortInt;
				proxysettings.ProxySetting = true;
				MessengerInstance.Send(proxysettings, "MessengerSendProxyObject");
			}
			else
			{
				proxysettings.ProxyAddress = "";
				proxysettings.ProxyPort = 0;
				proxysettings.ProxySetting = false;
				MessengerInstance.Send(proxysettings, "MessengerSendProxyObject");
			}
		}	
		
		//This takes data from the ViewModel for WPF MVVM-- and request data from the
		//  server via the WindNavigatorAPIHelper Class.
		private async Task RequestDataSetFromServer()
		{
			// Flow: check the point, then the credentials, then server reachability, then the
			// proxy (only when manual settings are on), then the username and password, and only
			// then place the order. Each failed step sends its own message or shows a box. After
			// each await, execution returns to the WPF UI thread, so property and messenger access
			// stays there.
			WindNavigatorAPIHelper helper = new WindNavigatorAPIHelper();
			ConnectionHelper ch = new ConnectionHelper();
			WDDHelpers wddHelper = new WDDHelpers();
			AccountModel account = new AccountModel();
			RequestedData requestedData = new RequestedData();
			ProxySettings ps = new ProxySettings();
			account.UserName = AccountName;
			account.Password = EnteredPassword;
			// For the server, MERRA1 is sent as "MERRA" and other sources use their enum name,
			// such as "ERA5". The Product recorded below keeps the enum name itself.
			string stringDatasource = SelectedDataSourceEnum == MapDataSource.MERRA1 ? "MERRA" : SelectedDataSourceEnum.ToString();
			string selectedStringDataSource = SelectedDataSourceEnum.ToString();
			// The point is captured once before any await, so the order and the recorded item use
			// the same coordinates.
			string selectedLat = SelectedLatitudeCoordinate;
			string selectedLon = SelectedLongitudeCoordinate;
			// Filled through ref by RequestDataByLatLonFromServer inside the worker-thread lambda,
			// then read after the await.
			int order = 0;
			int item = 0;

			ps.ProxyAddress = ProxyAddress;
			ps.ProxyPort = _proxyPortInt;
			ps.ProxySetting = IsManualSettingsChecked;
			// Sent before any validation, so listeners get the current proxy settings even if the
			// request stops early.
			MessengerInstance.Send<ProxySettings>(ps, "MessengerSendProxyObject");
			
			// Only latitude is checked: SetDataSource and the clear message null both coordinates
			// together.
			if (!string.IsNullOrEmpty(SelectedLatitudeCoordinate))
			{
				// Both the account name and the password are needed.
				if (!string.IsNullOrEmpty(AccountName) && !string.IsNullOrEmpty(EnteredPassword))
				{
					// The HourGlass object spans every await in this block and is disposed when
					// the block exits, including on an exception.
					using (new HourGlass())
					{
						// Each network step runs through Task.Run so the UI thread is not blocked
						// while the server answers.
						if (await Task.Run(()=> helper.CheckConnectionToWindNavigatorServer(ps)))
						{
							if (ps.ProxySetting == false)
							{ //No proxy
								//if first time user-- action succeeds, 'true' is returned.
								if (await Task.Run(()=>helper.VerifyUsernameAndPasswordOnServer(AccountName, EnteredPassword, ps, "Windographer Data Downloader ", false)))
								{
									// The selected strings were produced by ToString("0.0000") in
									// the current culture, so converting them back in the same
									// culture gives the same numbers.
									bool result = await Task.Run(()=>helper.RequestDataByLatLonFromServer(stringDatasource,
										Convert.ToDouble(selectedLat), Convert.ToDouble(selectedLon), AccountName, EnteredPassword,
										ref order, ref item, ps));

									// When result is false, no item is created and no error is
									// shown.
									if (result)
									{
										requestedData.Order = order;
										requestedData.ItemId = item;
										// Requested and its formatted text come from two separate
										// DateTime.Now reads.
										requestedData.Requested = DateTime.Now;
										requestedData.RequestedDateTimeFormatted = DateTime.Now.ToString(wddHelper.GetDateFormatWithTime());
										requestedData.Product = selectedStringDataSource;
										requestedData.Latitude = selectedLat;
										requestedData.Longitude = selectedLon;
										requestedData.Account = account;

										RequestedDataItemViewModel requestViewModel = new RequestedDataItemViewModel(requestedData);
										requestViewModel.TimeStarted = DateTime.Now;

										// The new item view model is broadcast to whichever view
										// keeps the list of requested data.
										MessengerInstance.Send<RequestedDataItemViewModel>(requestViewModel, "MessengerAddRequestedData");
									}

									//Else, nothing happens, because the server did not get the request successfully.
								}
								else
								{//Username/password were invalid-- have the messengers clear the data entered.
									// Tells listeners to clear the entered credentials.
									MessengerInstance.Send<bool>(true, "MessengerPasswordInvalid");
								}
							}
							else
							{ //Proxy seems to be on-- check connection
							  //we need to check if the proxy is valid-- if not valid--then directly, do not try.
								if (await Task.Run(()=>ch.IsProxySettingsValid(helper.GetWindnavigatorServerUrl(), ps)))
								{
									//if first time user-- action succeeds, 'true' is returned.
									if (await Task.Run(()=>helper.VerifyUsernameAndPasswordOnServer(AccountName, EnteredPassword, ps, "Windographer Data Downloader", false)))
									{
										// Same order request as the no-proxy branch, reached only
										// after the proxy has been validated against the server
										// URL.
										bool result = await Task.Run(()=>helper.RequestDataByLatLonFromServer(stringDatasource,
											Convert.ToDouble(selectedLat), Convert.ToDouble(selectedLon), AccountName, EnteredPassword,
											ref order, ref item, ps));

										if (result)
										{
											requestedData.Order = order;
											requestedData.ItemId = item;
											requestedData.Requested = DateTime.Now;
											requestedData.RequestedDateTimeFormatted = DateTime.Now.ToString(wddHelper.GetDateFormatWithTime());
											requestedData.Product = SelectedDataSourceEnum.ToString();
											requestedData.Latitude = selectedLat;
											requestedData.Longitude = selectedLon;
											requestedData.Account = account;

											RequestedDataItemViewModel requestViewModel = new RequestedDataItemViewModel(requestedData);
											requestViewModel.TimeStarted = DateTime.Now;

											MessengerInstance.Send<RequestedDataItemViewModel>(requestViewModel, "MessengerAddRequestedData");
										}

										//Else, nothing happens, because the server did not get the request successfully.
									}
									else
									{//Username/password were invalid-- have the messengers clear the data entered.
										// Same invalid-credentials message as the no-proxy branch.
										MessengerInstance.Send<bool>(true, "MessengerPasswordInvalid");
									}
								}
								else
								{
									//Proxy is invalid.
									MessengerInstance.Send<bool>(true, "MessengerProxyIsInvalid");
								}
							}
						}
						else
						{
							// Reached when the reachability check fails, whether or not a proxy is
							// set.
							MessengerInstance.Send<bool>(true, "MessengerIsInternetDisconnected");
						}
					}
				}
				else
				{
					// Reached when either the account name or the password is empty.
					MessageBox.Show("Account Information has not been entered.", "Windographer Data Downloader");
				}
			}
			else
			{
				MessageBox.Show("No point selected.", "Windographer Data Downloader");
			}
		}

		/// <summary>
		/// Default double formatting keeps full precision. These strings are the fallback for bad
		/// typed input and the values written at closing.
		/// </summary>
		private void UpdateCenterCoordinate(Location coordinate)
		{
			LatitudeCoordinate = coordinate.Latitude.ToString();
			LongitudeCoordinate = coordinate.Longitude.ToString();
		}

		/// <summary>
		/// Sets the data source from the checked radio button.
		/// </summary>
		private void SetDataSource()
		{
			// MERRA-1 wins over MERRA-2, and ERA5 is chosen when neither of the first two flags is
			// set.
			var value = IsMerra1Checked ? MapDataSource.MERRA1 : (IsMerra2Checked ? MapDataSource.MERRA2 : MapDataSource.ERA5);

			SelectedDataSourceEnum = value;

			//Set the text boxes to be empty coordinates if the user happens to click a different product.
			SelectedLatitudeCoordinate = null;
			SelectedLongitudeCoordinate = null;

			//Clear any notification from the main window that the user needs to update their requested point
			//Since this causes a product switch-- user could have moved or moved to another product, so NOT REQUIRED!
			MessengerInstance.Send<bool>(false, "MessengerIsPleaseSelectPushPinMessageVisible");

			//Send the data source to the messenger for updating the mainwindow product's id via icommand
			MessengerInstance.Send<MapDataSource>(SelectedDataSourceEnum, "MessengerSelectedDataSourceChange");
		}

		private void InitializeSelectedData()
		{
			// Fields are set directly so no notifications fire here. Because the field already
			// holds MERRA2, a later assignment of MERRA2 through the setter does nothing, and the
			// header text comes from this line.
			_selectedDataSourceEnum = MapDataSource.MERRA2;
			_isMerra1Checked = true;
			_selectedDataSourceFormattedHeader = "Selected Data Source: MERRA-2";

			WDDHelpers wddHelper = new WDDHelpers();
			EncryptionHelper encryptionHelper = new EncryptionHelper();
			FileFunctions fileFunctions = new FileFunctions();

			//Settings read back from the settings file.
			int schema = 0;
			double tempCoordinateLat = 0.0;
			double tempCoordinateLon = 0.0;
			string tempUsername = "";
			string tempPassword = "";
			bool tempIsManualProxy = false;
			int tempPortNumber = 0;
			string tempProxyIP = "";
			int tempMapType = 0;
			string tempDataProduct = "";

			// ImportSettingsFromFile fills the locals through ref. Any value it leaves untouched
			// keeps the default above.
			wddHelper.ImportSettingsFromFile(ref schema, ref tempCoordinateLat, ref tempCoordinateLon,
							ref tempUsername, ref tempPassword, ref tempIsManualProxy, ref tempPortNumber,
							ref tempProxyIP, ref tempMapType, ref tempDataProduct);


			//Email or password is empty-- we do not have a full set of credentials--expand the expander.
			if (string.IsNullOrEmpty(tempUsername) || string.IsNullOrEmpty(tempPassword))
			{
				// Opens when either credential is missing, not only when both are.
				IsExpanderOpen = true;
			}

			//Password
			if (!string.IsNullOrEmpty(tempPassword))
			{
				// Only stored passwords longer than 25 characters are decrypted. Shorter ones
				// leave EnteredPassword unset.
				if (tempPassword.Length > 25)
					EnteredPassword = encryptionHelper.Decrypt(tempPassword, "SETTINGS_ENCRYPTION_KEY_PLACEHOLDER");
				else
					tempPassword = "";
			}
			else
				tempPassword = "";

			//Username
			if (!string.IsNullOrEmpty(tempUsername))
			{
				// The same rule for the username, with a 30-character threshold.
				if (tempUsername.Length > 30)
					AccountName = encryptionHelper.Decrypt(tempUsername, "SETTINGS_ENCRYPTION_KEY_PLACEHOLDER");
				else
					tempUsername = "";
			}
			else
				tempUsername = "";


			//Manual proxy option
			IsManualSettingsChecked = tempIsManualProxy;
			SelectedMapType = tempMapType;
			// Goes through ProxyPortString so _proxyPortInt is re-derived; a stored port of 0
			// shows as "0".
			ProxyPortString = tempPortNumber.ToString();
			ProxyAddress = tempProxyIP;

			//Update the radio buttons to match the currenty selected product.
			if (tempDataProduct == "MERRA2" || tempDataProduct == "" || tempDataProduct == "MERRA1")
			{
				SelectedDataSourceEnum = MapDataSource.MERRA2;
				IsMerra1Checked = false;
				IsMerra2Checked = true;
				IsEra5Checked = false;
			}
			else if (tempDataProduct == "ERA5")
			{
				SelectedDataSourceEnum = MapDataSource.ERA5;
				IsMerra1Checked = false;
				IsMerra2Checked = false;
				IsEra5Checked = true;
			}

			//Update the main view with the selected data product via messenger
			MessengerInstance.Send<string>(SelectedDataSourceEnum.ToString(), "MessengerSetProductType");
			AreOrdersBeingProcessed = false;
		}


		private void UpdateSelectedPushPinCoordinate(Location pushPinLocationSelected)
		{
			// Example: 40.123456 rounds to 40.1235 and becomes "40.1235". The format keeps
			// trailing zeros, so 40.1 becomes "40.1000".
			double lat = Math.Round(pushPinLocationSelected.Latitude, 4);
			double lon = Math.Round(pushPinLocationSelected.Longitude, 4);

			SelectedLatitudeCoordinate = lat.ToString("0.0000");
			SelectedLongitudeCoordinate = lon.ToString("0.0000");
		}

		private void ClearSelectedPushPinCoordinate()
		{
			SelectedLatitudeCoordinate = null;
			SelectedLongitudeCoordinate = null;
		}

		/// <summary>
		/// Convert.ToInt32 rounds half to even: 200.5 sends 200 and 201.5 sends 202.
		/// </summary>
		private void SetPushPinAmountViaSlider()
		{
			//Convert the double to integer and send the integer.
			MessengerInstance.Send<int>(Convert.ToInt32(PushPinSliderValue), "MessengerPushPinAmountSlider");
		}

		/// <summary>
		/// Both credentials are encrypted when either one is present; otherwise both are saved
		/// empty.
		/// </summary>
		private void ClosingWDDSaveSettings()
		{
			WDDHelpers wddHelper = new WDDHelpers();
			EncryptionHelper encryptionHelper = new EncryptionHelper();
			string pwd = "";
			string usr = "";

			if (!string.IsNullOrEmpty(EnteredPassword) || !string.IsNullOrEmpty(AccountName))
			{
				pwd = encryptionHelper.Encrypt(EnteredPassword, "SETTINGS_ENCRYPTION_KEY_PLACEHOLDER");
				usr = encryptionHelper.Encrypt(AccountName, "SETTINGS_ENCRYPTION_KEY_PLACEHOLDER");
			}
			else
			{
				pwd = "";
				usr = "";
			}
			//Set selected data source-- selectedDataSourceEnum
			string selectedProductString = "";

			// Both mapType and the first argument are fixed at 1 on export.
			int mapType = 1;
			// MERRA1 is saved as "MERRA1", which InitializeSelectedData loads back as MERRA-2.
			if (SelectedDataSourceEnum == MapDataSource.MERRA1)
			{
				selectedProductString = "MERRA1";
			}
			else if (SelectedDataSourceEnum == MapDataSource.MERRA2)
			{
				selectedProductString = "MERRA2";
			}
			else
			{
				selectedProductString = "ERA5";
			}

			wddHelper.ExportSettingsToFile(1, System.Convert.ToDouble(LatitudeCoordinate),
				System.Convert.ToDouble(LongitudeCoordinate), usr, pwd, IsManualSettingsChecked,
				_proxyPortInt, ProxyAddress, mapType, selectedProductString);

		}

		/// <summary>
		/// Mirrors the messenger's processing flag into the bindable property.
		/// </summary>
		private void OrdersBeingProcessed(bool ordersInProcess)
		{
			AreOrdersBeingProcessed = ordersInProcess;
		}
		#endregion

		#region Binding Password
		/// <summary>
		/// The box's handler is detached while Password is written, so that write cannot feed back
		/// into BoundPassword. When UpdatingPassword is set, the change came from the box itself
		/// and nothing is written.
		/// </summary>
		private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PasswordBox box = d as PasswordBox;

			// only handle this event when the property is attached to a PasswordBox
			// and when the BindPassword attached property has been set to true
			if (d == null || !GetBindPassword(d))
			{
				return;
			}

			// avoid recursive updating by ignoring the box's changed event
			box.PasswordChanged -= HandlePasswordChanged;

			string newPassword = (string)e.NewValue;

			if (!GetUpdatingPassword(box))
			{
				box.Password = newPassword;
			}

			// update the box with the new value
			// handle the box's changed event again
			box.PasswordChanged += HandlePasswordChanged;
		}

		/// <summary>
		/// Unsubscribes when the old value was true and subscribes when the new value is true, so
		/// switching true to true leaves exactly one subscription.
		/// </summary>
		private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			// when the BindPassword attached property is set on a PasswordBox,
			// start listening to its PasswordChanged event

			PasswordBox box = dp as PasswordBox;

			if (box == null)
			{
				return;
			}

			bool wasBound = (bool)(e.OldValue);
			bool needToBind = (bool)(e.NewValue);

			if (wasBound)
			{
				box.PasswordChanged -= HandlePasswordChanged;
			}

			if (needToBind)
			{
				box.PasswordChanged += HandlePasswordChanged;
			}
		}

		/// <summary>
		/// SetBoundPassword runs OnBoundPasswordChanged synchronously, which is why the flag must
		/// be true around that call and reset after it.
		/// </summary>
		private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
		{
			PasswordBox box = sender as PasswordBox;

			// set a flag to indicate that we're updating the password
			SetUpdatingPassword(box, true);
			// push the new password into the BoundPassword property
			SetBoundPassword(box, box.Password);
			SetUpdatingPassword(box, false);
		}

		/// <summary>
		/// These static Get/Set pairs follow the attached-property naming convention that XAML uses
		/// to reach BindPassword and BoundPassword.
		/// </summary>
		public static void SetBindPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(BindPassword, value);
		}

		public static bool GetBindPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(BindPassword);
		}

		public static string GetBoundPassword(DependencyObject dp)
		{
			return (string)dp.GetValue(BoundPassword);
		}

		public static void SetBoundPassword(DependencyObject dp, string value)
		{
			dp.SetValue(BoundPassword, value);
		}

		private static bool GetUpdatingPassword(DependencyObject dp)
		{
			return (bool)dp.GetValue(UpdatingPassword);
		}

		private static void SetUpdatingPassword(DependencyObject dp, bool value)
		{
			dp.SetValue(UpdatingPassword, value);
		}
		#endregion
	}
}
