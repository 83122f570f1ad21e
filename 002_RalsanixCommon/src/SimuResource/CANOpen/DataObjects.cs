/*
 * A container node that keeps CANopen data objects in an observable list. AddDataObject applies
 * uniqueness and size limits and returns a localized error string, or an empty string on success.
 * The initialization and closing hooks link each child to this container and attach or detach a
 * shared ShowPage handler.
 */
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public abstract class DataObjects : CANOpenFeatureItem
    {
        public ObservableCollection<CO_DataObject> Items { get; set; }

        /// <summary>
        /// The checks run in a fixed order, so a duplicate number reports ERROR_OBJ_EXIST even when
        /// the list is full. A ninth item is always rejected. CAN IDs are compared as plain
        /// strings.
        /// </summary>
        public virtual string AddDataObject(CO_DataObject dataObject)
        {
            if (this.Items.Any(x => x.Number == dataObject.Number))
            {
                return GeneralMethods.mResourceManager.GetString("ERROR_OBJ_EXIST");
            }
            if (this.Items.Count >= 8)
            {
                return GeneralMethods.mResourceManager.GetString("ERROR_OBJ_LIMIT");
            }
            if (this.Items.Any(x => x.CANID == dataObject.CANID))
            {
                return GeneralMethods.mResourceManager.GetString("ERROR_CANID_EXIST");
            }

            // Subclasses override ValidateDataObject to add checks; any non-empty result blocks
            // the add.
            string validationErrors = this.ValidateDataObject(dataObject);
            if (!string.IsNullOrEmpty(validationErrors))
            {
                return validationErrors;
            }

            // On success the container expands and the new item becomes selected, which invokes
            // the item's ShowPage handlers if any are attached.
            this.Items.Add(dataObject);
            this.IsExpanded = true;
            dataObject.IsSelected = true;

            return string.Empty;
        }

        public virtual string ValidateDataObject(CO_DataObject dataObject)
        {
            return string.Empty;
        }

        public override void OnFeatureInitialization(DataUI showPageHandler = null)
        {
            // Sets Parent again because it is not serialized, and subscribes the handler. Calling
            // this twice subscribes the handler twice, so it would then run twice per selection.
            foreach (var item in this.Items)
            {
                item.Parent = this;
                item.ShowPage += showPageHandler;
                item.OnFeatureInitialization(showPageHandler);
            }
        }

        public override void OnFeatureClosing(DataUI showPageHandler = null)
        {
            // Pass the same delegate used at initialization; removing a different one leaves the
            // subscription in place.
            foreach (var item in this.Items)
            {
                item.ShowPage -= showPageHandler;
                item.OnFeatureClosing(showPageHandler);
            }
        }
    }
}
