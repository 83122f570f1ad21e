/*
 * Tree node for a program group. Its expanded state is copied from the ProgramGroup when the node
 * is built. Loading children creates one ProgramViewModel for each entry in
 * SimuGeneralMethods.SimuPrograms, and each child gets this node as its parent and the group's
 * ChildSelectionPredicate.
 */
using Ralsanix.Common.Infrastructure;
using System;

namespace Ralsanix.Common.SimuResource
{
    public class ProgramGroupViewModel : TreeViewItemViewModel
    {
        private readonly ProgramGroup programGroup;
       
        public ProgramGroupViewModel(ProgramGroup programGroup, Predicate<Program> childSelectionPredicate)
            : base(null)
        {
            ChildSelectionPredicate = childSelectionPredicate;
            this.programGroup = programGroup;
            Expanded = programGroup.Expanded;
            IsExpanded = Expanded;
        }

        /// <summary>
        /// This overload does not set ChildSelectionPredicate, so children loaded later receive
        /// whatever the base class holds.
        /// </summary>
        public ProgramGroupViewModel(ProgramGroup programGroup)
            : base(null)
        {
            this.programGroup = programGroup;
            Expanded = programGroup.Expanded;
            IsExpanded = Expanded;
        }

        public string GroupName
        {
            get { return programGroup.Name; }
        }

        public bool Expanded
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds the children from SimuPrograms, then refreshes each child that is an expanded
        /// group node.
        /// </summary>
        public void RefreshExpandedGroups()
        {
            Children.Clear();
            LoadChildren(ChildSelectionPredicate);
            foreach (TreeViewItemViewModel child in Children)
            {
                if (child is ProgramGroupViewModel && child.IsExpanded)
                {
                    child.Refresh();
                }
            }
        }

        protected override void LoadChildren(Predicate<Program> predicate)
        {
            try
            {
                // The cursor is reset to the arrow in finally, even when loading throws.
                GeneralMethods.CursorAnimation(CursorState.Busy);
                foreach (var program in SimuGeneralMethods.SimuPrograms)
                {
                    ProgramViewModel childNode = new ProgramViewModel(program, this) { ChildSelectionPredicate = ChildSelectionPredicate };
                    Children.Add(childNode);
                }

            }
            catch
            {
                // An exception stops the loop, and the children added so far stay in place.
                return;
            }
            finally
            {
                GeneralMethods.CursorAnimation(CursorState.Arrow);
            }
        }
    }
}
