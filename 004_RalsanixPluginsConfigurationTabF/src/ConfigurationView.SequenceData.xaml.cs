using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
/// <summary>
/// This defines the Configuration View feature.  All the visuals and core data processing
/// for this element of the application is handled within the configuration and
/// ConfigurationView classes.
/// </summary>
namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Private functions
        /// <summary>
        /// Add sequence data with a collection of similar configuration data sets.
        /// </summary>
        /// <param name="cfg">Configuration item to add</param>
        /// <param name="id">Current config id</param>
        /// <param name="prevID">Current sequence data config Id</param>
        private void AddSequenceData(ConfigFieldsItem cfg, uint id, uint prevID = 0)
        {
           
            string prefID;
            var stack = GetSinglePanel(cfg.MasterType);
            // First throws InvalidOperationException when no sequence is stored for cfg.Id, so a
            // sequence must already exist before items are added to it.
            var data = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfg.Id).Value;
            UpdatePrevId(data, ref prevID);
            // The label name joins the switch-id prefix, the sequence's first id and the master
            // type, with pattern stripped from both texts; it must match the name given when the
            // panel was built, or FindName returns null and the next line throws.
            prefID = (pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "")) + "_" + prevID.ToString() + "_" + pattern.Replace(cfg.MasterType, "");
            var t = (stack.FindName(prefID) as TextBlock);
            t.Text += "," + id.ToString();
            // Only the first entry of the sequence data receives new ids; entries after it are
            // left unchanged when the id is new.
            var subSequenceData = data.ElementAt(0);
            if (!subSequenceData.Value.Keys.Contains(id))
            {
                subSequenceData = data.ElementAt(0);
                subSequenceData.Value.Add(id, null);
            }
            else
            {
           
                // When the id is already present, every entry is rebuilt with that id's list set
                // to null while other ids keep their lists, and the rebuilt data replaces the
                // stored sequence.
                Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> dt = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                Dictionary<uint, List<ConfigFieldsItem>> subDt;
                foreach (var item in data)
                {
                    subDt = new Dictionary<uint, List<ConfigFieldsItem>>();
                    foreach (var sub in item.Value)
                    {
           
                        subDt.Add(sub.Key, sub.Key == id ? null : sub.Value);
                    }

                    if (dt.Keys.Contains(item.Key))
                        dt[item.Key] = subDt;
                    else
                        dt.Add(item.Key, subDt);

                }

                ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id] = dt;
            }
        }

        /// <summary>
        /// Update the prev id when sequenceData exists. 
        /// </summary>
        /// <param name="chConfig">Configuration Sequence Data</param>
        /// <param name="prevId">Previous Config Id</param>
        private void UpdatePrevId(Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> chConfig, ref uint prevId)
        {
            // A zero prevId means none was given, so the last id in the first entry is used; this
            // assumes that entry holds at least one id.
            if(prevId == 0)
            //Update the previous id to last one in key
            prevId = chConfig.ElementAt(0).Value.ElementAt(chConfig.ElementAt(0).Value.Count-1).Key;

        }

        #endregion Private functions
    }
}
