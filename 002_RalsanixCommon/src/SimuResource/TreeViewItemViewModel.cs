using Ralsanix.Common.Infrastructure;
using System;
using System.Collections.ObjectModel;

namespace Ralsanix.Common.SimuResource
{
    /// <summary>
    /// Node of the program tree. Children are loaded each time the node is expanded, and by
    /// Refresh.
    /// </summary>
    public class TreeViewItemViewModel : BaseEntity
    {
        private readonly TreeViewItemViewModel parent;
        private bool mIsExpanded;

        public TreeViewItemViewModel(TreeViewItemViewModel parent)
        {
            this.parent = parent;

            // A top-level node starts with a placeholder child so the tree shows it as expandable.
            if (parent == null)
            {
                Children.Add(new TreeViewItemViewModel(this));
            }
        }

        public ObservableCollection<TreeViewItemViewModel> Children { get; } = new ObservableCollection<TreeViewItemViewModel>();

        public Predicate<Program> ChildSelectionPredicate { get; set; }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value == mIsExpanded)
                {
                    return;
                }
                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");

                // Expanding a node shows its parent too.
                if (mIsExpanded && parent != null)
                {
                    parent.IsExpanded = true;
                }
                if (mIsExpanded)
                {
                    Refresh();
                }
            }
        }

        public void Refresh()
        {
            Children.Clear();
            LoadChildren(ChildSelectionPredicate);
        }

        protected virtual void LoadChildren(Predicate<Program> predicate)
        {
        }
    }
}
