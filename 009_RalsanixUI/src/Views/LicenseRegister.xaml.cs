/*
 * Lets the user pick one of the machine's IP-enabled network adapter MAC addresses, copy it to the
 * clipboard, and get a license either by posting that MAC to a license server or by loading a .lic
 * JSON file. On load, Window_Loaded fills the MAC combo from WMI through GetMacAddresses, then
 * ReadLicenseFile shows the company and expiry from the saved license file and switches between
 * the register and re-register buttons. Both license paths end in WriteLicense, which writes one
 * field per line, and ReadLicenseFile parses lines by position, so the field order in those two
 * methods must stay in step. Every catch block logs through Controller, so it has to be set before
 * the window can report errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Ralsanix.UI.Controller;
using Newtonsoft.Json;
using CminCommon = Ralsanix.Common;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.UI.Views
{

    #region class  RegisterDeviceRequestRoot
    /// <summary>
    /// JSON root sent to the license server; Newtonsoft serializes the property name Request as the
    /// key that wraps the MAC address.
    /// </summary>
    public class RegisterDeviceRequestRoot
    {
        public RegisterDeviceRequest Request { get; set; }
    }
    #endregion

    #region class RegisterDeviceRequest
    /// <summary>
    /// Body of the registration request; RunAsync fills MacAddress with the Value of the selected
    /// combo item, which is the bare MAC without the adapter description.
    /// </summary>
    public class RegisterDeviceRequest
    {
        public string MacAddress { get; set; }
    }
    #endregion

    #region class RegisterDeviceResponseRoot
    /// <summary>
    /// Envelope read both from the server reply and from a loaded .lic file. Only Success true
    /// together with a non-null Data counts as a usable license, and Messages carries the server's
    /// text when Success is false.
    /// </summary>
    public class RegisterDeviceResponseRoot
    {
        public Boolean Success { get; set; }

        public String Messages { get; set; }

        public RegisterDeviceResponse Data { get; set; }
    }
    #endregion

    #region class RegisterDeviceResponse
    /// <summary>
    /// License fields. RunAsync passes CompanyName, ExpiryDate, MacAddress and the non-empty lists
    /// through EncryptPlainTextToCipherText before saving, and copies LicenseInfo unchanged.
    /// BtnLoadLicense_Click runs the file's MacAddress, CompanyName and ExpiryDate through
    /// DecryptCipherTextToPlainText before comparing or showing them.
    /// </summary>
    public class RegisterDeviceResponse
    {
        public string MacAddress { get; set; }
        public string ExpiryDate { get; set; }
        public string CompanyName { get; set; }
        public string LicenseInfo { get; set; }
        public string FrequencyList { get; set; }
        public string ChannelList { get; set; }
        public string BatteryOptionList { get; set; }
    }
    #endregion

    /// <summary>
    /// Interaction logic for LicenseRegister.xaml
    /// </summary>
    public partial class LicenseRegister : Window
    {
        /// <summary>
        /// Supplies all user-facing text and the license folder and file names. Its base name comes
        /// from the ApplicationResourceFileName app setting, so a missing setting makes the
        /// constructor throw.
        /// </summary>
        readonly ResourceManager mResourceManager = null;

        #region Fields
        private RalsanixController mController;
        #endregion

        #region Properties

        #region Controller
        /// <summary>
        /// The <see cref="Controller" />
        /// </summary>
        public RalsanixController Controller
        {
            get { return mController; }
            set
            {
                // Assigning the same instance again raises no PropertyChanged notification.
                if (value == mController)
                    return;
                mController = value;
                NotifyPropertyChange(nameof(Controller));
            }
        }
        #endregion

        /// <summary>
        /// Separators placed around the adapter description in the combo text. Window_Loaded also
        /// searches for RightParenthesis to cut the MAC back out of that text.
        /// </summary>
        private readonly String RightParenthesis = " (";
        private readonly String LeftParenthesis = ") ";
        /// <summary>
        /// WMI class and property names that GetMacAddresses reads.
        /// </summary>
        private readonly String IPEnabledKey = "IPEnabled";
        private readonly String MacAddressKey = "MacAddress";
        private readonly String DescriptionKey = "Description";
        private readonly String Win32_NetworkAdapterConfigurationKey = "Win32_NetworkAdapterConfiguration";

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for <see cref="LicenseRegister"/> class
        /// </summary>
        public LicenseRegister()
        {
            InitializeComponent();
            mResourceManager = new ResourceManager(ConfigurationManager.AppSettings["ApplicationResourceFileName"], Assembly.GetExecutingAssembly());

            // Bindings in the XAML resolve against this window itself, for example the Controller
            // property.
            DataContext = this;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// When window is loaded, fill the mac address list, then read license file and display company name as well as expired date if license file is available
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Each combo item has the display text as Key and the bare MAC as Value.
                // CurrentMac and the MAC check in BtnLoadLicense_Click both read Value.
                List<KeyValuePair<String, String>> macAddressComboBoxSource = new List<KeyValuePair<String, String>>();

                List<KeyValuePair<String, String>> macAddresses = GetMacAddresses();
                foreach (KeyValuePair<String, String> macAddress in macAddresses.ToArray())
                {
                    // Example: MAC "00:11:22:33:44:55" with description "Adapter" gives
                    // "00:11:22:33:44:55 (Adapter) ". The next line cuts at the first " (", which
                    // gives back "00:11:22:33:44:55" as newKey.
                    String newValue = macAddress.Key + RightParenthesis + macAddress.Value + LeftParenthesis;
                    String newKey = newValue.Substring(0, newValue.IndexOf(RightParenthesis));
                    KeyValuePair<String, String> item = new KeyValuePair<String, String>(newValue, newKey);
                    // KeyValuePair equality compares both Key and Value, so only exact repeats of
                    // the same MAC and description are dropped. The same MAC with a different
                    // description stays as its own entry.
                    if (!macAddressComboBoxSource.Contains(item))
                    {
                        macAddressComboBoxSource.Add(item);
                    }
                }

                cmbMacAddress.ItemsSource = macAddressComboBoxSource;
                cmbMacAddress.SelectedIndex = 0;
                // Runs after the combo is filled. It has its own catch, so a license read error is
                // logged with its own message rather than the MAC-read failure text below.
                ReadLicenseFile();
            }
            catch (Exception exc)
            {
                // Logs twice: first the user-facing failure text, then the exception itself with
                // empty message text.
                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_READ_MAC_ADDRESS_FAIL"), null, true);
                Controller.Log(EnumLogLevel.Error, String.Empty, exc);
            }
        }
        #endregion

        #region Button Events
        /// <summary>
        /// When user click on copy to clipboard button, copy selected mac address to clipboard
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnCopyToClipboard_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // CurrentMac unboxes SelectedValue. With nothing selected this throws, and the
                // catch below reports MSG_COPY_TO_CLIPBOARD_FAIL.
                String selectedMacAddress = CurrentMac();
                Clipboard.Clear();
                // Goes through the retry helper because SetDataObject can fail while another
                // process has the clipboard open.
                SetRemoteClipboardDataObject(selectedMacAddress);
            }
            catch (Exception exc)
            {
                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_COPY_TO_CLIPBOARD_FAIL"), null, true);
                Controller.Log(EnumLogLevel.Error, String.Empty, exc);
            }
        }

        /// <summary>
        /// When user click on register button, validate with server and get license, if there is error, display error messages
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnRegister_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Wait blocks the UI thread until RunAsync completes. RunAsync already handles its
                // own exceptions and reports them, so this catch only receives an
                // AggregateException for anything that escapes RunAsync.
                RunAsync().Wait();
            }
            catch (AggregateException)
            {
                // ignored
            }
        }

        /// <summary>
        /// Load license from file and save to local application data
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void BtnLoadLicense_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // The filter limits the dialog to .lic files, with the filter label taken from
                // LICFILES_TEXT.
                var ofd = new System.Windows.Forms.OpenFileDialog { Filter = mResourceManager.GetString("LICFILES_TEXT") + " (*.lic)|*.lic" };

                if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
                {
                    GeneralMethods.CursorAnimation(CursorState.Busy);

                    using (var sr = new StreamReader(ofd.FileName))
                    {
                        // The file is parsed as the same JSON envelope the server returns, so a
                        // .lic file must carry the Success, Messages and Data keys.
                        var registerDeviceResponse = JsonConvert.DeserializeObject<RegisterDeviceResponseRoot>(sr.ReadToEnd());

                        // All three conditions are needed before the MAC is checked. Anything
                        // else, including unparsable content that yields null, goes to the
                        // invalid-license branch.
                        if (registerDeviceResponse != null && registerDeviceResponse.Data != null && registerDeviceResponse.Success)
                        {
                            bool isMacAddressMatch = false;

                            // The license is accepted if its decoded MAC equals the Value of any
                            // combo entry, not only the selected one. The comparison is ordinal
                            // and case-sensitive, so a match depends on the exact text format WMI
                            // reports.
                            foreach (var macAddress in cmbMacAddress.Items)
                            {
                                KeyValuePair<String, String> macAddressKVP = (KeyValuePair<String, String>)macAddress;
                                if (macAddressKVP.Value.Equals(CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(registerDeviceResponse.Data.MacAddress)))
                                {
                                    isMacAddressMatch = true;
                                    break;
                                }
                            }

                            if (isMacAddressMatch)
                            {
                                // Data is saved as it was read, so its fields stay in the file's
                                // encoded form, the form ReadLicenseFile decodes on the next
                                // start.
                                WriteLicense(registerDeviceResponse.Data);

                                GeneralMethods.CursorAnimation(CursorState.Normal);

                                // The screen shows the decoded values, while the saved file keeps
                                // the encoded ones.
                                txtCompany.Content = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(registerDeviceResponse.Data.CompanyName);
                                txtExpiryDate.Content = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(registerDeviceResponse.Data.ExpiryDate);

                                Controller.Log(EnumLogLevel.Info, mResourceManager.GetString("MSG_LICENSE_SUCCESS"), null, true);
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                GeneralMethods.CursorAnimation(CursorState.Normal);

                                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_MAC_MISMATCH"), null, true);
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_MAC_MISMATCH"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                        }
                        else
                        {
                            GeneralMethods.CursorAnimation(CursorState.Normal);

                            //there is error message in the license file
                            if (registerDeviceResponse != null && !registerDeviceResponse.Success && !String.IsNullOrEmpty(registerDeviceResponse.Messages))
                            {
                                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_INVALID") + registerDeviceResponse.Messages, null, true);
                            }
                            else
                            {
                                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_INVALID"), null, true);
                            }

                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_INVALID"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }

                // Resets the cursor on every path out of the try block, including when the user
                // cancels the file dialog.
                GeneralMethods.CursorAnimation(CursorState.Normal);
            }
            catch (Exception exc)
            {
                GeneralMethods.CursorAnimation(CursorState.Normal);

                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_FAIL"), null, true);
                Controller.Log(EnumLogLevel.Error, String.Empty, exc);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Currently selected mac address
        /// </summary>
        /// <returns>String Mac address</returns>
        private String CurrentMac()
        {
            // Returns the bare MAC from the selected pair's Value, not the display text in Key.
            return ((KeyValuePair<String, String>)cmbMacAddress.SelectedValue).Value;
        }
        #endregion

        #region Server Communication Method

        /// <summary>
        /// Communicate with server to validate registration information and get license information
        /// </summary>
        private async Task RunAsync()
        {
            try
            {
                // Busy cursor is reset separately on the success, failure and exception paths
                // below.
                GeneralMethods.CursorAnimation(CursorState.Busy);

                //create new http client object
                using (HttpClient client = new HttpClient())
                {
                    //define the timeout to 10 seconds
                    client.Timeout = new TimeSpan(0, 0, 10);

                    //prepare registration information to push onto server
                    var reqObject = new RegisterDeviceRequest()
                    {
                        MacAddress = CurrentMac()
                    };

                    // Serializes as {"Request":{"MacAddress":"..."}}, which is the shape the
                    // server's Register/Device endpoint receives here.
                    var registerDeviceRequest = new RegisterDeviceRequestRoot()
                    {
                        Request = reqObject
                    };

                    //convert to the json string
                    var registerDeviceRequestJson = JsonConvert.SerializeObject(registerDeviceRequest);

                    var baseAddress = String.Empty;

                    // The endpoint is built by plain concatenation, so the configured URL must end
                    // with a slash. For example, "host/api/" gives "host/api/Register/Device". If
                    // LicenseServerURL is missing, ToString on null throws, and the catch below
                    // reports it.
                    baseAddress = ConfigurationManager.AppSettings["LicenseServerURL"].ToString();

                    //create the json content form the registration json string
                    using (var stringContent = new StringContent(registerDeviceRequestJson, Encoding.UTF8, "application/json"))
                    {
                        // Result blocks for the POST. The 10-second timeout, network errors and
                        // the non-success status thrown by EnsureSuccessStatusCode all end in the
                        // catch below, which shows MSG_LICENSE_FAIL.
                        using (var response = client.PostAsync((baseAddress + "Register/Device"), stringContent).Result)
                        {
                            //ensure that the response is success
                            response.EnsureSuccessStatusCode();

                            //fetch response string
                            var responseRoot = JsonConvert.DeserializeObject<RegisterDeviceResponseRoot>(await response.Content.ReadAsStringAsync());

                            // The success branch reads every field through Data, so a reply with
                            // Success true must also carry Data.
                            if (responseRoot.Success)
                            {
                                // Rebuilt before saving so that name, expiry and MAC are stored
                                // encoded. Empty optional lists become null, so WriteLicense
                                // leaves their lines out.
                                var registerDeviceResponse = new RegisterDeviceResponse()
                                {
                                    CompanyName = CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.CompanyName),
                                    ExpiryDate = CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.ExpiryDate),
                                    MacAddress = CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.MacAddress),
                                    LicenseInfo = responseRoot.Data.LicenseInfo,
                                    FrequencyList = String.IsNullOrEmpty(responseRoot.Data.FrequencyList) ? null : CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.FrequencyList),
                                    ChannelList = String.IsNullOrEmpty(responseRoot.Data.ChannelList) ? null : CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.ChannelList),
                                    BatteryOptionList = String.IsNullOrEmpty(responseRoot.Data.BatteryOptionList) ? null : CminCommon.EncoderDecoder.EncryptPlainTextToCipherText(responseRoot.Data.BatteryOptionList),
                                };

                                WriteLicense(registerDeviceResponse);

                                GeneralMethods.CursorAnimation(CursorState.Normal);

                                // The screen shows the reply's plain values directly, while the
                                // file receives the encoded copies built above.
                                txtCompany.Content = responseRoot.Data.CompanyName;
                                txtExpiryDate.Content = responseRoot.Data.ExpiryDate;
                                Controller.Log(EnumLogLevel.Info, mResourceManager.GetString("MSG_LICENSE_SUCCESS"), null, true);
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                GeneralMethods.CursorAnimation(CursorState.Normal);

                                // The server's Messages text goes into the log only. The dialog
                                // shows the generic failure text.
                                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_FAIL") + responseRoot.Messages, null, true);
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                GeneralMethods.CursorAnimation(CursorState.Normal);

                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_FAIL"), null, true);
                Controller.Log(EnumLogLevel.Error, String.Empty, exc);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region License File Read/Write Method

        /// <summary>
        /// Read license file in local application data
        /// </summary>
        private void ReadLicenseFile()
        {
            try
            {
                // These N/A defaults stay on screen when there is no license file or the file has
                // fewer than four lines.
                txtCompany.Content = mResourceManager.GetString("DATA_NA");
                txtExpiryDate.Content = mResourceManager.GetString("DATA_NA");

                // The folder is built under local application data from DIR_RALSANIX, the same way
                // WriteLicense builds it, so both methods work on one file.
                var myDocument = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), mResourceManager.GetString("DIR_RALSANIX"));

                // check exit directory
                if (Directory.Exists(myDocument))
                {
                    var licenseFilePath = System.IO.Path.Combine(myDocument, mResourceManager.GetString("LICENSE_FILE"));

                    if (File.Exists(licenseFilePath))
                    {
                        // When a license file exists, re-register is shown and register is hidden,
                        // even if the file later proves too short.
                        SetVisibility(Visibility.Visible);

                        btnRegister.Visibility = Visibility.Collapsed;

                        var lines = File.ReadAllLines(licenseFilePath);

                        // Check if license file is corrupted or not
                        if (lines.Length >= 4)
                        {
                            // The first four lines are taken by position as company, MAC, expiry
                            // and license info, in the order WriteLicense writes them. A file with
                            // fewer than four lines goes to the invalid branch instead.
                            RegisterDeviceResponse licenseInfo = new RegisterDeviceResponse()
                            {
                                CompanyName = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[0]),
                                MacAddress = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[1]),
                                ExpiryDate = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[2])
                            };

                            if (!String.IsNullOrEmpty(lines[3]))
                            {
                                licenseInfo.LicenseInfo = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[3]);
                            }

                            // Lines five to seven are optional. Each is read only when the file is
                            // long enough and the line is non-empty. Only company and expiry are
                            // shown; the other decoded fields are not used elsewhere in this
                            // method.
                            if (lines.Length >= 5 && !String.IsNullOrEmpty(lines[4]))
                            {
                                licenseInfo.FrequencyList = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[4]);
                            }

                            if (lines.Length >= 6 && !String.IsNullOrEmpty(lines[5]))
                            {
                                licenseInfo.ChannelList = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[5]);
                            }

                            if (lines.Length >= 7 && !String.IsNullOrEmpty(lines[6]))
                            {
                                licenseInfo.BatteryOptionList = CminCommon.EncoderDecoder.DecryptCipherTextToPlainText(lines[6]);
                            }

                            txtCompany.Content = licenseInfo.CompanyName;
                            txtExpiryDate.Content = licenseInfo.ExpiryDate;
                        }
                        else
                        {
                            // A short file is reported both in the log and in a dialog, and the
                            // N/A values stay on screen.
                            Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_INVALID"), null, true);
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LICENSE_INVALID"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // Without a license file, only the register button is offered.
                        SetVisibility(Visibility.Collapsed);
                        btnRegister.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    SetVisibility(Visibility.Collapsed);
                    btnRegister.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exc)
            {
                // Decode or IO errors are logged but show no dialog of their own.
                Controller.Log(EnumLogLevel.Error, mResourceManager.GetString("MSG_LICENSE_READ_FAIL"), null, true);
                Controller.Log(EnumLogLevel.Error, String.Empty, exc);
            }
        }

        /// <summary>
        /// Create license file
        /// </summary>
        /// <param name="data">instance of <see cref="RegisterDeviceResponse"/> </param>
        private void WriteLicense(RegisterDeviceResponse data)
        {
            // Creates the license folder on first save, so a fresh machine can register without
            // any setup.
            var myDocument = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), mResourceManager.GetString("DIR_RALSANIX"));
            if (!Directory.Exists(myDocument))
            {
                Directory.CreateDirectory(myDocument);
            }
            string licenseFilePath = System.IO.Path.Combine(myDocument, mResourceManager.GetString("LICENSE_FILE"));

            // Deleting first ensures no content from a previous license remains in the file.
            if (File.Exists(licenseFilePath))
            {
                File.Delete(licenseFilePath);
            }

            // Writes one field per line in the order ReadLicenseFile expects. Close flushes the
            // writer, so the data is on disk only after it runs.
            StreamWriter file = new StreamWriter(licenseFilePath);
            file.WriteLine(data.CompanyName);
            file.WriteLine(data.MacAddress);
            file.WriteLine(data.ExpiryDate);
            file.WriteLine(data.LicenseInfo);

            // The optional lists are written only when non-empty, so the file has between four and
            // seven lines.
            if (!String.IsNullOrEmpty(data.FrequencyList))
            {
                file.WriteLine(data.FrequencyList);
            }

            if (!String.IsNullOrEmpty(data.ChannelList))
            {
                file.WriteLine(data.ChannelList);
            }

            if (!String.IsNullOrEmpty(data.BatteryOptionList))
            {
                file.WriteLine(data.BatteryOptionList);
            }

            file.Close();
        }

        #endregion

        /// <summary>
        /// Change visibility of UI based on license file
        /// </summary>
        /// <param name="vis">visibility</param>
        private void SetVisibility(Visibility vis)
        {
            // Only the re-register button is driven here; each caller sets the register button to
            // the opposite state itself.
            btnReRegister.Visibility = vis;
        }

        ///<summary>
        ///Get all mac addresses as dictionary
        ///</summary>
        ///<returns>dictionary of mac addressed and its associated description</returns>
        private List<KeyValuePair<String, String>> GetMacAddresses()
        {
            // Queries every Win32_NetworkAdapterConfiguration instance and keeps only IP-enabled
            // ones that report both a MAC and a description, in the order WMI returns them. The
            // resulting pairs are (MAC, description), and Window_Loaded reshapes them for the
            // combo.
            ManagementClass managementClass = new ManagementClass(Win32_NetworkAdapterConfigurationKey);
            ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();
            List<KeyValuePair<String, String>> macAddresses = new List<KeyValuePair<String, String>>();
            object propValue;
            bool boolValue;
            foreach (ManagementObject managementObject in managementObjectCollection)
            {
                propValue = TryGetProperty(managementObject, IPEnabledKey);
                if (propValue != null)
                {
                    // IPEnabled is parsed through ToString, so both a boxed bool and the text
                    // "True" count. A value that fails to parse skips the adapter.
                    if (Boolean.TryParse(propValue.ToString(), out boolValue))
                    {
                        if (boolValue)
                        {
                            object macAddress = TryGetProperty(managementObject, MacAddressKey);
                            object description = TryGetProperty(managementObject, DescriptionKey);
                            if (macAddress != null && description != null)
                            {
                                macAddresses.Add(new KeyValuePair<String, String>(macAddress.ToString(), description.ToString()));
                            }
                        }
                    }
                }
                // Each WMI object is disposed after its properties are read, whether or not the
                // adapter was kept.
                managementObject.Dispose();
            }
            return macAddresses;
        }

        /// <summary>
        /// Returns null when the property is absent or the read throws, so one odd adapter is
        /// skipped instead of aborting the whole list.
        /// </summary>
        private static object TryGetProperty(ManagementObject wmiObj, string propertyName)
        {
            try
            {
                return wmiObj.GetPropertyValue(propertyName);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes up to 10 attempts, sleeping 100 ms after each failed one, so the calling UI thread
        /// blocks for at most about one second. It stops at the first success, and a failure on all
        /// ten attempts is silent.
        /// </summary>
        private static void SetRemoteClipboardDataObject(object data)
        {
            const int maximumRetryCount = 10;
            const int delayStepInMilliseconds = 100;
            for (int i = 0; i < maximumRetryCount; i++)
            {
                try
                {
                    Clipboard.SetDataObject(data);
                    break;
                }
                catch
                {
                }
                Thread.Sleep(delayStepInMilliseconds);
            }
        }

        #region Property Changed Event
        /// <summary>
        /// Property Change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to Notify the UI of property change
        /// </summary>
        /// <param name="propertyName"> The name of the Property to be Notified </param>
        public void NotifyPropertyChange(string propertyName)
        {
            // The null-conditional call means that raising with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
