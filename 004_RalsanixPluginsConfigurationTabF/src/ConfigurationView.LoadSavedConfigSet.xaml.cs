/*
 * Reloads a saved configuration into the view. Selected fields, plus default fields when defParam
 * is set, are gathered in FieldList order into an id list and deselected, while the proximity
 * field is cleared. Companion ids are then added to the list next to the ids they go with, and the
 * list is passed with the address fields to LoadSelectedConfigId. On an MCU1000 device with ids
 * 590 and 600 loaded, each configurable relay is passed to HandleLatchedRelay. The main checkbox
 * is then recomputed, and HoistValid decides the result.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// defParam adds every field named in Default_Configurations to the load, and fromFile adds
        /// the notes field. The method returns false when HoistValid was found cleared or when an
        /// exception occurred.
        /// </summary>
        private bool LoadSavedConfigSet(bool defParam, bool fromFile = true)
        {
            try
            {
                // The busy cursor is restored in the finally block, so it is reset on success, on
                // an early return and on an error.
                GeneralMethods.CursorAnimation(CursorState.Busy);
                List<uint> mSelectedIdList = new List<uint>();
                foreach (var param in FieldList)
                {
                    // A field counts as default only when defParam is true and its name is in
                    // Default_Configurations.
                    bool isDefaultParam = defParam && ConfigGeneralMethods.Default_Configurations.Contains(param.Name);
                    // The proximity field is never collected: its value is nulled and it is
                    // deselected, even when it was selected.
                    if (param.Id == PROXIMITY_ID)
                    {
                        param.Value = null;
                        param.IsSelected = false;
                    }
                    else if ((fromFile && param.Id == NOTES_ID) || param.IsSelected || isDefaultParam)
                    {
                        // Collected fields are deselected here, so the selection afterwards comes
                        // only from the load. Default fields are also disabled, since the ternary
                        // yields false for them and leaves IsEnabled unchanged otherwise.
                        mSelectedIdList.Add(param.Id);
                        param.IsSelected = false;
                        param.IsEnabled = isDefaultParam ? !isDefaultParam : param.IsEnabled;
                    }
                }
                // Either id 25 or id 28 pulls in 2528. It is added once, at the end of the list,
                // and only if FieldList has such a field.
                if (mSelectedIdList.Contains(25) || mSelectedIdList.Contains(28))
                {
                    if (!mSelectedIdList.Contains(2528))
                    {
                        if (FieldList.Any(f => f.Id == 2528))
                        {
                            mSelectedIdList.Add(2528);
                        }
                    }
                }
                //program type
                if (mSelectedIdList.Contains(700) && !mSelectedIdList.Contains(PROGRAM_TYPE_ID))
                {
                    if (FieldList.Any(f => f.Id == PROGRAM_TYPE_ID))
                    {
                        var progType = FieldList.Find(f => f.Id == 700).Value;
                        if (!string.IsNullOrEmpty(progType) && int.TryParse(progType, out int val))
                        {
                            // The parsed value is folded to an option index of 0 or 1. For
                            // example, "0" picks Options[0], while "3" or "-2" picks Options[1].
                            val = val != 0 ? 1 : val;
                            FieldList.Find(f => f.Id == PROGRAM_TYPE_ID).Value = FieldList.Find(f => f.Id == PROGRAM_TYPE_ID).Options.ElementAt(val).Value;
                        }
                        // The program type id is placed just before 700 even when the value of 700
                        // was empty or not a number.
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(700), PROGRAM_TYPE_ID);
                    }
                }
                if (mSelectedIdList.Contains(SAFE_D_ID) && !mSelectedIdList.Contains(PROX_STOP_THRESHOLD_ID))
                {
                    if (FieldList.Any(f => f.Id == PROX_STOP_THRESHOLD_ID))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(SAFE_D_ID) + 1, PROX_STOP_THRESHOLD_ID);
                    }
                }
                // Id 5 is placed just before id 1. The same before and after pattern holds in the
                // blocks below.
                if (mSelectedIdList.Contains(1) && !mSelectedIdList.Contains(5))
                {
                    if (FieldList.Any(f => f.Id == 5))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(1), 5);
                    }
                }
                if (mSelectedIdList.Contains(FCFS_RELEASE_TIMEOUT_ID) && !mSelectedIdList.Contains(FCFS_TIMED_RELEASE_ID))
                {
                    if (FieldList.Any(f => f.Id == FCFS_TIMED_RELEASE_ID))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(FCFS_RELEASE_TIMEOUT_ID), FCFS_TIMED_RELEASE_ID);
                    }
                }
                if (mSelectedIdList.Contains(709) && !mSelectedIdList.Contains(710))
                {
                    if (FieldList.Any(f => f.Id == 710))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(709) + 1, 710);
                    }
                }
                if (mSelectedIdList.Contains(709) && !mSelectedIdList.Contains(TEL_TRANSMIT_RATE_ID))
                {
                    if (FieldList.Any(f => f.Id == TEL_TRANSMIT_RATE_ID))
                    {
                        // The index is taken from 710. If 710 is not in the list, IndexOf gives -1
                        // and the id is inserted at position 0.
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(710) + 1, TEL_TRANSMIT_RATE_ID);
                    }
                }
                if (mSelectedIdList.Contains(500) && !mSelectedIdList.Contains(FEEDBACK_TEL_LENGTH_ID))
                {
                    if (FieldList.Any(f => f.Id == FEEDBACK_TEL_LENGTH_ID))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(500) + 1, FEEDBACK_TEL_LENGTH_ID);
                    }
                }
                if (mSelectedIdList.Contains(500) && !mSelectedIdList.Contains(MAC_MODE_GROUP_ID))
                {
                    if (FieldList.Any(f => f.Id == MAC_MODE_GROUP_ID))
                    {
                        // MAC_MODE_GROUP_ID goes right after 500, ahead of any
                        // FEEDBACK_TEL_LENGTH_ID added above, and MCU_GROUP_ID follows it. The
                        // order becomes 500, MAC_MODE_GROUP_ID, MCU_GROUP_ID,
                        // FEEDBACK_TEL_LENGTH_ID.
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(500) + 1, MAC_MODE_GROUP_ID);
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(MAC_MODE_GROUP_ID) + 1, MCU_GROUP_ID);
                    }
                }
                if (mSelectedIdList.Contains(800) && !mSelectedIdList.Contains(780))
                {
                    // Unlike the other blocks, 780 is inserted without checking that FieldList has
                    // that field.
                    mSelectedIdList.Insert(mSelectedIdList.IndexOf(800), 780);
                }
                if (mSelectedIdList.Contains(800) && !mSelectedIdList.Contains(1000))
                {
                    if (FieldList.Any(f => f.Id == 1000))
                    {
                        // The LCD status sub-parameter ids are appended at the end of the list
                        // rather than placed next to 800.
                        foreach (var subParam in ConfigGeneralMethods.LcdStatusParams)
                        {
                            mSelectedIdList.Add(subParam.Id);
                        }
                    }
                }
                if (mSelectedIdList.Contains(705) && !mSelectedIdList.Contains(ELEC_SW_SELECTION_ID))
                {
                    if (FieldList.Any(f => f.Id == ELEC_SW_SELECTION_ID))
                    {
                        mSelectedIdList.Insert(mSelectedIdList.IndexOf(705) + 1, ELEC_SW_SELECTION_ID);
                    }
                }
                // The flag is true only while id 2 is being loaded, and it is cleared again once
                // LoadSelectedConfigId and the relay pass finish.
                loadConfig = mSelectedIdList.Exists(c => c == 2);
                //Set Selected options in format
                LoadSelectedConfigId(mSelectedIdList, GetAddressFields());
                if (GeneralMethods.DeviceType == ConfigDeviceType.MCU1000 && mSelectedIdList.Contains(590) && mSelectedIdList.Contains(600))
                {
                    // Relays latched in the loaded data are the keys of ChildConfig[590] on field
                    // 590.
                    var latchedRelayIdList = new List<uint>(FieldList.First(f => f.Id == 590).ChildConfig[590].Keys);
                    // Relay numbers run from 1 to DisplayLength. For example, with DisplayLength 8
                    // the loop visits relays 1 to 8, except those in Mcu_NonConfig_RelayList.
                    for (uint i = 1; i <= FieldList.First(f => f.Id == 590).DisplayLength; i++)
                    {
                        if (!ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(i))
                        {
                            HandleLatchedRelay(i, latchedRelayIdList.Contains(i), true);
                        }
                    }
                }
                loadConfig = false;
                // The box is checked when every visible field is either selected or both
                // unselected and disabled. For example, with 3 visible fields, 2 selected and 1
                // disabled, 3 equals 3 and the box is checked.
                fieldMainCheckBox.IsChecked = FieldList == null ? false : FieldList.Count(c => c.IsSelected && c.Visible == Visibility.Visible ||
                    (!c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible)) == FieldList.Count(c => c.Visible == Visibility.Visible);

                if (!HoistValid)
                {
                    // HoistValid is reset to true before the UI is cleared, so the next load
                    // starts from a valid state.
                    HoistValid = true;
                    ClearAllFromUi();
                    return false;
                }
                else { return true; }
            }
            catch (Exception exception)
            {
                // The error is logged as the localized prefix followed by the exception message,
                // and the method reports failure.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_LOAD_SAVED_CONFIG") + exception.Message, null, true);
                return false;
            }
            finally { GeneralMethods.CursorAnimation(CursorState.Ready); }
        }
    }
}
