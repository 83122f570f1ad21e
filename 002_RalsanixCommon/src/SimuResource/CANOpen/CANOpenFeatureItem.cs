/*
 * Base class for the nodes of a CANopen feature tree. It tracks UI selection and expansion state
 * and raises ShowPage when an item becomes selected. Each item links to its parent, so callers can
 * reach a typed parent or walk up to the root. Subclasses supply cloning and can hook into
 * initialization and closing. The JsonIgnore marks keep UI state and the Parent link out of
 * serialized output, so Parent is null after loading until something such as
 * DataObjects.OnFeatureInitialization sets it again.
 */
namespace Ralsanix.Common.SimuResource.CANOpen
{
    using Ralsanix.Common.Infrastructure;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public abstract class CANOpenFeatureItem : BaseEntity, ICANOpenFeatureItem
    {
        public event DataUI ShowPage;

        private bool mIsSelected;
        private bool mIsExpanded;
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                // Setting the current value again does nothing, so ShowPage fires only on a change
                // from false to true and no duplicate notification is sent.
                if (value == mIsSelected) return;
                mIsSelected = value;
                // Only selecting raises ShowPage; deselecting just sends the property
                // notification.
                if (value)
                {
                    ShowPage?.Invoke(this);
                }
                NotifyPropertyChange("IsSelected");
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return mIsExpanded;
            }
            set
            {
                if (value == mIsExpanded) return;
                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public ICANOpenFeatureItem Parent { get; set; }

        /// <summary>
        /// Returns null, without throwing, when Parent is null or is not a T.
        /// </summary>
        public T GetParent<T>() where T : class, ICANOpenFeatureItem
        {
            return this.Parent as T;
        }

        public T GetRoot<T>() where T : class, ICANOpenFeatureItem
        {
            // Starts from this item, so an item with no parent is its own root; the result is null
            // if the top item is not a T.
            var item = (ICANOpenFeatureItem)this;
            while (item.Parent != null)
            {
                item = item.Parent;
            }

            return item as T;
        }

        public abstract T Clone<T>() where T : class, ICANOpenFeatureItem;

        /// <summary>
        /// The base implementation does nothing; containers override it to pass the handler on to
        /// their children.
        /// </summary>
        public virtual void OnFeatureInitialization(DataUI showPageHandler = null)
        {
        }

        public virtual void OnFeatureClosing(DataUI showPageHandler = null)
        {
        }
    }
}
