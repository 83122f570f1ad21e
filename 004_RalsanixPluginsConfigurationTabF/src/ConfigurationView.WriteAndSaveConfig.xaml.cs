/*
 * Checks device type and radio firmware version to decide which radio features are offered,
 * uploads a configuration byte array to the device, and saves configuration to an encrypted file.
 * The upload runs on a BackgroundWorker while a modal progress dialog blocks the calling method.
 * The outcome is read from isConfigSet only after that dialog returns, so the worker's result must
 * be recorded there before the dialog closes. Saving first writes XML to a temporary file, then
 * reloads it, encrypts its InnerXml and writes the cipher text to the chosen path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using ObjectsComparer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
using ProgressBar = Ralsanix.Common.Infrastructure.ProgressBar;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
	public partial class ConfigurationView : BaseUserControl, ITabItemFeature, IFeature
    {
        /// <summary>
        /// Compares the radio version with the version supporting bluetooth pairing
        /// </summary>
        /// <returns>True, if version suppprt the change else false</returns>
        private bool CanBluetoothPairSupport()
        {
            // Without device info or a radio object there is no version or band to check, so
            // pairing is reported as unsupported.
            if (GeneralMethods.CurrentDeviceInfo == null || radioBl == null)
                return false;

            // True for a 2.4 GHz radio; for some device types this picks which minimum radio
            // version applies.
            var currentFrequency = GeneralMethods.IsRadio2_4GHz(radioBl); ;
            // For example, a GOCU3 with a 2.4 GHz radio is checked against "1.6.0" and with any
            // other radio against "1.8.0". DIH4 and DIH8 use "1.4.0" whatever the band.
            switch (GeneralMethods.DeviceType)
            {
                case ConfigDeviceType.OCU2:
                case ConfigDeviceType.OCU2SINGLEPUSH:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, currentFrequency ? OCU_MULTI_DELATCH_VERSION : "2.9.0");
                case ConfigDeviceType.GOCU3:
                case ConfigDeviceType.GOCU3LV:
                case ConfigDeviceType.GOCU3RF:
                case ConfigDeviceType.GOCUSTANDALONE:
                case ConfigDeviceType.GOCU3RFLV:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, currentFrequency ? "1.6.0" : "1.8.0");
                case ConfigDeviceType.DIH4:
                case ConfigDeviceType.DIH8:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, "1.4.0");
            }
            // Device types not listed in the switch never support pairing.
            return false;
        }

        /// <summary>
        /// Compares the frequency and Master Address override of Radio with the version supported
        /// </summary>
        /// <returns>True, if version suppprt the change else false</returns>
        private bool CanOverrideFrequencyAndMasterAddressSupport()
        {
            if (GeneralMethods.CurrentDeviceInfo == null || radioBl == null)
                return false;

            // A 2.4 GHz radio never supports the override, whatever the device type or version.
            if (GeneralMethods.IsRadio2_4GHz(radioBl))
                return false;

            var configDeviceType = GeneralMethods.DeviceType;
            // Only the four GOCU3 variants listed here qualify, checked against radio version
            // "1.9.0"; GOCUSTANDALONE is not among them, although it does count for pairing
            // support.
            return (configDeviceType == ConfigDeviceType.GOCU3 || configDeviceType == ConfigDeviceType.GOCU3LV || configDeviceType == ConfigDeviceType.GOCU3RF || configDeviceType == ConfigDeviceType.GOCU3RFLV) && GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, "1.9.0");
        }

        /// <summary>
        /// Writes the configuration data.
        /// </summary>
        /// <param name="fileData">The file data.</param>
        /// <param name="result">The result.</param>
        private void WriteConfigData(byte[] fileData, string result)
        {
            // Payloads longer than 4352 bytes are rejected before any device work starts; exactly
            // 4352 bytes is still allowed. The caller's result text gets the FAILED string
            // appended and is logged as an error.
            if (fileData.Length > 4352)
            {
                GeneralMethods.CursorAnimation(CursorState.Normal);
                result += mResourceManager.GetString("FAILED");
                mConfigurationPlugin.Result(EnumLogLevel.Error, result, null, true);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_SIZE_OVERFLOW"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Cleared before the worker starts, so a success left over from an earlier write
            // cannot be mistaken for this one.
            isConfigSet = false;
            BackgroundWorker bgConfigUpdate = new BackgroundWorker();
            bgConfigUpdate.DoWork += BgConfigUpdate_DoWork;
            bgConfigUpdate.RunWorkerCompleted += BgConfigUpdate_RunWorkerCompleted;
            // The bytes reach the DoWork handler through its event argument.
            bgConfigUpdate.RunWorkerAsync(fileData);


            GeneralMethods.CursorAnimation(CursorState.Waiting);

            pgBar = new ProgressBar
            {
                Owner = Application.Current.MainWindow,
                Message = mResourceManager.GetString("MSG_PROGRESS")
            };

            // ShowDialog blocks here until the dialog is closed, so the checks below see the state
            // the upload left behind.
            pgBar.ShowDialog();

            GeneralMethods.CursorAnimation(CursorState.Normal);

            // The key warning is shown only after a successful upload on a radio that supports
            // pairing. It appears when the key now in FieldList differs from oldKeyPair, ignoring
            // case.
            if (isConfigSet && isBLEPairSupport)
            {
                var defaultPairKeynew = FieldList.FirstOrDefault(c => c.Id == BLUETOOTH_PAIR_KEY).Value;

                if (!string.Equals(oldKeyPair, defaultPairKeynew, StringComparison.OrdinalIgnoreCase))
                {
                    mConfigurationPlugin.Result(EnumLogLevel.Warn, string.Format(mResourceManager.GetString("WRNMSG_RECONNECT_KEY_UPDATED"), defaultPairKeynew), null, true);
                }
            }

            // Only a No answer disconnects the device and ends here. Any other answer to a
            // successful upload leads to the reconnect branch.
            if (isConfigSet && MessageBoxResult.No == RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_UPLOAD_SUCCESS"), MessageBoxButton.YesNo, MessageBoxImage.Information))
            {
                string errorMsg;
                (iDevice as RalsanixDevice).Disconnect(null, out errorMsg);
                return;
            }
            else if (isConfigSet)
            {
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                // Cleared again so that the reconnect worker's own result is what gets recorded.
                isConfigSet = false;
                BackgroundWorker bgReconnect = new BackgroundWorker();
                bgReconnect.DoWork += BgReconnect_DoWork;
                bgReconnect.RunWorkerCompleted += BgReconnect_RunWorkerCompleted;
                bgReconnect.RunWorkerAsync();
                GeneralMethods.CursorAnimation(CursorState.Waiting);

                pgBar = new ProgressBar
                {
                    Owner = Application.Current.MainWindow,
                    Message = mResourceManager.GetString("MSG_RECONNECT")
                };

                // Blocks again until the reconnect dialog is closed.
                pgBar.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the Xml data from hardware.
        /// </summary>
        /// <param name="xml">Xml reference.</param>
        /// <param name="defConfig">Default configuration</param>
        private void WriteConfigHeaderData(XmlTextWriter xml, string defConfig)
        {
            // Writes one header element per entry in ConfigParamSet, in the dictionary's
            // enumeration order.
            foreach (var item in ConfigGeneralMethods.ConfigParamSet)
            {
                int parentConfig = GetParentConfig(item.Key);
                xml.WriteStartElement(mResourceManager.GetString("NODE_HEADER"));
                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_CONFIG_CURRENT"), item.Key);
                // A parent of 0 makes the set its own parent. Otherwise the parent name is built
                // from the TEXT_CONFIG_SET resource and the number, for example parent 2 gives
                // that text followed by "_2". The user attribute is always written empty.
                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_CONFIG_PARENT"), parentConfig == 0 ? item.Key : mResourceManager.GetString("TEXT_CONFIG_SET") + "_" + parentConfig);
                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_CONFIG_DEFAULT"), defConfig);
                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_CONFIG_USER"), string.Empty);
                WriteToXML(item.Key, item.Value, xml);
                xml.WriteEndElement();
            }
        }

        /// <summary>
        /// Save Config Set Button Click event handler.
        /// </summary>
        /// <returns>True if successfully written to file</returns>
        public bool SaveConfigurationKeys(string fileName)
        {
            // Declared outside the try so that the catch block can close the writer.
            XmlTextWriter xml = null;
            // A relative name, so the file is placed in the process's current directory and
            // removed in the finally block.
            string xmlfileName = "temp.xml";
            try
            {
                // The executing assembly's file version is written as the root's version attribute
                // in both file formats.
                AssemblyFileVersionAttribute attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyFileVersionAttribute));

                // The extension is lowercased with the invariant culture before comparison, so the
                // resource values must be lowercase to match. An extension matching neither
                // resource writes nothing, and the method returns false.
                if (Path.GetExtension(fileName).ToLower(CultureInfo.InvariantCulture).Equals(mResourceManager.GetString("FILE_CONFIG_EXTENSION")))
                {
                    xml = new XmlTextWriter(xmlfileName, Encoding.UTF8);
                    xml.WriteStartDocument();
                    xml.WriteStartElement(mResourceManager.GetString("NODE_HEADER"));
                    xml.WriteAttributeString(mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE"), attribute.Version);
                    // A single configuration file holds the current FieldList under the name of
                    // the selected config set.
                    WriteToXML(cmb_ConfigSet.SelectedItem.ToString(), this.FieldList, xml);
                    xml.WriteEndElement();
                }
                else if (Path.GetExtension(fileName).ToLower(CultureInfo.InvariantCulture).Equals(mResourceManager.GetString("FILE_CONFIG_SET_EXTENSION")))
                {
                    string defConfig = cmb_DefaultConfigSet.SelectedItem.ToString();
                    // A config set file is written only if the chosen default set exists in
                    // ConfigParamSet and every set passes validation.
                    if (ConfigGeneralMethods.ConfigParamSet.ContainsKey(defConfig))
                    {
                        StringBuilder missingConfigs;
                        if (ValidateAllConfigSet(out missingConfigs))
                        {
                            xml = new XmlTextWriter(xmlfileName, Encoding.UTF8);
                            xml.WriteStartDocument();
                            xml.WriteStartElement(mResourceManager.GetString("NODE_SET_HEADER"));
                            xml.WriteAttributeString(mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE"), attribute.Version);
                            WriteConfigHeaderData(xml, defConfig);
                            xml.WriteEndElement();
                        }
                        else
                        {
                            GeneralMethods.CursorAnimation(CursorState.Normal);
                            // Logs the accumulated missing names with their last two characters
                            // removed.
                            mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_CONFIG_MISSING") + missingConfigs.ToString().Substring(0, missingConfigs.Length - 2), null, true);
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_CONFIG_MISSING"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        GeneralMethods.CursorAnimation(CursorState.Normal);
                        mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_DEFAULT_CONFIG_MISSING") + cmb_DefaultConfigSet.SelectedItem.ToString(), null, true);
                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_DEFAULT_CONFIG_MISSING"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                // Closing flushes the writer, so the temporary file is complete before it is read
                // back.
                if (xml != null)
                {
                    xml.Close();
                }

                // The temporary file exists only when one of the branches above wrote it. A
                // validation failure or an unknown extension therefore returns false.
                if (File.Exists(xmlfileName))
                {
                    XmlDocument serviceDocument = new XmlDocument();
                    serviceDocument.Load(xmlfileName);
                    // The XML is reloaded and its InnerXml is encrypted, so the output contains
                    // the document as reserialized by XmlDocument. Any existing file at fileName
                    // is overwritten.
                    File.WriteAllText(fileName, EncoderDecoder.EncryptPlainTextToCipherText(serviceDocument.InnerXml));
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                // Logs the exception, closes any open writer so the temporary file can be deleted,
                // and rethrows with the original stack trace.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, exception, false);
                if (xml != null)
                {
                    xml.Close();
                    xml = null;
                }
                throw;
            }
            finally
            {
                // Runs after the return statements too, so the temporary file is removed on
                // success, on a false result and on an exception.
                if (File.Exists(xmlfileName))
                    File.Delete(xmlfileName);
            }
        }
    }
}
