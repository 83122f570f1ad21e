/*
 * Represents one RF telegram mapping feature shown as a tree item. It tracks selection and
 * expansion for the UI, holds an optional transmit telegram and an optional receive telegram, and
 * lists them in FeatureItems. FillRecordStructure turns the items into RecordBytes, and Clone
 * copies the telegrams and the bytes. Selection, expansion and FeatureItems are not written to
 * JSON; the telegram setters are what fill FeatureItems.
 */
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;

namespace Ralsanix.Common.SimuResource
{
    public class RFTeleMappingFeature : BaseEntity
    {
        public delegate void DataUI(RFTeleMappingFeature data);

        public event DataUI ShowPage;

        bool mIsSelected = false;

        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return this.mIsSelected;
            }
            set
            {
                if (value == mIsSelected)
                {
                    return;
                }
                mIsSelected = value;
                // ShowPage fires only when the item becomes selected, and it fires before
                // listeners hear of the property change.
                if (value == true)
                {
                    // Fire the ShowPage event when the item is being selected
                    ShowPage?.Invoke(this);
                }
                NotifyPropertyChange("IsSelected");
            }
        }


        bool mIsExpanded;
        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return this.mIsExpanded;
            }
            set
            {
                if (value == mIsExpanded)
                {
                    return;
                }
                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public ObservableCollection<IRFTeleMappingFeatureItem> FeatureItems { get; set; }

        TransmitTelegram mTransmitTelegram;
        public TransmitTelegram TransmitTelegram
        {
            get { return mTransmitTelegram; }
            // A changed value is appended to FeatureItems, which the constructor creates.
            // Assigning the current value again returns early and adds nothing.
            set
            {
                if (value == mTransmitTelegram)
                {
                    return;
                }
                mTransmitTelegram = value;
                FeatureItems.Add(value);
                NotifyPropertyChange("TransmitTelegram");
            }
        }

        ReceiveTelegram mReceiveTegram;
        public ReceiveTelegram ReceiveTegram
        {
            get { return mReceiveTegram; }
            // The same rule applies as for TransmitTelegram.
            set
            {
                if (value == mReceiveTegram)
                {
                    return;
                }
                mReceiveTegram = value;
                FeatureItems.Add(value);
                NotifyPropertyChange("ReceiveTegram");
            }
        }

        public List<byte> RecordBytes = new List<byte>();

        public RFTeleMappingFeature(String name)
        {
            this.Name = name;
            this.FeatureItems = new ObservableCollection<IRFTeleMappingFeatureItem>();
        }

        /// <summary>
        /// The initializer runs both telegram setters, which append to the new object's
        /// FeatureItems. It then replaces FeatureItems with a fresh list of the non-null clones,
        /// transmit first. A null clone is skipped because assigning null over null returns early.
        /// Selection, expansion and ShowPage handlers are not copied.
        /// </summary>
        public Object Clone()
        {
            TransmitTelegram transmitTelegramClone = (TransmitTelegram)this.TransmitTelegram?.Clone();
            ReceiveTelegram receiveTelegramClone = (ReceiveTelegram)this.ReceiveTegram?.Clone();

            return new RFTeleMappingFeature(this.Name)
            {
                TransmitTelegram = transmitTelegramClone,
                ReceiveTegram = receiveTelegramClone,
                FeatureItems = new ObservableCollection<IRFTeleMappingFeatureItem>(new IRFTeleMappingFeatureItem[] { transmitTelegramClone, receiveTelegramClone }.Where(i => i != null)),
                RecordBytes = new List<byte>(this.RecordBytes)
            };
        }

        /// <summary>
        /// Rebuilds RecordBytes as each item's record structure, concatenated in FeatureItems
        /// order. Before that, mapped variables whose name or data type no longer matches a
        /// simulator variable are blanked.
        /// </summary>
        public void FillRecordStructure()
        {
            try
            {
                RecordBytes.Clear();

                var mergedArray = new byte[] { };
                foreach (var item in FeatureItems)
                {
                    if(item.TeleVars != null && item.TeleVars.Count > 0)
                    {
                        // Cast then ToList makes a new list of the same MappingVariable objects,
                        // so the blanking still changes the item's own variables.
                        SimuTools.RemoveInvalidMappedVariables(item.TeleVars.Cast<MappingVariable>().ToList());
                    }

                    mergedArray = SimuGeneralMethods.CombineByteArrays(new byte[][]
                    {
                        mergedArray, item.GetRecordStructure()
                    });
                }
                RecordBytes.AddRange(mergedArray);
            }
            catch
            {
                // RecordBytes was cleared first and is filled only after the loop, so any failure
                // leaves it empty.
                return;
            }
        }
    }
}
