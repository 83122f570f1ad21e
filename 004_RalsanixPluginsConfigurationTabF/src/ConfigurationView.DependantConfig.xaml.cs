/*
 * Handles how configuration fields depend on each other on this view, and loads saved joystick
 * button assignments into their dropdowns. SetDependantConfig runs for a changed field: for fields
 * 2 and 9 it may first redraw channel data, it exits early for the channel, country, edition and
 * range fields, and otherwise it updates dependent configs and parameters. ManageJoystickValues
 * reads the joystick field's sub-configs in fire/double-fire pairs and selects matching entries in
 * combo boxes it finds by name. The private fields are static, so every ConfigurationView instance
 * shares the same support flags and state.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using ObjectsComparer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView
    {
        #region Private Fields
        private static string DefaultConfig = string.Empty;        
        private static bool SetOn = false;
        private static bool HoistValid = true;
        private static Dictionary<string, string> LatchLedOption = null;

        private static bool supportHoist_A_B_X = true;
        private static bool supportLatch_Led = true;
        private static bool supportMultiDelatch = true;
        private static bool supportAplusb_Time = true;
        private static bool supportStopSwitch = true;
        private static bool supportMac_Association = true;
        private static bool supportMasterAddress = true;
        private static bool supportSacAddress = true;
        private static bool mConfigReadFromDevice = false;

        private static List<uint> NonConfig_GroupList = new List<uint>() { 16 };

        #endregion Private Fields

        #region Private Methods
              
        /// <summary>
        /// Method to disable and enable the control based on dependent criteria. Based on beith dependent 
        /// condition and master condition it clears the sub parameter's values.
        /// </summary>
        /// <param name="config">control reference. </param>         
        private void SetDependantConfig(ConfigFieldsItem config)
        {
            if(config.Id == 2 || config.Id == 9)
            {
                ConfigFieldsItem ConfigA = null;
                // ConfigA and ConfigB stay null when FieldList has no field with that id, and the
                // condition below depends on that.
                if(FieldList.Exists(f => f.Id == 2))
                {
                    ConfigA = FieldList.Find(f => f.Id == 2);
                }

                ConfigFieldsItem ConfigB = null;
                if (FieldList.Exists(f => f.Id == 9))
                {
                    ConfigB = FieldList.Find(f => f.Id == 9);
                }                

                // Because && binds tighter than ||, channel data is redrawn in two cases. The
                // first is when the field is selected and its state differs from the country
                // field's. The second is when the field is deselected and either fields 2 and 9
                // are both hidden (Visible 0) with equal selection, or exactly one of them exists.
                // For example, deselecting field 2 when no field 9 exists calls
                // AddChannelDataOnScreen(false).
                if (config.IsSelected && FieldList.Find(f => f.Id == uint.Parse(COUNTRY_ID.ToString())).IsSelected != config.IsSelected ||
                    (!config.IsSelected && ((ConfigA != null && ConfigB != null && ConfigA.Visible == 0 && ConfigB.Visible == 0 && ConfigA.IsSelected == ConfigB.IsSelected) ||
                    (ConfigA != null && ConfigB == null) || (ConfigA == null && ConfigB != null)))
                    )
                {
                    AddChannelDataOnScreen(config.IsSelected);
                }
            }
            else if(config.Id == CHANNEL_ID || config.Id == COUNTRY_ID || config.Id == EDITION_ID || config.Id == RANGE_ID)
            {
                // These four fields skip all dependency handling. Fields 2 and 9 fall through to
                // it after the check above.
                return;
            }
            AddRemoveDependentConfig(config, false);
            AddRemoveParam(config, false, false);
            // Selecting field 790 also updates the LCD status component for field 780.
            if(config.Id == 790 && config.IsSelected)
            {
                SetLCDStatusComponent(null, false, 780, true);
            }
        }

        /// <summary>
        /// Method to check and fill joystick values when config is loaded
        /// </summary>
        /// <param name="item">config item object</param>
        private void ManageJoystickValues(ConfigFieldsItem item)
        {
            if(item.Id == JOYSTICK_ID && item.SubConfig.Count > 0)
            {
                // Sub-configs form fire/double-fire pairs, and integer division drops an odd
                // trailing item. For example, 5 sub-configs give 2 rows, and index 4 is ignored.
                int count = item.SubConfig.Count / 2;
                // The panel name fills the WRAP_INITIAL format with the master type, sub type and
                // display group, each stripped by pattern and joined with underscores.
                var wrapPanel = GetMultiPanel(item.MasterType, string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(item.MasterType, "") + "_" + pattern.Replace(item.SubType, "") + "_" + pattern.Replace(item.DisplayGroup, "")));
                if(wrapPanel != null)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Even indexes hold the fire button and odd indexes hold the double-fire
                        // button of the same row.
                        ConfigFieldsItem FireButton = item.SubConfig[i * 2];
                        ConfigFieldsItem DoubleFireButton = item.SubConfig[i * 2 + 1];

                        // Control names follow <CTRL_VALUE>{id}_{1|2}_{row}, where 1 is the fire and
                        // 2 the double-fire dropdown.
                        var FireButtonCone = wrapPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + JOYSTICK_ID.ToString() + "_1_" + i.ToString()) as System.Windows.Controls.ComboBox;
                        if (FireButtonCone != null)
                        {
                            // An empty stored value, or one missing from the dropdown items, shows
                            // as the none option.
                            var valueToSet = string.IsNullOrEmpty(FireButton.Value) ? mResourceManager.GetString("OPTION_NONE") : FireButton.Value;
                            FireButtonCone.SelectedItem = FireButtonCone.Items.Contains(valueToSet) ? valueToSet : mResourceManager.GetString("OPTION_NONE");
                        }

                        var Door2Door = wrapPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + JOYSTICK_ID.ToString() + "_2_" + i.ToString()) as System.Windows.Controls.ComboBox;
                        if (Door2Door != null)
                        {
                            var valueToSet = string.IsNullOrEmpty(DoubleFireButton.Value) ? mResourceManager.GetString("OPTION_NONE") : DoubleFireButton.Value;
                            Door2Door.SelectedItem = Door2Door.Items.Contains(valueToSet) ? valueToSet : mResourceManager.GetString("OPTION_NONE");
                            // The double-fire dropdown is usable only when the row's fire dropdown
                            // exists and holds something other than the none option.
                            Door2Door.IsEnabled = FireButtonCone != null && FireButtonCone.SelectedItem.ToString() != mResourceManager.GetString("OPTION_NONE");
                        }
                    }
                }
            }
        }
        #endregion Private Methods
    }
}
